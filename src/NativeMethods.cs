using System;
using System.Runtime.InteropServices;

namespace KeyShotExporter
{
    /// <summary>
    /// The Windows calls that load the scene-API bridge library and find its exports.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
    }
}
