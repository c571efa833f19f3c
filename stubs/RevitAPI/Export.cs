// Stand-in of the host's custom export API (see DB.cs): the nodes an export context receives and the
// exporter that walks a document's model elements for one view.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.Utility;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction { Proceed, Skip }

    public enum DistributionOfNormals { AtEachPoint, OnePerFace, OnEachFacet }

    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnRPC(RPCNode node);
        void OnLight(LightNode node);
        void OnDaylightPortal(DaylightPortalNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
    }

    public class RenderNode
    {
        public string NodeName { get; internal set; }
    }

    public class ViewNode : RenderNode
    {
        readonly View3D view;
        internal ViewNode(View3D view) { this.view = view; }
        public ElementId ViewId { get { return view.Id; } }

        public CameraInfo GetCameraInfo()
        {
            Func<string, double> number = name => Model.Number(view.X, name);
            return new CameraInfo
            {
                IsPespective = (bool?)view.X.Attribute("Perspective") ?? true,
                HorizontalExtent = number("HorizontalExtent"),
                VerticalExtent = number("VerticalExtent"),
                RightOffset = number("RightOffset"),
                UpOffset = number("UpOffset"),
                TargetDistance = number("TargetDistance"),
            };
        }
    }

    public class CameraInfo
    {
        public bool IsPespective { get; internal set; }
        public double HorizontalExtent { get; internal set; }
        public double VerticalExtent { get; internal set; }
        public double RightOffset { get; internal set; }
        public double UpOffset { get; internal set; }
        public double TargetDistance { get; internal set; }
    }

    /// <summary>An instance of a family symbol, or (as its subclasses) a link, light or RPC, read from its model node.</summary>
    public class InstanceNode : RenderNode
    {
        internal readonly XElement X;
        internal InstanceNode(XElement x) { X = x; NodeName = (string)x.Attribute("Name") ?? ""; }
        public ElementId GetSymbolId() { return new ElementId((int?)X.Attribute("Symbol") ?? -1); }
        public Transform GetTransform() { return Transform.Read(X); }
    }

    public class LinkNode : InstanceNode
    {
        readonly Document document;

        /// <summary>Opens the model file named by Link, relative to the linking model.</summary>
        internal LinkNode(XElement x, Document host) : base(x)
        {
            document = new Document(Path.Combine(Path.GetDirectoryName(host.PathName), (string)x.Attribute("Link")), host.Application);
        }

        public Document GetDocument() { return document; }
    }

    public class LightNode : InstanceNode
    {
        internal LightNode(XElement x) : base(x) { }
        public Asset GetAsset() { return new Asset(X); }
    }

    public class RPCNode : InstanceNode
    {
        internal RPCNode(XElement x) : base(x) { }
    }

    public class MaterialNode : RenderNode
    {
        internal MaterialNode(ElementId id) { MaterialId = id; }
        public ElementId MaterialId { get; }
    }

    public class FaceNode : RenderNode
    {
    }

    public class DaylightPortalNode : RenderNode
    {
    }

    public class PolymeshFacet
    {
        internal PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    /// <summary>A Mesh node: Points, Normals and UVs as flat number lists, Facets as point indices.</summary>
    public class PolymeshTopology
    {
        readonly double[] points, normals, uvs, facets;

        internal PolymeshTopology(XElement x)
        {
            points = Model.Numbers(x, "Points");
            normals = Model.Numbers(x, "Normals");
            uvs = Model.Numbers(x, "UVs");
            facets = Model.Numbers(x, "Facets");
            DistributionOfNormals = (DistributionOfNormals)Enum.Parse(typeof(DistributionOfNormals), (string)x.Attribute("Distribution") ?? "AtEachPoint");
        }

        public DistributionOfNormals DistributionOfNormals { get; }
        public int NumberOfPoints { get { return points.Length / 3; } }
        public int NumberOfNormals { get { return normals.Length / 3; } }
        public int NumberOfUVs { get { return uvs.Length / 2; } }
        public int NumberOfFacets { get { return facets.Length / 3; } }
        public XYZ GetPoint(int i) { return new XYZ(points[3 * i], points[3 * i + 1], points[3 * i + 2]); }
        public XYZ GetNormal(int i) { return new XYZ(normals[3 * i], normals[3 * i + 1], normals[3 * i + 2]); }
        public UV GetUV(int i) { return new UV(uvs[2 * i], uvs[2 * i + 1]); }
        public PolymeshFacet GetFacet(int i) { return new PolymeshFacet((int)facets[3 * i], (int)facets[3 * i + 1], (int)facets[3 * i + 2]); }
    }

    public class CustomExporter
    {
        readonly Document document;
        readonly IExportContext context;

        /// <summary>
        /// Neither argument is checked here. Revit's constructor throws ArgumentNullException for a
        /// null document or context, whereas this stub fails only later, inside Export.
        /// </summary>
        public CustomExporter(Document document, IExportContext context)
        {
            this.document = document;
            this.context = context;
        }

        public bool ShouldStopOnError { get; set; } = true;

        /// <summary>
        /// The walk below never calls OnFaceBegin, OnFaceEnd or OnDaylightPortal. Revit's exporter
        /// raises these for faces when faces are included in the export, and for daylight portals.
        /// </summary>
        public void Export(View3D view)
        {
            if (!context.Start()) return;
            if (context.OnViewBegin(new ViewNode(view)) == RenderNodeAction.Proceed)
            {
                Walk(document);
            }
            context.OnViewEnd(view.Id);
            context.Finish();
        }

        /// <summary>The model elements (tag Element) in file order: a link, an instance of a Symbol, or loose meshes.</summary>
        void Walk(Document doc)
        {
            foreach (Element element in doc.Elements.Where(e => e.X.Name == "Element"))
            {
                if (context.IsCanceled()) return;
                try
                {
                    if (context.OnElementBegin(element.Id) == RenderNodeAction.Skip) continue;
                    if (element.X.Attribute("Link") != null)
                    {
                        LinkNode link = new LinkNode(element.X, doc);
                        if (context.OnLinkBegin(link) == RenderNodeAction.Proceed) Walk(link.GetDocument());
                        context.OnLinkEnd(link);
                    }
                    else if (element.X.Attribute("Symbol") != null)
                    {
                        InstanceNode instance = new InstanceNode(element.X);
                        if (context.OnInstanceBegin(instance) == RenderNodeAction.Proceed)
                        {
                            Meshes(element);
                            foreach (XElement light in element.X.Elements("Light")) context.OnLight(new LightNode(light));
                            foreach (XElement rpc in element.X.Elements("RPC")) context.OnRPC(new RPCNode(rpc));
                            context.OnInstanceEnd(instance);
                        }
                    }
                    else
                    {
                        Meshes(element);
                    }
                    context.OnElementEnd(element.Id);
                }
                catch (Exception) when (!ShouldStopOnError)
                {
                }
            }
        }

        void Meshes(Element element)
        {
            foreach (XElement mesh in element.X.Elements("Mesh"))
            {
                // OnMaterial is called before every Mesh, even when the material id repeats. Revit
                // raises it when the current material changes.
                context.OnMaterial(new MaterialNode(new ElementId((int?)mesh.Attribute("Material") ?? -1)));
                context.OnPolymesh(new PolymeshTopology(mesh));
            }
        }
    }
}
