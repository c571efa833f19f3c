/*
 * Adds a Revit ribbon panel with Render and Export buttons that send 3D views to KeyShot through a
 * native scene library. At startup SceneApiWrapper loads a DLL from the add-in's folder and binds
 * each named export to a static Cdecl delegate. If the DLL or any export is missing, the buttons
 * are still created but disabled. Both buttons run RenderInternal.Execute and differ only by its
 * export flag: Export first asks for a .bip file path, then both show ExportOptionsDialog to pick
 * views and two options kept in user settings. Each chosen view is passed to a Revit
 * CustomExporter driven by a KeyShotExportContext built from the document, that path and both
 * options.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

using System.Runtime.InteropServices;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace KeyShotExporter
{
    /// <summary>
    /// Holds the loaded native library handle and one static delegate per native entry point; every
    /// delegate stays null until setup resolves it, so none may be called before setup has returned
    /// true.
    /// </summary>
    internal static class SceneApiWrapper
    {
        /// <summary>
        /// Module handle from LoadLibrary; it stays zero until setup loads the DLL, and
        /// resolveFunctionPointer looks every export up in it.
        /// </summary>
        static IntPtr pDll;

        /// <summary>
        /// Negative codes, one per way that connecting to KeyShot can fail.
        /// </summary>
        public enum ConnectErrors
        {
            luxERROR_UNKNOWN = -1,
            luxERROR_NO_LIVE_LINKING_AVAILABLE = -2,
            luxERROR_KEYSHOT_EXECUTABLE_NOT_FOUND = -3,
            luxERROR_COULD_NOT_START_KEYSHOT = -4,
        }

        public static string getCurrentDirectory()
        {
            string path = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(path);
            string unescapedPath = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(unescapedPath);
        }

        // Initialization

        private static bool resolveFunctionPointer<T>(string name, out T func)
        {
            // Looks up the export by its exact name. A zero address means the DLL has no such
            // export, and the out delegate is left at its default, which is null.
            IntPtr pAddressOfFunc = NativeMethods.GetProcAddress(pDll, name);
            if (pAddressOfFunc == IntPtr.Zero)
            {
                func = default(T);
                return false;
            }
            // Wraps the raw address in a delegate of type T. The calling convention and the
            // argument marshalling come from the attributes on T, so each delegate signature must
            // match its native export.
            func = Marshal.GetDelegateForFunctionPointer<T>(pAddressOfFunc);
            return true;
        }

        // Delegates

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool connectFunction(
            string name,
            StringBuilder str,
            int len);

        /// <summary>
        /// The StringBuilder is marshalled as a writable character buffer, and len passes its size
        /// to the native side.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void disconnectFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool openFileFunction(
            string file);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void closeFileFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void beginTriangleObjectFunction(
            string name);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void endTriangleObjectFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void addTriangleFunction(
            int i0,
            int i1,
            int i2);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void addVertexFunction(
            float v0,
            float v1,
            float v2);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void addNormalFunction(
            float n0,
            float n1,
            float n2);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void addUVFunction(
            float uv0,
            float uv1);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void beginGroupFunction(
            string name);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void endGroupFunction();

        /// <summary>
        /// The managed array is passed as a pointer to its first element, so the native side sees
        /// only the address and not the length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void transformFunction(
            double[] transform);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void setEmissiveFunction(
            int id,
            string name);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void setMetalFunction(
            int id,
            string name,
            float r,
            float g,
            float b);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void setPlasticFunction(
            int id,
            string name,
            float r,
            float g,
            float b);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void setGlassFunction(
            int id,
            string name,
            float r,
            float g,
            float b);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void setDiffuseFunction(
            int id,
            string name,
            float r,
            float g,
            float b);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void setMaterialFunction(
            int id);

        /// <summary>
        /// ortho and fov are passed by value and by pointer respectively. The native side decides
        /// how many floats it reads from fov.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void setCameraFunction(
            float eyeX,
            float eyeY,
            float eyeZ,
            float dirX,
            float dirY,
            float dirZ,
            float upX,
            float upY,
            float upZ,
            bool ortho,
            float[] fov);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void addPointLightFunction(
            string name,
            float intensity,
            float[] rgb);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void addLineLightFunction(
            string name,
            float intensity,
            float length,
            float width);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void addIesLightFunction(string name, string ies);

        // Function Pointers

        public static connectFunction connect = null;
        /// <summary>
        /// Each field is filled by setup through resolveFunctionPointer under the export name used
        /// there; renaming an export on the native side leaves the matching field null.
        /// </summary>
        public static disconnectFunction disconnect = null;
        public static openFileFunction openFile = null;
        public static closeFileFunction closeFile = null;
        public static beginTriangleObjectFunction beginTriangleObject = null;
        public static endTriangleObjectFunction endTriangleObject = null;
        public static addTriangleFunction addTriangle = null;
        public static addVertexFunction addVertex = null;
        public static addNormalFunction addNormal = null;
        public static addUVFunction addUV = null;
        public static beginGroupFunction beginGroup = null;
        public static endGroupFunction endGroup = null;

        public static transformFunction transform = null;

        public static setEmissiveFunction setEmissive = null;
        public static setMetalFunction setMetal = null;
        public static setPlasticFunction setPlastic = null;
        public static setGlassFunction setGlass = null;
        public static setDiffuseFunction setDiffuse = null;
        public static setMaterialFunction setMaterial = null;

        public static setCameraFunction setCamera = null;

        public static addPointLightFunction addPointLight = null;
        public static addIesLightFunction addIesLight = null;
        public static addLineLightFunction addLineLight = null;

        public static bool connected;

        /// <summary>
        /// Returns false when the DLL can't be loaded or when any expected export is missing. The
        /// App class uses the result only to enable or disable its buttons.
        /// </summary>
        public static bool setup(UIControlledApplication _application)
        {
            // The application is stored before the library is loaded, so it is set even when setup
            // returns false.
            application = _application;

            string curDir = getCurrentDirectory();
            // The DLL is loaded by full path from this assembly's folder, so it must be deployed
            // beside the add-in assembly. A zero handle ends setup before any delegate is bound.
            pDll = NativeMethods.LoadLibrary(curDir + @"/keyshot_revit_sceneapi_dll.dll");
            if (pDll == IntPtr.Zero)
            {
                return false;
            }
            // The && chain stops at the first export that can't be found. Every later delegate is
            // then never resolved and stays null, and the method returns false.
            bool connected = true;
            connected = connected && resolveFunctionPointer<connectFunction>("connectToKeyshot", out connect);
            connected = connected && resolveFunctionPointer<disconnectFunction>("disconnect", out disconnect);
            connected = connected && resolveFunctionPointer<openFileFunction>("openFile", out openFile);
            connected = connected && resolveFunctionPointer<closeFileFunction>("closeFile", out closeFile);
            connected = connected && resolveFunctionPointer<beginTriangleObjectFunction>("beginTriangleObject", out beginTriangleObject);
            connected = connected && resolveFunctionPointer<endTriangleObjectFunction>("endTriangleObject", out endTriangleObject);
            connected = connected && resolveFunctionPointer<addTriangleFunction>("addTriangle", out addTriangle);
            connected = connected && resolveFunctionPointer<addVertexFunction>("addVertex", out addVertex);
            connected = connected && resolveFunctionPointer<addNormalFunction>("addNormal", out addNormal);
            connected = connected && resolveFunctionPointer<addUVFunction>("addUV", out addUV);
            connected = connected && resolveFunctionPointer<beginGroupFunction>("beginGroup", out beginGroup);
            connected = connected && resolveFunctionPointer<endGroupFunction>("endGroup", out endGroup);

            connected = connected && resolveFunctionPointer<transformFunction>("transform", out transform);

             connected = connected && resolveFunctionPointer<setEmissiveFunction>("setEmissive", out setEmissive);
            connected = connected && resolveFunctionPointer<setMetalFunction>("setMetal", out setMetal);
            connected = connected && resolveFunctionPointer<setPlasticFunction>("setPlastic", out setPlastic);
            connected = connected && resolveFunctionPointer<setGlassFunction>("setGlass", out setGlass);
            connected = connected && resolveFunctionPointer<setDiffuseFunction>("setDiffuse", out setDiffuse);
            connected = connected && resolveFunctionPointer<setMaterialFunction>("setMaterial", out setMaterial);
            connected = connected && resolveFunctionPointer<setCameraFunction>("setCamera", out setCamera);

            connected = connected && resolveFunctionPointer<addPointLightFunction>("addPointLight", out addPointLight);
            connected = connected && resolveFunctionPointer<addLineLightFunction>("addLineLight", out addLineLight);
            connected = connected && resolveFunctionPointer<addIesLightFunction>("addIesLight", out addIesLight);
            return connected;
        }

        /// <summary>
        /// Set at the start of setup to the UIControlledApplication that Revit passes to OnStartup.
        /// </summary>
        public static UIControlledApplication application;
    }

    /// <summary>
    /// Entry point Revit calls at startup and shutdown. It builds the ribbon panel whose buttons
    /// name the Render and Export command classes by their full type names.
    /// </summary>
    class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            // A failed setup doesn't abort startup. The panel is still built and the buttons are
            // greyed out through Enabled below.
            bool connected = SceneApiWrapper.setup(application);
            if (!connected)
            {
                // something went wrong
                TaskDialog.Show("KeyShot Export", "Mismatch between dll versions.");
            }

            RibbonPanel ribbonPanel = application.CreateRibbonPanel("KeyShot 6");
            string thisAssemblyPath = Assembly.GetExecutingAssembly().Location;
            // The last argument must equal the full name of a command class in this assembly.
            // Renaming Render or its namespace breaks the button at click time.
            PushButtonData buttonData = new PushButtonData("Render", "Render", thisAssemblyPath, "KeyShotExporter.Render");
            PushButton renderButton = ribbonPanel.AddItem(buttonData) as PushButton;
            renderButton.Enabled = connected;
            renderButton.ToolTip = "Choose a view to render in Keyshot 6.";
            string curDir = SceneApiWrapper.getCurrentDirectory();
            // The help file is looked up two folders above the assembly folder. For example,
            // "C:\A\B\bin" gives "C:\A", so the URL is "C:\A\documentation\help.html".
            ContextualHelp contextHelp = new ContextualHelp(
                ContextualHelpType.Url,
                Directory.GetParent(Directory.GetParent(curDir).ToString()) + @"\documentation\help.html"
            );
            renderButton.SetContextualHelp(contextHelp);

            // The icons are expected one folder above the assembly folder in Resources. The same
            // two bitmaps and the same help object are reused for the Export button.
            Uri lgUri = new Uri(curDir + @"/../Resources/32x32.png");
            var large = new System.Windows.Media.Imaging.BitmapImage(lgUri);
            Uri smUri = new Uri(curDir + @"/../Resources/16x16.png");
            var small = new System.Windows.Media.Imaging.BitmapImage(smUri);


            renderButton.LargeImage = large;
            renderButton.Image = small;

            PushButtonData buttonDataExport = new PushButtonData("Export", "Export", thisAssemblyPath, "KeyShotExporter.Export");
            PushButton ExportButton = ribbonPanel.AddItem(buttonDataExport) as PushButton;
            ExportButton.Enabled = connected;
            ExportButton.ToolTip = "Choose a view to Export to Bip.";
            ExportButton.LargeImage = large;
            ExportButton.Image = small;
            ExportButton.SetContextualHelp(contextHelp);
            return Result.Succeeded;
        }

        /// <summary>
        /// Does no work on shutdown; the delegates and the loaded library are left as they are.
        /// </summary>
        public Result OnShutdown(UIControlledApplication a)
        {
            return Result.Succeeded;
        }

    }

    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command. Any model change
    /// would need its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Render : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Runs the shared flow with export false, so no save dialog is shown and the path
            // stays empty.
            return RenderInternal.Execute(commandData, ref message, elements, false);
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class Export : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Runs the shared flow with export true, which asks for a .bip target path first.
            return RenderInternal.Execute(commandData, ref message, elements, true);
        }
    }

    /// <summary>
    /// Shared body of both commands: it checks the document, picks views, and runs one custom
    /// export per selected view.
    /// </summary>
    class RenderInternal
    {
        public static Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements, bool export)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            if (null == uidoc)
            {
                message = "Please run this command in an active project document.";
                return Result.Failed;
            }
            Autodesk.Revit.ApplicationServices.Application application = uiapp.Application;
            Document document = uidoc.Document;

            // Only printable 3D views that aren't templates are offered. The order of this list
            // fixes the indices the dialog later returns.
            List<View3D> selectableViews = new List<View3D>(
              from Element e in new FilteredElementCollector(document).OfClass(typeof(View3D))
              where (e as View3D).CanBePrinted && !(e as View3D).IsTemplate
              select e as View3D);

            int count = selectableViews.Count;

            if (0 == count)
            {
                message = "There are no 3D views in the document!";
                return Result.Failed;
            }

            string path = "";
            if (export)
            {
                // Cancelling this file dialog returns Failed, while cancelling the options dialog
                // returns Cancelled.
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "bip files (*.bip)|*.bip";
                saveFileDialog.RestoreDirectory = true;
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    path = saveFileDialog.FileName;
                }
                else
                {
                    return Result.Failed;
                }
            }

            // The names are added in the same order as selectableViews, so a list box index maps
            // straight back to a view.
            ExportOptionsDialog form = new ExportOptionsDialog(selectableViews.Select(v => v.Name), export);
            // The Cancel button, and closing the window, both give DialogResult.Cancel.
            if (DialogResult.Cancel == form.ShowDialog())
            {
                form.Dispose();
                return Result.Cancelled;
            }

            // Holds positions in the list box, which index into selectableViews.
            IList<int> indices = form.GetCheckedViewsIndices();

            bool exportRpc = form.exportRpc();

            // A null list is treated like an empty one. Both lead to "No views selected." and
            // Cancelled.
            count = (null == indices) ? 0 : indices.Count;
            if (0 == count)
            {
                message = "No views selected.";
                form.Dispose();
                return Result.Cancelled;
            }

            // Each selected view is exported on its own with the same path and options. A new
            // context and exporter are created for every view.
            foreach (int i in indices)
            {
                // The dialog is disposed only after the loop, so its checkbox state can still be
                // read after ShowDialog returns.
                ExportView3D(document, selectableViews[i], path, exportRpc, form.transformToCompass());
            }
            form.Dispose();

            return Result.Succeeded;
        }

        /// <summary>
        /// Builds a fresh KeyShotExportContext for this one view and lets Revit's CustomExporter
        /// walk the view through it.
        /// </summary>
        internal static void ExportView3D(
          Document document,
          View3D view3D,
          String path,
          Boolean exportRpc,
          Boolean transformCompass
        )
        {
            KeyShotExportContext keyShotExportContext = new KeyShotExportContext(document, path, exportRpc, transformCompass);
            CustomExporter customExporter = new CustomExporter(document, keyShotExportContext);
            // With false, the exporter keeps going after errors on single elements instead of
            // aborting the whole view.
            customExporter.ShouldStopOnError = false;
            customExporter.Export(view3D);
        }
    }

    /// <summary>
    /// Modal dialog that lists view names and shows two checkboxes bound two-way to the user
    /// settings RPC_Placeholders and Compass_transform.
    /// </summary>
    public class ExportOptionsDialog : System.Windows.Forms.Form
    {
        private IContainer components = null;
        private ListBox lstViews;
        private Button btnOK;
        private Button button1;
        private Label label1;
        private CheckBox RPC;
        private CheckBox Compass;

        /// <summary>
        /// Fills the list in the given order. The export flag doesn't affect the layout.
        /// </summary>
        public ExportOptionsDialog(IEnumerable<string> viewnames, bool export)
        {
            InitializeComponent();
            foreach (var viewname in viewnames)
            {
                lstViews.Items.Add(viewname);
            }

        }

        private void ExportOptionsDialog_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reads SelectedIndices, not check boxes. Because the list box keeps the default
        /// single-selection mode, the result holds zero or one index.
        /// </summary>
        public IList<int> GetCheckedViewsIndices()
        {
            IList<int> list = new List<int>(lstViews.SelectedIndices.Count);
            foreach (int index in lstViews.SelectedIndices)
            {
                list.Add(index);
            }
            return list;
        }

        /// <summary>
        /// Both getters read the checkbox state directly. The bindings have already pushed the same
        /// value into the settings object.
        /// </summary>
        public bool exportRpc() { return RPC.Checked; }
        public bool transformToCompass() { return Compass.Checked; }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// CheckedChanged handler of the RPC checkbox; the value reaches the settings through the
        /// data binding, not through this handler.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The bindings update Settings.Default on every change, so saving here keeps the chosen
        /// options for the next dialog, whether it was closed with Export or Cancel.
        /// </summary>
        private void ExportOptionsDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            KeyShotExporter.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// CheckedChanged handler of the Compass checkbox; like the RPC one, it leaves syncing to
        /// the binding.
        /// </summary>
        private void checkBox1_CheckedChanged_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Disposes the designer container when it exists, then the form's own controls through the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls. btnOK and button1 carry DialogResult values, so
        /// clicking either one closes the modal dialog with that result. Both checkboxes take their
        /// first value from the settings and use OnPropertyChanged bindings, so each click is
        /// written back at once.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstViews = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.RPC = new System.Windows.Forms.CheckBox();
            this.Compass = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lstViews
            // 
            this.lstViews.FormattingEnabled = true;
            this.lstViews.Location = new System.Drawing.Point(12, 38);
            this.lstViews.Name = "lstViews";
            this.lstViews.Size = new System.Drawing.Size(179, 212);
            this.lstViews.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(197, 38);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "Export";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(197, 67);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "View to export:";
            // 
            // RPC
            // 
            this.RPC.AutoSize = true;
            this.RPC.Checked = KeyShotExporter.Properties.Settings.Default.RPC_Placeholders;
            this.RPC.DataBindings.Add(new System.Windows.Forms.Binding("Checked", KeyShotExporter.Properties.Settings.Default, "RPC_Placeholders", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.RPC.Location = new System.Drawing.Point(13, 257);
            this.RPC.Name = "RPC";
            this.RPC.Size = new System.Drawing.Size(112, 17);
            this.RPC.TabIndex = 4;
            this.RPC.Text = "RPC Placeholders";
            this.RPC.UseVisualStyleBackColor = true;
            this.RPC.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // Compass
            // 
            this.Compass.AutoSize = true;
            this.Compass.Checked = KeyShotExporter.Properties.Settings.Default.Compass_transform;
            this.Compass.CheckState = System.Windows.Forms.CheckState.Checked;
            this.Compass.DataBindings.Add(new System.Windows.Forms.Binding("Checked", KeyShotExporter.Properties.Settings.Default, "Compass_transform", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.Compass.Location = new System.Drawing.Point(131, 256);
            this.Compass.Name = "Compass";
            this.Compass.Size = new System.Drawing.Size(130, 17);
            this.Compass.TabIndex = 5;
            this.Compass.Text = "Transform to compass";
            this.Compass.UseVisualStyleBackColor = true;
            this.Compass.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged_1);
            // 
            // ExportOptionsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 293);
            this.Controls.Add(this.Compass);
            this.Controls.Add(this.RPC);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lstViews);
            this.Name = "ExportOptionsDialog";
            this.Text = "Keyshot 6";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportOptionsDialog_FormClosing);
            this.Load += new System.EventHandler(this.ExportOptionsDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
