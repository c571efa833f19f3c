// Stand-in of the host CAD program (Revit is not rebuilt): it does the host's part for an add-in and no more.
// Usage: Host.exe MANIFEST.addin [MODEL.xml]. It reads the manifest, loads each add-in application, calls its
// OnStartup and shows a window with the ribbon panels and their buttons. A click creates the button's command
// class and runs it on the open model (with no model given, ActiveUIDocument is null), printing the message of
// a result that is not Succeeded. Closing the window calls OnShutdown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            UIApplication uiapp = new UIApplication();
            if (args.Length > 1)
            {
                uiapp.ActiveUIDocument = new UIDocument(uiapp.Application.OpenDocumentFile(args[1]));
            }
            UIControlledApplication ribbon = new UIControlledApplication();
            List<IExternalApplication> addIns = Load(args[0], ribbon);

            Form window = new Form { Text = "Host", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            FlowLayoutPanel panels = new FlowLayoutPanel { AutoSize = true };
            ToolTip tips = new ToolTip();
            foreach (RibbonPanel panel in ribbon.Panels)
            {
                GroupBox box = new GroupBox { Text = panel.Name, AutoSize = true };
                FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
                foreach (PushButton item in panel.Items)
                {
                    Button button = new Button { Text = item.Data.Text, Enabled = item.Enabled, Size = new Size(80, 64), TextImageRelation = TextImageRelation.ImageAboveText };
                    if (item.LargeImage is System.Windows.Media.Imaging.BitmapImage image)
                    {
                        button.Image = Image.FromStream(new MemoryStream(image.Bytes));
                    }
                    tips.SetToolTip(button, item.ToolTip);
                    button.Click += (sender, e) => Click(item, uiapp);
                    buttons.Controls.Add(button);
                }
                box.Controls.Add(buttons);
                panels.Controls.Add(box);
            }
            window.Controls.Add(panels);
            window.FormClosed += (sender, e) => addIns.ForEach(a => a.OnShutdown(ribbon));
            Application.Run(window);
        }

        /// <summary>Loads the Application add-ins that the manifest names and calls their OnStartup.</summary>
        public static List<IExternalApplication> Load(string manifest, UIControlledApplication application)
        {
            List<IExternalApplication> addIns = new List<IExternalApplication>();
            string folder = Path.GetDirectoryName(Path.GetFullPath(manifest));
            foreach (XElement addIn in XElement.Load(manifest).Elements("AddIn"))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
                IExternalApplication app = (IExternalApplication)assembly.CreateInstance((string)addIn.Element("FullClassName"));
                app.OnStartup(application);
                addIns.Add(app);
            }
            return addIns;
        }

        /// <summary>Runs the command class that the button names, as the host does on a click.</summary>
        public static Result Click(PushButton button, UIApplication uiapp)
        {
            IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.Data.AssemblyName).CreateInstance(button.Data.ClassName);
            string message = "";
            Result result = command.Execute(new ExternalCommandData { Application = uiapp }, ref message, new ElementSet());
            if (result != Result.Succeeded)
            {
                Console.WriteLine(result + ": " + message);
            }
            return result;
        }
    }
}
