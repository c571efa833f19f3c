/*
 * Streams a Revit 3D view into a renderer scene through SceneApiWrapper, either over a live
 * connection or into a file, by acting as the IExportContext that Revit's export walk calls back.
 * The walk calls Start first, then nested view, element, instance, link, material and polymesh
 * callbacks, and Finish last. Stacks of elements, documents and group counts follow that nesting,
 * so each callback knows its element, its document and how many groups to close. Polymeshes inside
 * family instances are merged per material and normal layout and flushed at instance boundaries;
 * geometry outside instances is sent one mesh at a time. Materials are sent once per document and
 * material id.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Lighting;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace KeyShotExporter
{
	/// <summary>
	/// Callbacks that find SceneApiWrapper.connected false return early, so a failed Start leaves
	/// later view, instance and polymesh callbacks with nothing to do.
	/// </summary>
	internal class KeyShotExportContext : IExportContext
	{
		/// <summary>
		/// True between OnInstanceBegin and the OnInstanceEnd that closes the outermost instance;
		/// it decides whether OnPolymesh merges a mesh or sends it at once.
		/// </summary>
		bool inInstance = false;
		bool isCancelled = false;

		bool exportRpc;

		/// <summary>
		/// Number of groups opened with addGroup and not yet closed with endGroup; zero means the
		/// next group is a top-level one and gets the north transform.
		/// </summary>
		int groupSize;
		public uint CurrentPolymeshIndex
		{
			get;
			set;
		}

		/// <summary>
		/// The constructor pushes the host document and OnLinkBegin/OnLinkEnd push and pop linked
		/// ones, so Peek returns the document whose element ids the current callbacks refer to.
		/// </summary>
		Stack<Document> documentStack = new Stack<Document>();
		Document currentDocument
		{
			get
			{
				return documentStack.Peek();
			}
		}
		ElementId CurrentElementId
		{
			get
			{
				// With no element open, the invalid id is returned, and CurrentElement then looks
				// that id up in the current document.
				if (elementStack.Count <= 0)
				{
					return ElementId.InvalidElementId;
				}
				return elementStack.Peek();
			}
		}
		Element CurrentElement
		{
			get
			{
				// Resolved in the document on top of the stack, so inside a link the id is looked
				// up in the linked model.
				return currentDocument.GetElement(CurrentElementId);
			}
		}

		/// <summary>
		/// Counts, per family symbol integer id, how many instances of that symbol the walk has
		/// entered.
		/// </summary>
		Dictionary<int, int> instanceids = new Dictionary<int, int>();//Element using an instance

		/// <summary>
		/// Polymeshes collected inside an instance, merged per material and normal distribution.
		/// Keeping distributions apart means a merged mesh either has normals for each point or
		/// none, so normal indices stay aligned with vertices.
		/// </summary>
		Dictionary<KeyValuePair<ElementId, DistributionOfNormals>, PolyMesh> materialMeshMap = new Dictionary<KeyValuePair<ElementId, DistributionOfNormals>, PolyMesh>();
		/// <summary>
		/// Renderer ids of the materials already sent, keyed by document and material id, so each
		/// material is defined only once per export and a linked model's material never takes the
		/// id of another model's.
		/// </summary>
		Dictionary<KeyValuePair<Document, int>, int> usedMaterials = new Dictionary<KeyValuePair<Document, int>, int>();


		Stack<int> groupStack = new Stack<int>();//Stores number of groups used by an instance group, for cleanup.

		/// <summary>
		/// Empty means a live connection to the renderer; any other value is the file that Start
		/// opens and Finish closes.
		/// </summary>
		string path = "";


		Stack<ElementId> elementStack = new Stack<ElementId>();

		/// <summary>
		/// Renderer id of the material from the last OnMaterial call, not necessarily the Revit
		/// element id; OnPolymesh and insertMeshes pass its integer value to setMaterial.
		/// </summary>
		ElementId currentMaterialId = ElementId.InvalidElementId;
		Dictionary<uint, ElementId> polymeshToMaterialId = new Dictionary<uint, ElementId>();


		bool transformCompass = true;
		/// <summary>
		/// Stays the identity unless Start builds a rotation from the project angle, so with
		/// transformCompass false neither groups nor camera are rotated.
		/// </summary>
		Transform northTransform = Transform.Identity;
		
		public KeyShotExportContext(Document document, string path, bool exportRpc, bool transformCompass)
		{
			this.path = path;
			documentStack.Push(document);
			this.exportRpc = exportRpc;
			this.transformCompass = transformCompass;
		}
        
		/// <summary>
		/// The north transform is sent whenever groupSize is zero, which is each outermost group,
		/// because groupSize drops back to zero each time such a group closes. Nested groups
		/// inherit the rotation instead of receiving it again.
		/// </summary>
		private void addGroup(string name) {
			SceneApiWrapper.beginGroup(name);
			if (groupSize == 0) { // apply transform to the very first group only
				insertTransform(northTransform);
			}
			groupSize++;
		}
		/// <summary>
		/// Each addGroup must be paired with one endGroup, or groupSize stays off and the next
		/// top-level group misses the north transform.
		/// </summary>
		private void endGroup() {
			SceneApiWrapper.endGroup();
			groupSize--;
		}

		/// <summary>
		/// Returning false ends the export before any other callback runs. The connected flag is
		/// cleared first so that Finish, which Revit still calls, does not close a connection or
		/// file that was never opened.
		/// </summary>
		public bool Start()
		{
			SceneApiWrapper.connected = false;
			if (path == "") {
				StringBuilder msg = new StringBuilder(200);
				// The document title names the session; msg receives up to its 200-character
				// capacity of error text, which is shown to the user.
				bool success = SceneApiWrapper.connect(currentDocument.Title, msg, msg.Capacity);
				if(!success) {
					TaskDialog.Show("KeyShot Export", "An error occured during connection to KeyShot: \n"+ msg.ToString());
					return false;
				}
			}else {
				if(!SceneApiWrapper.openFile(path)) {
					return false;
				}
			}
			// Per-export state is reset here because a context could be reused for another export.
			CurrentPolymeshIndex = 0;
			polymeshToMaterialId.Clear();
			SceneApiWrapper.connected = true;

            // compass transform
            if (transformCompass) {
				// pos.Angle is the angle of the project location at the internal origin; adding
				// π/2 turns it by a further quarter turn. For an angle of 0 the rotation about Z
				// is 90 degrees, mapping +X to +Y.
				ProjectPosition pos = currentDocument.ActiveProjectLocation.get_ProjectPosition(XYZ.Zero);
				northTransform = Transform.CreateRotation(XYZ.BasisZ, pos.Angle + (Math.PI/2.0));
            }
            return true;
		}

		/// <summary>
		/// Closes whichever channel Start opened: disconnect for a live connection, closeFile for a
		/// file. Nothing is done if Start failed.
		/// </summary>
		public void Finish()
		{
            if (!SceneApiWrapper.connected) {
                return;
            }
            if (path == "") {
                SceneApiWrapper.disconnect();
            }else {
                SceneApiWrapper.closeFile();
            }
		}

		public void OnPolymesh(PolymeshTopology polymesh)
		{
			if (!SceneApiWrapper.connected)
			{
				return;
			}
			
			// Inside an instance the mesh is only buffered; insertMeshes sends the buffer when the
			// next instance starts or this one ends.
			if (currentMaterialId != null && inInstance)
			{
		
				KeyValuePair<ElementId, DistributionOfNormals> key = new KeyValuePair<ElementId, DistributionOfNormals>(currentMaterialId, polymesh.DistributionOfNormals);
				if (!materialMeshMap.ContainsKey(key))
				{
					materialMeshMap.Add(key, new PolyMesh());
				}
				PolyMesh mesh = materialMeshMap[key];
				


				// Facet indices are shifted past the vertices already merged. If the buffer holds
				// 8 vertices, a facet (0, 1, 2) is stored as (8, 9, 10).
				int vertexIndexOffset = mesh.vertices.Count;
	
				for (int i = 0; i < polymesh.NumberOfFacets; i++)
				{
					PolymeshFacet facet = polymesh.GetFacet(i);
					mesh.triangles.Add(facet.V1 + vertexIndexOffset);
					mesh.triangles.Add(facet.V2 + vertexIndexOffset);
					mesh.triangles.Add(facet.V3 + vertexIndexOffset);
				}
				for (int i = 0; i < polymesh.NumberOfPoints; i++)
				{
					XYZ p = polymesh.GetPoint(i);
					mesh.vertices.Add(p);
				}

				// Only per-point normals are kept; meshes with any other distribution go into
				// buffers without normals.
				if (polymesh.DistributionOfNormals == DistributionOfNormals.AtEachPoint)
				{
					for (int i = 0; i < polymesh.NumberOfNormals; i++)
					{

						XYZ n = polymesh.GetNormal(i);
						mesh.normals.Add(n);
					}
				}
	
				for (int i = 0; i < polymesh.NumberOfUVs; i++)
				{
					UV t = polymesh.GetUV(i);
					mesh.uvs.Add(t);
				}
			}else {
				// Outside instances each element's mesh gets its own group named after its
				// category, so loose geometry is sorted by category in the scene; elements without
				// a category are sent ungrouped.
				if (inInstance == false && CurrentElement?.Category != null) {
					addGroup(CurrentElement.Category.Name);
				}

				SceneApiWrapper.beginTriangleObject(GetCurrentElementName());
                // Triangles are sent before vertices here and in every other mesh the class sends,
                // so the indices refer to vertices that follow in the same triangle object.
                for (int i = 0; i < polymesh.NumberOfFacets; i++) {
                    PolymeshFacet facet = polymesh.GetFacet(i);
                    SceneApiWrapper.addTriangle(facet.V1, facet.V2, facet.V3);
                }
				for (int i = 0; i < polymesh.NumberOfPoints; i++) {
					XYZ p = polymesh.GetPoint(i);
					SceneApiWrapper.addVertex((float)p.X, (float)p.Y, (float)p.Z);
				}

				if (polymesh.DistributionOfNormals == DistributionOfNormals.AtEachPoint) {
					for (int i = 0; i < polymesh.NumberOfNormals; i++) {

						XYZ n = polymesh.GetNormal(i);
						SceneApiWrapper.addNormal((float)n.X, (float)n.Y, (float)n.Z);
					}
				}

				for (int i = 0; i < polymesh.NumberOfUVs; i++) {
					UV t = polymesh.GetUV(i);
					SceneApiWrapper.addUV((float)t.U, (float)t.V);
				}

				// Uses the remapped id from OnMaterial, which matches the id under which
				// addMaterial defined the material.
				SceneApiWrapper.setMaterial(currentMaterialId.IntegerValue);

				SceneApiWrapper.endTriangleObject();

				if (inInstance == false && CurrentElement?.Category != null) {
					endGroup();
				}
			}
		}

		/// <summary>
		/// Returns an empty string when no element resolves, so every group and object still gets a
		/// name.
		/// </summary>
		string GetCurrentElementName()
		{
			Element element = CurrentElement;
			if (element != null)
			{
				return element.Name;
			}
			return "";
		}

		/// <summary>
		/// Must run before the polymeshes it applies to, because currentMaterialId, the material's
		/// renderer id, is read in OnPolymesh.
		/// </summary>
		public void OnMaterial(MaterialNode node)
		{
			// The key includes the document, so the same material id in the host and in a link
			// counts as two materials.
			KeyValuePair<Document, int> key = new KeyValuePair<Document, int>(currentDocument, node.MaterialId.IntegerValue);
			if (usedMaterials.ContainsKey(key))
			{
				currentMaterialId = new ElementId(usedMaterials[key]);
				return;
			}
			Material mat = currentDocument.GetElement(node.MaterialId) as Material;
			// An id already taken by another model's material is replaced by a new negative one.
			usedMaterials.Add(key, usedMaterials.ContainsValue(key.Value) ? -2 - usedMaterials.Count : key.Value);
			currentMaterialId = new ElementId(usedMaterials[key]);
			// addMaterial returns without sending anything when the element is not a Material, yet
			// the id stays recorded and is still set on meshes.
			addMaterial(mat, currentMaterialId.IntegerValue);
		}

		string GetMaterialName(ElementId materialId)
		{
			Material material = currentDocument.GetElement(materialId) as Material;
			if (material != null)
			{
				return material.Name;
			}
			return "";
		}

		bool IsMaterialValid(ElementId materialId)
		{
			Material material = currentDocument.GetElement(materialId) as Material;
			if (material != null)
			{
				return true;
			}
			return false;
		}

		public bool IsCanceled()
		{
			return isCancelled;
		}

		

		public void OnDaylightPortal(DaylightPortalNode node)
		{
			
		}

		/// <summary>
		/// An RPC is replaced by two crossed vertical quads sized from the element's bounding box,
		/// inside a group that carries the node transform and then the box transform.
		/// </summary>
		public void OnRPC(RPCNode node)
		{
			if (!exportRpc) return;
			
			addGroup(GetCurrentElementName());
			insertTransform(node.GetTransform());
			BoundingBoxXYZ boundingBox = CurrentElement.get_BoundingBox(null);
			insertTransform(boundingBox.Transform);

			// Half extents centre each quad on the origin. A box 2 by 4 by 3 gives one quad from x
			// = -1 to 1 and one from y = -2 to 2, both 3 high.
			float xDim = 0.5f*(float)(boundingBox.Max.X - boundingBox.Min.X);
			float yDim = 0.5f*(float)(boundingBox.Max.Y - boundingBox.Min.Y);
			float height = (float)(boundingBox.Max.Z - boundingBox.Min.Z);

            SceneApiWrapper.beginTriangleObject(node.NodeName);
           
            // Both quads share one triangle object, so the second pair of triangles refers to
            // vertices 4 to 7, which are added after the first four.
            SceneApiWrapper.addTriangle(0, 1, 2);
			SceneApiWrapper.addTriangle(2, 1, 3);

			SceneApiWrapper.addVertex(-xDim, 0, 0);
			SceneApiWrapper.addVertex(xDim, 0, 0);
			SceneApiWrapper.addVertex(-xDim, 0, height);
			SceneApiWrapper.addVertex(xDim, 0, height);

			SceneApiWrapper.addTriangle(4, 5, 6);
			SceneApiWrapper.addTriangle(6, 5, 7);

			SceneApiWrapper.addVertex(0, -yDim, 0);
			SceneApiWrapper.addVertex(0, yDim, 0);
			SceneApiWrapper.addVertex(0, -yDim, height);
			SceneApiWrapper.addVertex(0, yDim, height);

			SceneApiWrapper.endTriangleObject();

			endGroup();
		}

		/// <summary>
		/// Returns Skip when Start did not connect, so nothing in the view is walked; otherwise
		/// sends the camera before any geometry.
		/// </summary>
		public RenderNodeAction OnViewBegin(ViewNode node)
		{
			if (!SceneApiWrapper.connected) return RenderNodeAction.Skip;
			View3D view = currentDocument.GetElement(node.ViewId) as View3D;

			//Set perspective
			ViewOrientation3D orientation = view.GetOrientation();
			CameraInfo cameraInfo = node.GetCameraInfo();
			// Revit's CameraInfo spells the property IsPespective; the renderer receives true for
			// an orthographic camera.
			bool isParallel = (!cameraInfo.IsPespective);

			//Field of view
			double aspectRatio = cameraInfo.HorizontalExtent/cameraInfo.VerticalExtent;

			float[] fov = new float[4];
			// Each entry is the angle from the view axis to one edge, with offsets moving the view
			// window off centre. The vertical entries are widened by the aspect ratio: for extents
			// 4 by 2 and distance 1 with no offsets, fov[1] is atan(2 * 2 * 0.5) = atan(2).
			fov[0] = (float)(Math.Atan((cameraInfo.HorizontalExtent - (cameraInfo.RightOffset*2.0)) * 0.5f / cameraInfo.TargetDistance));
			fov[1] = (float)(Math.Atan((cameraInfo.VerticalExtent + (cameraInfo.UpOffset * 2.0)) * aspectRatio * 0.5f / cameraInfo.TargetDistance));
			fov[2] = (float)(Math.Atan((cameraInfo.HorizontalExtent + (cameraInfo.RightOffset * 2.0)) * 0.5f / cameraInfo.TargetDistance));
			fov[3] = (float)(Math.Atan((cameraInfo.VerticalExtent - (cameraInfo.UpOffset*2.0)) * aspectRatio * 0.5f / cameraInfo.TargetDistance));
			for (int i=0; i<fov.Length; i++) {
                // The radian value is converted to degrees: (a/(π/2))*0.5*180 equals a*180/π, so
                // a half-angle of π/4 gives 45.
                fov[i] = 0.5f * (fov[i] / (float)(Math.PI/2.0)) * 180.0f;
			}

			// Eye and directions get the same north rotation as the geometry groups, so the camera
			// keeps its place relative to the model.
			XYZ eye = northTransform.OfPoint(orientation.EyePosition);
			XYZ forward = northTransform.OfVector(orientation.ForwardDirection);
			XYZ up = northTransform.OfVector(orientation.UpDirection);
			SceneApiWrapper.setCamera((float)eye.X, (float)eye.Y, (float)eye.Z, (float)forward.X, (float)forward.Y, (float)forward.Z, (float)up.X, (float)up.Y, (float)up.Z, isParallel, fov);

			return RenderNodeAction.Proceed;
		}

		public void OnViewEnd(ElementId elementId)
		{
		}

		/// <summary>
		/// The element stack lets nested callbacks find the element that owns them; every push here
		/// is matched by the pop in OnElementEnd.
		/// </summary>
		public RenderNodeAction OnElementBegin(ElementId elementId)
		{
			elementStack.Push(elementId);
			return RenderNodeAction.Proceed; 
		}

		public void OnElementEnd(ElementId elementId)
		{
			elementStack.Pop();
		}

		public RenderNodeAction OnFaceBegin(FaceNode node)
		{
			return RenderNodeAction.Proceed;
		}

		public void OnFaceEnd(FaceNode node)
		{
			
		}

		/// <summary>
		/// Meshes buffered for an outer instance are flushed before this one opens its groups, so
		/// they stay under the outer instance's groups and transform.
		/// </summary>
		public RenderNodeAction OnInstanceBegin(InstanceNode node)
		{
			if (!SceneApiWrapper.connected) return RenderNodeAction.Skip;
			insertMeshes();
			inInstance = true;

			ElementId symbolId = node.GetSymbolId();
			if (instanceids.ContainsKey(symbolId.IntegerValue))
			{
				instanceids[symbolId.IntegerValue] += 1;
			}
			else
			{
				instanceids.Add(symbolId.IntegerValue, 1);
			}

			FamilySymbol symbol = currentDocument.GetElement(symbolId) as FamilySymbol;
			// The category chain is collected from the leaf upward and popped so the root
			// category's group opens first. A subcategory with one parent gives two groups, and
			// groupStack records 2.
			Stack<Category> categories = new Stack<Category>();

            Category category = CurrentElement.Category;
			while (category != null)
			{
				categories.Push(category);
                category = category.Parent;
			}
			groupStack.Push(categories.Count);
			while (categories.Count > 0)
			{
				category = categories.Pop();
				addGroup(category.Name);
			}
			// One more group, named after the family or else the element, holds the instance
			// transform; OnInstanceEnd closes it together with the category groups.
			addGroup(symbol != null ? symbol.FamilyName : GetCurrentElementName());
			insertTransform(node.GetTransform());

			return RenderNodeAction.Proceed; 
		}

		/// <summary>
		/// The Revit transform is laid out as a 4 by 4 matrix with the basis vectors and origin as
		/// consecutive rows, the last column being 0, 0, 0, 1.
		/// </summary>
		void insertTransform(Transform trans)
		{
            double[] mat = new double[16];
			mat[0] = trans.BasisX[0]; mat[1] = trans.BasisX[1]; mat[2] = trans.BasisX[2]; mat[3] = 0.0;
			mat[4] = trans.BasisY[0]; mat[5] = trans.BasisY[1]; mat[6] = trans.BasisY[2]; mat[7] = 0.0;
			mat[8] = trans.BasisZ[0]; mat[9] = trans.BasisZ[1]; mat[10] = trans.BasisZ[2]; mat[11] = 0.0;
			mat[12] = trans.Origin[0]; mat[13] = trans.Origin[1]; mat[14] = trans.Origin[2]; mat[15] = 1.0f;

			SceneApiWrapper.transform(mat);
		}
		
		/// <summary>
		/// Sends one triangle object per material and normal layout, named after the current
		/// element, then empties the buffer so no mesh is sent twice.
		/// </summary>
		void insertMeshes()
		{
			//Join Meshes
			foreach (KeyValuePair<KeyValuePair<ElementId, DistributionOfNormals>, PolyMesh> mesh in materialMeshMap)
			{
                SceneApiWrapper.beginTriangleObject(GetCurrentElementName());

				for (int i = 0; i < mesh.Value.triangles.Count; i += 3) {
                    SceneApiWrapper.addTriangle(mesh.Value.triangles[i], mesh.Value.triangles[i + 1], mesh.Value.triangles[i + 2]);
                }
                for (int i=0; i<mesh.Value.vertices.Count; i++) { 
					XYZ p = mesh.Value.vertices[i];
					SceneApiWrapper.addVertex((float)p.X, (float)p.Y, (float)p.Z);
                }

				for (int i = 0; i < mesh.Value.normals.Count; i++) {
					XYZ p = mesh.Value.normals[i];
					SceneApiWrapper.addNormal((float)p.X, (float)p.Y, (float)p.Z);
				}

				for (int i = 0; i < mesh.Value.uvs.Count; i++) {
					UV p = mesh.Value.uvs[i];
					SceneApiWrapper.addUV((float)p.U, (float)p.V);
				}

				// The key's material id is the remapped renderer id stored while buffering, so the
				// merged mesh keeps the material it was built with.
				SceneApiWrapper.setMaterial(mesh.Key.Key.IntegerValue);

				SceneApiWrapper.endTriangleObject();
			}
			materialMeshMap.Clear();
		}
		
		/// <summary>
		/// Picks a renderer material type from the emissive luminance and the material class and
		/// sends the material colour. Emissive materials take priority over every class.
		/// </summary>
		void addMaterial(Material mat, int id) {
            if (mat == null) return;
            double emissive = 0;
            double color_temperature = 0;
			ElementId materialAssetId = mat.AppearanceAssetId;
			AppearanceAssetElement appearanceAssetElement = currentDocument.GetElement(materialAssetId) as AppearanceAssetElement;
			if (appearanceAssetElement != null) {
				Asset asset = appearanceAssetElement.GetRenderingAsset();
				// An empty rendering asset is replaced by an application appearance asset with the
				// same name; if several match, the last one wins.
				if (asset.Size == 0) {
					//Look the asset up by name among the application's appearance assets
					AssetSet materialAssets = currentDocument.Application.get_Assets(AssetType.Appearance);
					foreach (Asset x in materialAssets) {
						if (x.Name == asset.Name) {
							asset = x;
						}
					}
				}
				//Iterate through the properties of the asset
				for (int idx = 0; idx < asset.Size; idx++) {
					AssetProperty assetProperty = asset[idx];
					if (assetProperty.Name == "generic_self_illum_color_temperature") {
						PropertyInfo pp = assetProperty.GetType().GetProperty("Value");
						// The value is read by reflection because the double and float asset
						// property types expose Value separately.
						if (assetProperty is AssetPropertyDouble) {
							color_temperature = (double)pp.GetValue(assetProperty);
						}else if(assetProperty is AssetPropertyFloat) {
							float color_temperatureFloat = (float)pp.GetValue(assetProperty);
						}

					}else if (assetProperty.Name == "generic_self_illum_luminance") {
						//emissive luminance
						PropertyInfo pp = assetProperty.GetType().GetProperty("Value");
						if (assetProperty is AssetPropertyDouble) {
							emissive = (double)pp.GetValue(assetProperty);
						} else if (assetProperty is AssetPropertyFloat) {
							emissive = (float)pp.GetValue(assetProperty);
						}
					}
				}
			}
			Color diffuse = mat.Color;
			// A material without a valid colour falls back to mid grey; 180 / 255 gives about
			// 0.706 per channel.
			if (!mat.Color.IsValid) {
				diffuse = new Color(180, 180, 180);
			}
			if (emissive > 0) {
				SceneApiWrapper.setEmissive(id, mat.Name);
			} else {
				// Metal maps to the metal type; Plastic and Leather to plastic; Glass to clear
				// glass with white colour; all other classes, named or not, to diffuse. Channels
				// are scaled from 0 to 255 into 0 to 1.
				if (mat.MaterialClass == "Metal") {
					SceneApiWrapper.setMetal(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else if (mat.MaterialClass == "Plastic") {
					SceneApiWrapper.setPlastic(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else if (mat.MaterialClass == "Glass") {
					SceneApiWrapper.setGlass(id, mat.Name, 1.0f, 1.0f, 1.0f);
				} else if (mat.MaterialClass == "Concrete") {
					SceneApiWrapper.setDiffuse(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else if(mat.MaterialClass == "Miscellaneous") {
                    SceneApiWrapper.setDiffuse(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
                } else if (mat.MaterialClass == "Wood") {
					SceneApiWrapper.setDiffuse(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else if (mat.MaterialClass == "Paint") {
					SceneApiWrapper.setDiffuse(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else if (mat.MaterialClass == "Stone") {
					SceneApiWrapper.setDiffuse(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else if (mat.MaterialClass == "Leather") {
					SceneApiWrapper.setPlastic(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else if (mat.MaterialClass == "Ceramic") {
					SceneApiWrapper.setDiffuse(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else if (mat.MaterialClass == "Fabric") {
					SceneApiWrapper.setDiffuse(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				} else {
					//Generic otherwise
					SceneApiWrapper.setDiffuse(id, mat.Name, diffuse.Red / 255.0f, diffuse.Green / 255.0f, diffuse.Blue / 255.0f);
				}
			}
		}

		/// <summary>
		/// Closes the category groups counted in groupStack plus the family group. A chain of 2
		/// categories closes 3 groups. The buffer is flushed first so merged meshes land inside
		/// those groups.
		/// </summary>
		public void OnInstanceEnd(InstanceNode node)
		{
			if (!SceneApiWrapper.connected) return;
			insertMeshes();
			int times = 1 + groupStack.Pop();
			for (int i=0; i< times; i++) {
				endGroup();
			}
			// Still inside the instance that holds a nested one.
			inInstance = groupStack.Count > 0;
		}

		public RenderNodeAction OnLinkBegin(LinkNode node)
		{
			// The group is named before the linked document is pushed, so GetCurrentElementName
			// resolves the link element in the document that holds it.
			addGroup(GetCurrentElementName());
			documentStack.Push(node.GetDocument());
			insertTransform(node.GetTransform());
			return RenderNodeAction.Proceed;
		}

		/// <summary>
		/// The group closes before the linked document is popped, pairing with OnLinkBegin, which
		/// opened it before pushing.
		/// </summary>
		public void OnLinkEnd(LinkNode node)
		{
			endGroup();
			documentStack.Pop();
		}


		//Light rendering
		private double lux_eval_blackbody(double wavelength, double T) {
			// Evaluates the blackbody spectral form c1 * λ^-5 / (exp(c2 / (T * λ)) - 1), with
			// wavelength λ in metres and T in kelvin.
			return 3.741832e-16 * Math.Pow(wavelength,- 5) / (Math.Exp(0.01438786 / (T * wavelength)) - 1);
		}
		/// <summary>
		/// Forty sample wavelengths from 380 to 770 nm in 10 nm steps; the three weight tables
		/// below must have the same length, because the loop indexes them all by this array's
		/// length.
		/// </summary>
		readonly double[] lux_spectral_wavelength = { 380e-9, 390e-9, 400e-9, 410e-9, 420e-9, 430e-9, 440e-9,
    450e-9, 460e-9, 470e-9, 480e-9, 490e-9, 500e-9, 510e-9, 520e-9,
    530e-9, 540e-9, 550e-9, 560e-9, 570e-9, 580e-9, 590e-9, 600e-9,
    610e-9, 620e-9, 630e-9, 640e-9, 650e-9, 660e-9, 670e-9, 680e-9,
    690e-9, 700e-9, 710e-9, 720e-9, 730e-9, 740e-9, 750e-9, 760e-9,
    770e-9};
		readonly double[] lux_spectral_x = {  0.0014, 0.0042, 0.0143, 0.0435, 0.1344, 0.2839, 0.3483, 0.3362, 0.2908,
    0.1954, 0.0956, 0.0320, 0.0049, 0.0093, 0.0633, 0.1655, 0.2904, 0.4334, 0.5945, 0.7621, 0.9163, 1.0263, 1.0622,
    1.0026, 0.8544, 0.6424, 0.4479, 0.2835, 0.1649, 0.0874, 0.0468, 0.0227, 0.0114, 0.0058, 0.0029, 0.0014, 0.0007,
    0.0003, 0.0002, 0.0001};

		readonly double[] lux_spectral_y = { 0.0000, 0.0001, 0.0004, 0.0012, 0.0040, 0.0116, 0.0230, 0.0380, 0.0600,
    0.0910, 0.1390, 0.2080, 0.3230, 0.5030, 0.7100, 0.8620, 0.9540, 0.9950, 0.9950, 0.9520, 0.8700, 0.7570, 0.6310,
    0.5030, 0.3810, 0.2650, 0.1750, 0.1070, 0.0610, 0.0320, 0.0170, 0.0082, 0.0041, 0.0021, 0.0010, 0.0005, 0.0002,
    0.0001, 0.0001, 0.0000};

		readonly double[] lux_spectral_z = { 0.0065, 0.0201, 0.0679, 0.2074, 0.6456, 1.3856, 1.7471, 1.7721, 1.6692,
    1.2876, 0.8310, 0.4652, 0.2720, 0.1582, 0.0782, 0.0422, 0.0203, 0.0087, 0.0039, 0.0021, 0.0017, 0.0011, 0.0008,
    0.0003, 0.0002, 0.0000, 0.0000, 0.0000, 0.0000, 0.0000, 0.0000, 0.0000, 0.0000, 0.0000, 0.0000, 0.0000, 0.0000,
    0.0000, 0.0000, 0.0000};
		/// <summary>
		/// Weights the blackbody spectrum with the three tables, sums each channel, and divides by
		/// the total, so the three outputs add up to 1. A total of zero leaves them unscaled.
		/// </summary>
		private void lux_temperature_to_xyz(double T, ref double[] xyz) {
			double x = 0, y = 0, z = 0;
			for (int i = 0; i < lux_spectral_wavelength.Length; i++) {
				double wavelength = lux_spectral_wavelength[i];
                double Me = lux_eval_blackbody(wavelength, T);

				x += lux_spectral_x[i] * Me;
				y += lux_spectral_y[i] * Me;
				z += lux_spectral_z[i] * Me;
			}
			double sum = x + y + z;
			if (sum > 0) {
				double inv_sum = 1.0 / sum;
				x *= inv_sum;
				y *= inv_sum;
				z *= inv_sum;
			}
			xyz[0] = x;
			xyz[1] = y;
			xyz[2] = z;
		}

		/// <summary>
		/// Turns a colour temperature into an sRGB colour. Luminance 50 sets Y, and X and Z are
		/// rebuilt from the chromaticity: X = x * 50 / y and Z = (1 - x - y) * 50 / y.
		/// </summary>
		void getLightColor(ref float[] rgb, double kelvin) {
			double[] xyz = new double[3];
			lux_temperature_to_xyz(kelvin, ref xyz);

			double[] mXYZFinal = new double[3];
			double luminance = 50.0;

			mXYZFinal[0] = (xyz[0] * luminance) / xyz[1];
			mXYZFinal[1] = luminance;
			mXYZFinal[2] = ((((1 - xyz[0]) - xyz[1]) * luminance) / xyz[1]);


			double X = mXYZFinal[0] / 100.0f; //X from 0 to  95.047      (Observer = 2°, Illuminant = D65)
			double Y = mXYZFinal[1] / 100.0f; //Y from 0 to 100.000
			double Z = mXYZFinal[2] / 100.0f; //Z from 0 to 108.883

			// Linear RGB from XYZ. With x = y = 1/3, X, Y and Z are all 0.5, and R = 0.5 *
			// (3.240479 - 1.53715 - 0.498535) ≈ 0.602.
			double R = X * 3.240479 + Y * -1.53715 + Z * -0.498535;
			double G = X * -0.969256 + Y * 1.875992 + Z * 0.041556;
			double B = X * 0.055648 + Y * -0.204043 + Z * 1.057311;

			double nR, nG, nB;

			// sRGB gamma: the power curve above 0.0031308 and the linear segment below. R ≈ 0.602
			// becomes about 0.80, and values are capped at 1 on the top side only.
			if (R > 0.0031308) {
				nR = (1.055 * Math.Pow(R, (1.0 / 2.4)) - 0.055);
			} else {
				nR = 12.92 * R;
			}

			if (G > 0.0031308) {
				nG = (1.055 * Math.Pow(G, (1.0 / 2.4)) - 0.055);
			} else {
				nG = 12.92 * G;
			}

			if (B > 0.0031308) {
				nB = (1.055 * Math.Pow(B, (1.0 / 2.4)) - 0.055);
			} else {
				nB = 12.92 * B;
			}
			nR = Math.Min(nR, 1.0);
			nG = Math.Min(nG, 1.0);
			nB = Math.Min(nB, 1.0);

			rgb[0] = (float)nR;
			rgb[1] = (float)nG;
			rgb[2] = (float)nB;
		}

		public void OnLight(LightNode node) {
			// Any failure in light conversion is swallowed, so one bad fixture does not stop the
			// export. A group opened before the exception is closed.
			int openGroups = groupSize;
			try {
				LightType lightType = LightType.GetLightTypeFromInstance(currentDocument, CurrentElement.Id);

				LightShape shape = lightType.GetLightShape();

				InitialIntensity intensity = lightType.GetInitialIntensity();

				LightDistribution dist = lightType.GetLightDistribution();

				addGroup(GetCurrentElementName());
				insertTransform(node.GetTransform());

				float[] lightColor = new float[3] { 1.0f, 1.0f, 1.0f };
				// The colour comes from the light type's initial colour temperature; only the
				// point light passes it to the renderer.
				getLightColor(ref lightColor, lightType.GetInitialColor().TemperatureValue);

                // IES profiles are written into the renderer's texture folder, read from the
                // registry, and the light returns early without adding a shape light. With no
                // folder registered, the light is sent by its shape.
                if (dist is PhotometricWebLightDistribution) {
                    PhotometricWebLightDistribution d = (dist as PhotometricWebLightDistribution);
					string fileName = d.PhotometricWebFile;

					AssetPropertyString photometricWebFile = (node.GetAsset()["lightProfileCacheData"] as AssetPropertyString);
					string dir = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Luxion\\KeyShot 6", "ResourceFolder", "");
					if (photometricWebFile != null && !string.IsNullOrEmpty(dir)) {

						byte[] encodedBytes = Encoding.UTF8.GetBytes(photometricWebFile.Value);
						dir += "/textures/";
						// The profile file keeps the name of Revit's photometric web file and
						// holds the asset's cached profile text as UTF-8 bytes.
						File.WriteAllBytes(dir + fileName, encodedBytes);
						SceneApiWrapper.addIesLight(GetCurrentElementName(), dir + fileName);
                        endGroup();
                        return;
					}
				}

				if (shape is CircleLightShape) {
					CircleLightShape s = (shape as CircleLightShape);
					double dia = s.EmitDiameter;
				}

				// Rectangle lights are sent as line lights using emit length and width; a circle
				// shape sends no light of its own.
				if (shape is RectangleLightShape) {
					RectangleLightShape s = (shape as RectangleLightShape);
					double length = s.EmitLength;
					double height = s.EmitWidth;
					float watts = (float)intensity.InitialIntensityValue;
					SceneApiWrapper.addLineLight(GetCurrentElementName(), watts, (float)length, (float)height);
				}

				if (shape is PointLightShape) {
					PointLightShape s = (shape as PointLightShape);
					SceneApiWrapper.addPointLight(GetCurrentElementName(), (float)intensity.InitialIntensityValue, lightColor);
				}

				// Line lights get four times the initial intensity and a width of 0.00001, making
				// them thin strips of the emit length.
				if (shape is LineLightShape) {
					LineLightShape s = (shape as LineLightShape);
					float watts = (float)intensity.InitialIntensityValue;
					watts = watts * 4.0f;
					SceneApiWrapper.addLineLight(GetCurrentElementName(), watts, (float)s.EmitLength, 0.00001f);

				}

				endGroup();
            }catch(Exception) {
				if (groupSize > openGroups) {
					endGroup();
				}
            }
		}	
	}
}
