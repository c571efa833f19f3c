// Stand-in of the host CAD program's API (Revit is a CAD system and is not rebuilt). It holds only the
// namespaces, types and members that the add-in and the host stand-in use. A Document is read from a model
// file in XML (see stubs/sample/model.xml); CustomExporter walks it in the order in which the host calls an
// export context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Utility;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public override bool Equals(object obj) { return (obj as ElementId)?.IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
    }

    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0), BasisX = new XYZ(1, 0, 0), BasisY = new XYZ(0, 1, 0), BasisZ = new XYZ(0, 0, 1);
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int i] { get { return i == 0 ? X : i == 1 ? Y : Z; } }
        internal static XYZ Read(XElement x, string name, XYZ fallback = null)
        {
            double[] v = Model.Numbers(x, name);
            return v.Length < 3 ? fallback : new XYZ(v[0], v[1], v[2]);
        }
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class Transform
    {
        Transform(XYZ x, XYZ y, XYZ z, XYZ origin) { BasisX = x; BasisY = y; BasisZ = z; Origin = origin; }
        public static Transform Identity { get { return new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, XYZ.Zero); } }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }
        public XYZ Origin { get; }

        /// <summary>Rotation by angle (radians, counterclockwise) about the unit axis through the origin.</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Func<XYZ, XYZ> turn = v =>
            {
                double d = (axis.X * v.X + axis.Y * v.Y + axis.Z * v.Z) * (1 - c);
                return new XYZ(v.X * c + (axis.Y * v.Z - axis.Z * v.Y) * s + axis.X * d,
                               v.Y * c + (axis.Z * v.X - axis.X * v.Z) * s + axis.Y * d,
                               v.Z * c + (axis.X * v.Y - axis.Y * v.X) * s + axis.Z * d);
            };
            return new Transform(turn(XYZ.BasisX), turn(XYZ.BasisY), turn(XYZ.BasisZ), XYZ.Zero);
        }

        public XYZ OfVector(XYZ v)
        {
            return new XYZ(BasisX.X * v.X + BasisY.X * v.Y + BasisZ.X * v.Z,
                           BasisX.Y * v.X + BasisY.Y * v.Y + BasisZ.Y * v.Z,
                           BasisX.Z * v.X + BasisY.Z * v.Y + BasisZ.Z * v.Z);
        }

        public XYZ OfPoint(XYZ p)
        {
            XYZ v = OfVector(p);
            return new XYZ(v.X + Origin.X, v.Y + Origin.Y, v.Z + Origin.Z);
        }

        /// <summary>Twelve numbers in the model file: BasisX, BasisY, BasisZ, Origin; none is the identity.</summary>
        internal static Transform Read(XElement x)
        {
            double[] m = Model.Numbers(x, "Transform");
            if (m.Length < 12) return Identity;
            return new Transform(new XYZ(m[0], m[1], m[2]), new XYZ(m[3], m[4], m[5]), new XYZ(m[6], m[7], m[8]), new XYZ(m[9], m[10], m[11]));
        }
    }

    internal static class Model
    {
        internal static double[] Numbers(XElement x, string name)
        {
            return ((string)x.Attribute(name) ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        internal static double Number(XElement x, string name) { return (double?)x.Attribute(name) ?? 0; }
    }

    public class Document
    {
        internal readonly XElement X;
        internal readonly string PathName;
        internal readonly List<Element> Elements = new List<Element>();

        /// <summary>Reads a model file: each child with an Id whose tag names an element class is an element.</summary>
        internal Document(string file, Application application)
        {
            PathName = Path.GetFullPath(file);
            X = XElement.Load(PathName);
            Application = application;
            foreach (XElement x in X.Elements().Where(e => e.Attribute("Id") != null))
            {
                Type type = typeof(Element).Assembly.GetType("Autodesk.Revit.DB." + x.Name.LocalName);
                if (typeof(Element).IsAssignableFrom(type))
                {
                    Element element = (Element)Activator.CreateInstance(type);
                    element.X = x;
                    element.Document = this;
                    Elements.Add(element);
                }
            }
        }

        public string Title { get { return (string)X.Attribute("Title") ?? Path.GetFileNameWithoutExtension(PathName); } }
        public Application Application { get; }
        public ProjectLocation ActiveProjectLocation { get { return new ProjectLocation(Model.Number(X, "Angle")); } }
        public Element GetElement(ElementId id) { return Elements.FirstOrDefault(e => e.Id.Equals(id)); }
    }

    public class ProjectLocation
    {
        readonly double angle;
        internal ProjectLocation(double angle) { this.angle = angle; }
        public ProjectPosition get_ProjectPosition(XYZ point) { return new ProjectPosition { Angle = angle }; }
    }

    public class ProjectPosition
    {
        public double Angle { get; internal set; }
    }

    public class Element
    {
        internal XElement X;
        public Document Document { get; internal set; }
        public ElementId Id { get { return new ElementId((int)X.Attribute("Id")); } }
        public string Name { get { return (string)X.Attribute("Name") ?? ""; } }
        public Category Category { get { return Category.Find(Document, (string)X.Attribute("Category")); } }

        /// <summary>The box given by the element's Min and Max in model coordinates.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            // This stub ignores the view and turns a missing Min or Max into the origin, so it
            // never returns null. Revit returns null for an element that has no bounding box.
            return new BoundingBoxXYZ { Min = XYZ.Read(X, "Min", XYZ.Zero), Max = XYZ.Read(X, "Max", XYZ.Zero) };
        }
    }

    public class Category
    {
        XElement x;
        Document document;

        internal static Category Find(Document document, string id)
        {
            XElement x = document.X.Elements("Category").FirstOrDefault(c => (string)c.Attribute("Id") == id);
            return x == null ? null : new Category { x = x, document = document };
        }

        public string Name { get { return (string)x.Attribute("Name"); } }
        public Category Parent { get { return Find(document, (string)x.Attribute("Parent")); } }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        public Transform Transform { get; set; } = Transform.Identity;
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; IsValid = true; }
        internal Color() { }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid { get; }
    }

    public class Material : Element
    {
        public string MaterialClass { get { return (string)X.Attribute("Class") ?? ""; } }
        public ElementId AppearanceAssetId { get { return new ElementId((int?)X.Attribute("Asset") ?? -1); } }

        /// <summary>Invalid when the model gives no Color.</summary>
        public Color Color
        {
            get
            {
                double[] c = Model.Numbers(X, "Color");
                return c.Length < 3 ? new Color() : new Color((byte)c[0], (byte)c[1], (byte)c[2]);
            }
        }
    }

    public class AppearanceAssetElement : Element
    {
        /// <summary>The element's property children; an element with none is an empty asset of that name.</summary>
        public Asset GetRenderingAsset() { return new Asset(X); }
    }

    public class FamilySymbol : Element
    {
        public string FamilyName { get { return (string)X.Attribute("Family") ?? Name; } }
    }

    public class View : Element
    {
    }

    public class View3D : View
    {
        public bool CanBePrinted { get { return (bool?)X.Attribute("Printable") ?? true; } }
        public bool IsTemplate { get { return (bool?)X.Attribute("Template") ?? false; } }
        public ViewOrientation3D GetOrientation() { return new ViewOrientation3D(XYZ.Read(X, "Eye"), XYZ.Read(X, "Up"), XYZ.Read(X, "Forward")); }
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition;
            UpDirection = upDirection;
            ForwardDirection = forwardDirection;
        }

        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public class ElementSet
    {
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document document;
        Type type = typeof(Element);
        public FilteredElementCollector(Document document) { this.document = document; }
        /// <summary>
        /// A second OfClass call replaces the first class here. Revit keeps every filter applied,
        /// so an element must match them all.
        /// </summary>
        public FilteredElementCollector OfClass(Type type) { this.type = type; return this; }
        /// <summary>
        /// With no class set this yields every element of the document. Revit throws when a
        /// collector with no filter applied is iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() { return document.Elements.Where(type.IsInstanceOfType).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
