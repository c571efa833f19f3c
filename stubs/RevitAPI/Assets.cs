// Stand-in of the host's application, appearance asset and lighting API (see DB.cs), read from the model file.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        readonly AssetSet library = new AssetSet();

        /// <summary>Opens a model file; the Asset children of its Library join the application's appearance library.</summary>
        public Document OpenDocumentFile(string file)
        {
            Document document = new Document(file, this);
            library.AddRange(document.X.Elements("Library").Elements("Asset").Select(x => new Asset(x)));
            return document;
        }

        /// <summary>
        /// The same set comes back whatever type is asked for, while Revit returns the library
        /// assets of that type.
        /// </summary>
        public AssetSet get_Assets(AssetType type) { return library; }
    }
}

namespace Autodesk.Revit.Utility
{
    public enum AssetType { Appearance }

    public class AssetSet : List<Asset>
    {
    }

    /// <summary>The Double, Float and String children of a model node, each with a Name and a Value.</summary>
    public class Asset
    {
        readonly List<AssetProperty> properties;

        internal Asset(XElement x)
        {
            Name = (string)x.Attribute("Name") ?? "";
            properties = x.Elements().Select(AssetProperty.Read).Where(p => p != null).ToList();
        }

        public string Name { get; }
        public int Size { get { return properties.Count; } }
        public AssetProperty this[int index] { get { return properties[index]; } }
        public AssetProperty this[string name] { get { return properties.FirstOrDefault(p => p.Name == name); } }
    }

    public class AssetProperty
    {
        public string Name { get; internal set; }

        internal static AssetProperty Read(XElement x)
        {
            string name = (string)x.Attribute("Name");
            // Only the Double, Float and String kinds are read here, and any other child is
            // dropped. Revit assets also hold other property kinds, such as integer, boolean and
            // color properties.
            switch (x.Name.LocalName)
            {
                case "Double": return new AssetPropertyDouble { Name = name, Value = (double)x.Attribute("Value") };
                case "Float": return new AssetPropertyFloat { Name = name, Value = (float)x.Attribute("Value") };
                case "String": return new AssetPropertyString { Name = name, Value = (string)x.Attribute("Value") };
                default: return null;
            }
        }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        public double Value { get; internal set; }
    }

    public class AssetPropertyFloat : AssetProperty
    {
        public float Value { get; internal set; }
    }

    public class AssetPropertyString : AssetProperty
    {
        public string Value { get; internal set; }
    }
}

namespace Autodesk.Revit.DB.Lighting
{
    /// <summary>The Light child of a light fixture element: Shape (Point, Line, Rectangle, Circle), Intensity,
    /// Temperature, Length, Width, Diameter, and Web, the photometric web file name.</summary>
    public class LightType
    {
        XElement x;

        public static LightType GetLightTypeFromInstance(Document document, ElementId instanceId)
        {
            return new LightType { x = document.GetElement(instanceId).X.Element("Light") };
        }

        double Number(string name) { return Model.Number(x, name); }

        public LightShape GetLightShape()
        {
            switch ((string)x.Attribute("Shape"))
            {
                case "Line": return new LineLightShape { EmitLength = Number("Length") };
                case "Rectangle": return new RectangleLightShape { EmitLength = Number("Length"), EmitWidth = Number("Width") };
                case "Circle": return new CircleLightShape { EmitDiameter = Number("Diameter") };
                default: return new PointLightShape();
            }
        }

        public InitialIntensity GetInitialIntensity() { return new InitialIntensity { InitialIntensityValue = Number("Intensity") }; }
        public InitialColor GetInitialColor() { return new InitialColor { TemperatureValue = Number("Temperature") }; }

        public LightDistribution GetLightDistribution()
        {
            string web = (string)x.Attribute("Web");
            // With no Web attribute this returns the bare base class. Revit returns one of its
            // concrete distributions (spherical, hemispherical, spot or photometric web), so type
            // tests for those never match here.
            return web == null ? new LightDistribution() : new PhotometricWebLightDistribution { PhotometricWebFile = web };
        }
    }

    public class LightShape
    {
    }

    public class PointLightShape : LightShape
    {
    }

    public class LineLightShape : LightShape
    {
        public double EmitLength { get; internal set; }
    }

    public class RectangleLightShape : LightShape
    {
        public double EmitLength { get; internal set; }
        public double EmitWidth { get; internal set; }
    }

    public class CircleLightShape : LightShape
    {
        public double EmitDiameter { get; internal set; }
    }

    public class InitialIntensity
    {
        public double InitialIntensityValue { get; internal set; }
    }

    public class InitialColor
    {
        public double TemperatureValue { get; internal set; }
    }

    public class LightDistribution
    {
    }

    public class PhotometricWebLightDistribution : LightDistribution
    {
        public string PhotometricWebFile { get; internal set; }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}
