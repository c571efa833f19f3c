using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Host;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the add-in as the host does: loaded from the bundle by its manifest, a command clicked on the sample
/// model, each dialog answered as a user would; the bridge stand-in writes what reaches the renderer.
/// </summary>
public class KeyShotExporterTests
{
    /// <summary>
    /// Four levels up from the build output, where the manifest, the bundle's Contents folder and
    /// the sample model sit.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    static readonly string Manifest = Path.Combine(Root, "KeyShotExporter.addin");
    static readonly string Sample = Path.Combine(Root, "stubs/sample/model.xml");
    static readonly string Renderer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "renderer");
    /// <summary>
    /// Two separate host applications, so the failed start's disabled panel and the working start's
    /// panel never mix.
    /// </summary>
    static readonly UIControlledApplication WithoutBridge = new UIControlledApplication(), Ribbon = new UIControlledApplication();
    static readonly string WithoutBridgeOutput;

    static KeyShotExporterTests()
    {
        // The first start in this process runs with the bridge library moved away, before anything loads it.
        string bridge = Path.Combine(Root, "Contents/bin/keyshot_revit_sceneapi_dll.dll");
        File.Move(bridge, bridge + ".off");
        try
        {
            WithoutBridgeOutput = Output(() => Program.Load(Manifest, WithoutBridge));
        }
        finally
        {
            // Runs even if Load throws, so the second load and every later test find the library
            // where it belongs.
            File.Move(bridge + ".off", bridge);
        }
        // Ribbon is the start whose panel every Click goes through.
        Program.Load(Manifest, Ribbon);
        // Photometric profiles are expected under this textures folder, found through the
        // registered ResourceFolder. One test points the value elsewhere and restores it.
        Directory.CreateDirectory(Renderer + "/textures");
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Luxion\KeyShot 6", "ResourceFolder", Renderer);
    }

    static string Output(Action action)
    {
        // The previous writer is put back in finally, so a throwing action leaves no later output
        // captured. Trim drops the trailing newline so messages compare exactly.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString().Trim();
    }

    /// <summary>Clicks the panel's button with the model open (null: none), answering the dialogs in turn.</summary>
    static Result Click(string button, string model, params Action<Form>[] answers)
    {
        UIApplication uiapp = new UIApplication();
        if (model != null)
        {
            uiapp.ActiveUIDocument = new UIDocument(uiapp.Application.OpenDocumentFile(model));
        }
        Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
        HashSet<Form> answered = new HashSet<Form>();
        // This is the Windows Forms timer. Its ticks run on the UI thread's message loop, which a
        // modal dialog keeps pumping, so it can answer a dialog before Program.Click has returned.
        using (Timer timer = new Timer { Interval = 50 })
        {
            timer.Tick += (sender, e) =>
            {
                // HashSet.Add is false for a form already handled, so each visible form gets one
                // answer only. A hidden form is never added, so it can still be answered once it
                // shows.
                Form form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Visible && answered.Add(f));
                if (form != null)
                {
                    (queue.Count > 0 ? queue.Dequeue() : Close)(form);
                }
            };
            timer.Start();
            // The button is matched by its Data.Name. The timer is disposed when Click returns,
            // which ends the ticks.
            return Program.Click(Ribbon.Panels[0].Items.First(b => b.Data.Name == button), uiapp);
        }
    }

    /// <summary>
    /// Answers any dialog beyond the given answers, and serves as an explicit answer that cancels a
    /// dialog.
    /// </summary>
    static readonly Action<Form> Close = form => form.Close();

    /// <summary>
    /// view is the list index to select, and -1 selects none. The controls are looked up by name
    /// among the form's direct children and set before OK is clicked.
    /// </summary>
    static Action<Form> Options(int view, bool rpc = false, bool compass = true)
    {
        return form =>
        {
            ((ListBox)form.Controls["lstViews"]).SelectedIndex = view;
            ((CheckBox)form.Controls["RPC"]).Checked = rpc;
            ((CheckBox)form.Controls["Compass"]).Checked = compass;
            ((Button)form.Controls["btnOK"]).PerformClick();
        };
    }

    /// <summary>
    /// The editable drop-down combo box is taken as the file name field, and the button labelled
    /// Save confirms it.
    /// </summary>
    static Action<Form> SaveAs(string file)
    {
        return form =>
        {
            form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            form.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
        };
    }

    /// <summary>What Render sends to the renderer for the sample's first view.</summary>
    static string[] Render(bool rpc = false, bool compass = true)
    {
        // A new temp file per call keeps each run's scene apart from the earlier ones.
        string live = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("SCENEAPI_LIVE", live);
        Assert.Equal(Result.Succeeded, Click("Render", Sample, Options(0, rpc, compass)));
        return File.ReadAllLines(live);
    }

    /// <summary>
    /// Yields the lines from the first one equal to line, at most count of them. An absent line
    /// yields nothing, so the equality checks that use it fail.
    /// </summary>
    static IEnumerable<string> From(string[] scene, string line, int count)
    {
        return scene.SkipWhile(l => l != line).Take(count);
    }

    [Fact]
    public void StartAddsThePanelWithBothCommandsEnabled()
    {
        RibbonPanel panel = Assert.Single(Ribbon.Panels);
        Assert.Equal("KeyShot 6", panel.Name);
        // Data.Text is compared here, while Click finds buttons by Data.Name.
        Assert.Equal(new[] { "Render", "Export" }, panel.Items.Select(b => b.Data.Text));
        Assert.All(panel.Items, b =>
        {
            Assert.True(b.Enabled);
            Assert.NotEmpty(b.ToolTip);
            Assert.NotNull(b.LargeImage);
            Assert.NotNull(b.Image);
            Assert.True(File.Exists(b.ContextualHelp.HelpPath.Replace('\\', '/')));
        });
    }

    [Fact]
    public void StartWithoutTheBridgeShowsTheMismatchAndDisablesTheCommands()
    {
        Assert.Equal("KeyShot Export: Mismatch between dll versions.", WithoutBridgeOutput);
        Assert.All(WithoutBridge.Panels[0].Items, b => Assert.False(b.Enabled));
    }

    [Fact]
    public void RenderSendsTheChosenViewToTheRendererUnderTheDocumentTitle()
    {
        string[] scene = Render();
        Assert.Equal("connectToKeyshot Sample House", scene.First());
        Assert.Contains("beginTriangleObject Floor", scene);
        Assert.Equal("disconnect", scene.Last());
    }

    [Fact]
    public void RenderWithoutARunningRendererShowsItsMessage()
    {
        // With SCENEAPI_LIVE cleared there is no live renderer to reach, so Render only prints the
        // connection error.
        Environment.SetEnvironmentVariable("SCENEAPI_LIVE", null);
        Assert.StartsWith("KeyShot Export: An error occured during connection to KeyShot: \nno renderer is running", Output(() => Click("Render", Sample, Options(0))));
    }

    [Fact]
    public void CommandsEndWithTheMessageAndResultTheCodeSets()
    {
        // A model file with a bare root has no elements, and so no 3D views.
        string empty = Path.GetTempFileName();
        File.WriteAllText(empty, "<Document />");
        // Each console line is the result name followed by the message. A bare Failed: means
        // Export set no message when its first dialog, the save dialog, was closed.
        Assert.Equal("Failed: Please run this command in an active project document.", Output(() => Click("Render", null)));
        Assert.Equal("Failed: There are no 3D views in the document!", Output(() => Click("Export", empty)));
        Assert.Equal("Failed:", Output(() => Click("Export", Sample, Close)));
        Assert.Equal("Cancelled:", Output(() => Click("Render", Sample, Close)));
        // Options(-1) clicks OK with nothing selected in the list.
        Assert.Equal("Cancelled: No views selected.", Output(() => Click("Render", Sample, Options(-1))));
    }

    [Fact]
    public void ExportWritesTheChosenViewIntoTheFileChosenInTheSaveDialog()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bip");
        // The save dialog comes before the options dialog, so SaveAs is queued first.
        Assert.Equal(Result.Succeeded, Click("Export", Sample, SaveAs(file), Options(1, compass: false)));
        string[] scene = File.ReadAllLines(file);
        Assert.Equal("openFile " + file, scene[0]);
        Assert.StartsWith("setCamera 5 5 20 0 0 -1 0 1 0 1 ", scene[1]);
        Assert.Equal("closeFile", scene.Last());
    }

    [Fact]
    public void OptionsAreSavedWhenTheDialogClosesAndComeBackInTheNextRun()
    {
        // Each run reads the settings anew.
        Type settings = Assembly.LoadFrom(Ribbon.Panels[0].Items[0].Data.AssemblyName).GetType("KeyShotExporter.Properties.Settings");
        Func<bool[]> stored = () =>
        {
            // The true argument lets CreateInstance use a non-public constructor. The new
            // instance's indexer returns the saved values by name.
            ApplicationSettingsBase run = (ApplicationSettingsBase)Activator.CreateInstance(settings, true);
            return new[] { (bool)run["RPC_Placeholders"], (bool)run["Compass_transform"] };
        };
        bool[] before = stored();
        // The dialog is closed rather than confirmed, so flipped values show that the options are
        // saved on close.
        Click("Render", Sample, form =>
        {
            ((CheckBox)form.Controls["RPC"]).Checked = !before[0];
            ((CheckBox)form.Controls["Compass"]).Checked = !before[1];
            form.Close();
        });
        Assert.Equal(before.Select(b => !b), stored());
    }

    [Fact]
    public void GeometryIsGroupedByCategoryFamilyAndLinkWithInstanceMeshesMergedPerMaterial()
    {
        // The 4×4 identity, with the translation in its last four numbers, as the Chair's 2 3 0 1
        // shows.
        string identity = "transform 1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1";
        string[] scene = Render(compass: false);
        Assert.Equal(new[] { "beginGroup Floors", identity, "beginTriangleObject Floor" }, From(scene, "beginGroup Floors", 3));
        // The floor's material is set after its UVs, just before the object ends.
        Assert.Equal(new[] { "addUV 0 1", "setMaterial 30", "endTriangleObject", "endGroup" }, From(scene, "addUV 0 1", 4));
        // The Chair group carries its own transform, and its materials are declared before its
        // triangle object. That object's triangles run 0 1 2 then 3 4 5, one merged mesh after
        // another.
        Assert.Equal(new[]
        {
            "beginGroup Furniture", identity, "beginGroup Chairs", "beginGroup Chair", "transform 0 1 0 0 -1 0 0 0 0 0 1 0 2 3 0 1",
            "setMetal 31 Steel 0.8 0.8 1", "setPlastic 32 Seat 1 0 0", "beginTriangleObject Chair 1", "addTriangle 0 1 2", "addTriangle 3 4 5",
        }, From(scene, "beginGroup Furniture", 10));
        Assert.Equal(new[] { "addVertex 1 1 1", "setMaterial 32", "endTriangleObject", "endGroup", "endGroup", "endGroup" }, From(scene, "addVertex 1 1 1", 6));
        // The linked Garage gets the identity and then the link's own transform, which moves it 20
        // along X. Its material and its Walls group follow.
        Assert.Equal(new[] { "beginGroup Garage", identity, "transform 1 0 0 0 0 1 0 0 0 0 1 0 20 0 0 1", "setDiffuse -7 Concrete 0.705882 0.705882 0.705882", "beginGroup Walls" }, From(scene, "beginGroup Garage", 5));
        // Every beginGroup is matched by an endGroup.
        Assert.Equal(scene.Count(l => l.StartsWith("beginGroup ")), scene.Count(l => l == "endGroup"));
    }

    [Fact]
    public void MaterialsAreSentOnceEachByClass()
    {
        string[] scene = Render();
        Assert.Single(scene, "setMetal 31 Steel 0.8 0.8 1");
        Assert.Contains("setPlastic 32 Seat 1 0 0", scene);
        Assert.Contains("setGlass 33 Window 1 1 1", scene);
        Assert.Contains("setDiffuse 30 Oak 0.6 0.4 0.2", scene);
        Assert.Contains("setEmissive 34 Bulb", scene);
        // The linked model's Concrete has the id of the host's Oak: it is sent under an id of its own.
        Assert.Contains("setDiffuse -7 Concrete 0.705882 0.705882 0.705882", scene);
        // The wall inside the link uses that separate id.
        Assert.Contains("setMaterial -7", From(scene, "beginTriangleObject Garage Wall", 10));
    }

    [Fact]
    public void TheCameraAndOnlyTheOutermostGroupsTurnToTheCompass()
    {
        // cos(π/2) differs past its fourth digit between maths libraries.
        string north = "transform 6.123e-17 1 0 0 -1 6.123e-17 0 0 0 0 1 0 0 0 0 1";
        // The regex keeps 6.123 and the exponent and drops the digits between them, so the turned
        // lines can equal north. The second run has the compass off.
        string[] turned = Render().Select(l => Regex.Replace(l, @"(6\.123)\d*(e-17)", "$1$2")).ToArray(), plain = Render(compass: false);
        // A quarter turn about Z maps (x, y) to (−y, x). So the plain first triple 10 −10 5
        // becomes 10 10 5, −0.6 0.6 −0.5 becomes −0.6 −0.6 −0.5, and −0.4 0.4 0.8 becomes −0.4
        // −0.4 0.8. The trailing numbers stay the same.
        Assert.Equal("setCamera 10 10 5 -0.6 -0.6 -0.5 -0.4 -0.4 0.8 0 36.8699 56.3099 51.3402 26.5651", turned[1]);
        Assert.Equal("setCamera 10 -10 5 -0.6 0.6 -0.5 -0.4 0.4 0.8 0 36.8699 56.3099 51.3402 26.5651", plain[1]);
        // depth counts the open groups, and a beginGroup met at depth 0 is an outermost one.
        int depth = 0, outermost = 0;
        foreach (string line in turned)
        {
            outermost += line.StartsWith("beginGroup ") && depth == 0 ? 1 : 0;
            depth += line.StartsWith("beginGroup ") ? 1 : line == "endGroup" ? -1 : 0;
        }
        // north occurs once per outermost group, so the nested groups are not turned again.
        Assert.Equal(outermost, turned.Count(l => l == north));
        // In the turned scene north takes the place of the identity that follows beginGroup Floors
        // in the plain one.
        Assert.Equal(new[] { "beginGroup Floors", north }, From(turned, "beginGroup Floors", 2));
        Assert.DoesNotContain(north, plain);
    }

    [Fact]
    public void LightsAreSentByTheirShapeAndPhotometricProfilesGoToTheRenderersTextures()
    {
        string[] scene = Render();
        string point = Assert.Single(scene, l => l.StartsWith("addPointLight Pendant 100 "));
        // The three numbers after the name and 100 each lie between 0.72 and 0.76.
        Assert.All(point.Split(' ').Skip(3).Select(float.Parse), c => Assert.InRange(c, 0.72f, 0.76f));
        Assert.Contains("addLineLight Strip 80 1.2 1e-05", scene);
        Assert.Contains("addLineLight Panel 40 0.6 0.3", scene);
        // The profile is written into the textures folder under the registered ResourceFolder and
        // sent by that path.
        Assert.Contains("addIesLight Spot " + Renderer + "/textures/spot.ies", scene);
        Assert.Equal("IESNA:LM-63-2002", File.ReadAllText(Renderer + "/textures/spot.ies", Encoding.ASCII));
    }

    [Fact]
    public void APhotometricLightThatCannotGoToTheRenderersTexturesLeavesTheSceneWhole()
    {
        const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Luxion\KeyShot 6";
        try
        {
            // The folder has no textures: the profile is not written and the light's group is closed all the same.
            Registry.SetValue(key, "ResourceFolder", Renderer + "/none");
            string[] scene = Render();
            Assert.DoesNotContain(scene, l => l.StartsWith("addIesLight "));
            Assert.Equal(scene.Count(l => l.StartsWith("beginGroup ")), scene.Count(l => l == "endGroup"));
            // No folder registered: the light is sent by its shape.
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Luxion\KeyShot 6", true).DeleteValue("ResourceFolder");
            Assert.Single(Render(), l => l.StartsWith("addPointLight Spot 60 "));
        }
        finally
        {
            // Putting the value back keeps later renders pointed at the folder made in the static
            // constructor.
            Registry.SetValue(key, "ResourceFolder", Renderer);
        }
    }

    [Fact]
    public void RpcPlaceholdersAreTwoCrossedQuadsOfTheBoundingBoxWhenChosen()
    {
        // Each quad is two triangles, the second quad's indices offset by 4. The first spans x
        // from −2 to 2 at y = 0, the second y from −1 to 1 at x = 0, both from z 0 to 6.
        Assert.Equal(new[]
        {
            "beginTriangleObject Oak Tree", "addTriangle 0 1 2", "addTriangle 2 1 3",
            "addVertex -2 0 0", "addVertex 2 0 0", "addVertex -2 0 6", "addVertex 2 0 6", "addTriangle 4 5 6", "addTriangle 6 5 7",
            "addVertex 0 -1 0", "addVertex 0 1 0", "addVertex 0 -1 6", "addVertex 0 1 6", "endTriangleObject",
        }, From(Render(rpc: true), "beginTriangleObject Oak Tree", 14));
        // Without the option the tree sends no object at all.
        Assert.DoesNotContain("beginTriangleObject Oak Tree", Render());
    }
}
