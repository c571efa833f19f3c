using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace KeyShotExporter
{
    /// <summary>
    /// Instance geometry merged for one material and normal layout: facet indices into vertices, and
    /// the normals and UVs in vertex order.
    /// </summary>
    internal class PolyMesh
    {
        public List<XYZ> vertices = new List<XYZ>();
        public List<int> triangles = new List<int>();
        public List<XYZ> normals = new List<XYZ>();
        public List<UV> uvs = new List<UV>();
    }
}
