// Stand-in of the host's UI API (see DB.cs): what an add-in registers on the ribbon and what a command receives.
// The host stand-in (stubs/Host) reads the ribbon and runs the commands.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped here. Revit's attribute keeps it in its Mode property, and Revit
        /// reads that to decide how the command may change the document.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; set; }
        public ApplicationServices.Application Application { get; } = new ApplicationServices.Application();
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class UIControlledApplication
    {
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();

        /// <summary>
        /// Duplicate panel names are accepted here. Revit throws when a panel of that name already
        /// exists.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            RibbonPanel panel = new RibbonPanel { Name = panelName };
            Panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        public string Name { get; internal set; }
        public List<PushButton> Items { get; } = new List<PushButton>();

        /// <summary>
        /// A repeated button Name is added again here, while Revit throws when the name is already
        /// used in the panel.
        /// </summary>
        public PushButton AddItem(PushButtonData data)
        {
            PushButton button = new PushButton { Data = data };
            Items.Add(button);
            return button;
        }
    }

    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Name { get; }
        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class PushButton
    {
        public PushButtonData Data { get; internal set; }
        public bool Enabled { get; set; } = true;
        public string ToolTip { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
        public ContextualHelp ContextualHelp { get; private set; }
        public void SetContextualHelp(ContextualHelp help) { ContextualHelp = help; }
    }

    public enum ContextualHelpType { Url }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType type, string helpPath) { HelpPath = helpPath; }
        public string HelpPath { get; }
    }

    /// <summary>
    /// Revit's TaskDialog.Show opens a modal dialog, waits for the user and returns a
    /// TaskDialogResult. This version returns nothing and does not wait.
    /// </summary>
    public static class TaskDialog
    {
        /// <summary>Writes the title and the text on standard output.</summary>
        public static void Show(string title, string mainInstruction) { Console.WriteLine(title + ": " + mainInstruction); }
    }
}

namespace System.Windows.Media
{
    public class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>The host's ribbon image type: reads the file, so a missing image fails as in the host.</summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { Bytes = File.ReadAllBytes(uriSource.LocalPath); }
        public byte[] Bytes { get; }
    }
}
