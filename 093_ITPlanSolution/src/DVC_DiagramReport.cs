/*
 * Builds an information flow diagram for a device group or a device. It gathers the related
 * groups, devices and peripherals, places them evenly on a circle, and then draws one link for
 * each ordered pair of nodes that shares information flows. GetDiagram runs Init, then
 * CreateDiagram, then hands the result to DiagramViewManager. CreateDiagram fills the diagram
 * through CreateDeviceDiagram, adds decorations or a non-default layout, and truncates the size
 * last. Node and link counts are capped by the inherited maxNodeCount and maxLinkCount, and going
 * past either sets bShowThresholdWarning.
 */
namespace ITPlanSolution
{
	using System;
	using System.Linq;
	using System.Collections;
	using System.Web;
	using System.Drawing;
	using AlfaCore;
	using PrideRen;
	using QuanoLix;
	using ObdaLix;

	[AlfaClass("PresentationObjectHandler")]
	public class DVC_DiagramReport : InformationFlowDiagram
	{
		public DVC_DiagramReport()
		{
		}

		protected override void Init(AlfaPresentationDiagram anObject)
		{
			base.Init(anObject);
		}

		protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
		{
			// Init runs before CreateDiagram so the inherited state it reads, such as ifdContext
			// and bLandscape, is prepared for this diagram object.
			Init(anObject);

			AlfaDiagram diagram = CreateDiagram(anObject, aBaseRef);

			if ((diagram != null))
			{
				DiagramViewManager viewManager = new DiagramViewManager(Cntx);

				// The view update runs only when a diagram was built. Afterwards bAggregate is
				// cleared, so the aggregate setting applies to this one build only.
				viewManager.UpdateInformationFlowDiagram(anObject, diagram, ifdContext, diagramViewRef, bAggregate);

				bAggregate = false;
			}

			return diagram;
		}

		/// <summary>
		/// Only DeviceGroup and Device count as navigator objects; the literal is split on commas
		/// and the class name must match one entry exactly.
		/// </summary>
		protected override Boolean IsNavigatorObject(AlfaReference aRef)
		{
			string className = Cntx.GetClassName(aRef);

			return new AlfaStrArray("DeviceGroup,Device", ',').Contains(className);
		}

		protected AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
		{
			AlfaDiagram diagram = anObject.CreateDiagram();

			diagram.BaseReference = aBaseRef;
			diagram.Landscape = bLandscape;

			// The default format is set first so that Width and Height, which CreateDeviceDiagram
			// uses for placing nodes, come from a known page size.
			diagram.SetFormat(AlfaDiagramFormat.DefaultFormatName);

			CreateDeviceDiagram(diagram);
			MoveItems(diagram);

			// Link count decorations are added only when the definition enables them, the default
			// layout is kept, and no link properties are selected.
			if ((ifdContext.IFDef.LinkCountDecoration 
				&& DiagramUtility.IsDefaultLayout(anObject.LayouterDefName)
				&& !ifdContext.LinkPropertiesSelected))
			{
				CreateLinkCountDecorations(diagram, ifdContext);
			}

			// With a non-default layouter, the layout area is the diagram's initial logical size.
			// If diagramFormat names a registered format, the format is switched and the area is
			// recomputed from the new size before layout.
			if (!DiagramUtility.IsDefaultLayout(anObject.LayouterDefName))
			{
				DiagramLayouter layouter = new DiagramLayouter(Cntx);
				Size diagramSize = diagram.GetLogInitSize();

				ObdaLix.RectangleD layoutArea =
					new ObdaLix.RectangleD(0, 0, diagramSize.Width, diagramSize.Height);

				if ((diagramFormat != "") && (AlfaDiagram.Formats.FindByName(diagramFormat) !=
					null))
				{
					diagram.SetFormat(diagramFormat);
					diagramSize = diagram.GetLogInitSize();

					layoutArea = new ObdaLix.RectangleD(0, 0, diagramSize.Width, diagramSize.Height);
				}

				layouter.MakeLayout(diagram, anObject.LayouterDefName, layoutArea, anObject);
				diagram.MoveAllTextBoxes();
			}

			// The size is truncated last, after every node, link and text box has its final
			// position.
			TruncateDiagramSize(diagram);

			return diagram;
		}

		void CreateDeviceDiagram(AlfaDiagram aDiagram)
		{
			AlfaDiagramObject diagramItem = null;

			AlfaDRect clientR = new AlfaDRect(new AlfaDPoint(0, 0), new AlfaDSize(
				aDiagram.Width, aDiagram.Height));

			// This initial stereotype is kept when an object's class is none of the three handled
			// below; in that case the stereotype from the previous loop pass is reused.
			string nodeStereotype = "DeviceItem:DeviceGroup";

			AlfaRefArray objArray = GetDiagramObjects(aDiagram.BaseReference);

			// With no objects the diagram stays empty. Above the cap, the list keeps only its
			// first maxNodeCount entries; for example, 120 objects with a cap of 100 drop the 20
			// from index 100 on.
			if (objArray.Count == 0)
			{
				return;
			}
			else if (objArray.Count > maxNodeCount)
			{
				objArray.RemoveRange(maxNodeCount, objArray.Count - maxNodeCount);
				bShowThresholdWarning = true;
			}

			// The data tree expands DeviceGroup entries through Devices, so devices inside groups
			// become child nodes; later, links between them attach to their parent group's node.
			AlfaDataTree tree = new AlfaDataTree();

			tree.AddClassEntry("DeviceGroup", "Devices", "");
			tree.AddClassEntry("Device", "", "");
			tree.AddClassEntry("Peripheral", "", "");

			Cntx.GetDataTree(objArray, tree);

			AlfaDataTreeNodeArray devNodes = tree.GetAllNodesIfClassEqual("Device");
			AlfaDataTreeNodeArray periNodes = tree.GetAllNodesIfClassEqual("Peripheral");

			AlfaRefArray devRefs = devNodes.GetReferences();
			AlfaRefArray peripRefs = periNodes.GetReferences();

			ifdContext.LoadClassObjects(devRefs);
			ifdContext.LoadClassObjects(peripRefs);

			// Peripheral nodes are appended to devNodes so the link loop below treats devices and
			// peripherals alike.
			devNodes.Add(periNodes);

			RefHashArray allRefs = new RefHashArray();

			allRefs.Adjoin(devRefs);
			allRefs.Adjoin(peripRefs);

			// Without any device or peripheral there is nothing to link, and the method returns
			// before any node is placed, even for groups.
			if (allRefs.Count == 0)
			{
				return;
			}

			AlfaRefArray allInfoRefs = new AlfaRefArray();

			Hashtable destOcc = new Hashtable();
			Hashtable sourceOcc = new Hashtable();

			// Only flows whose two owners are both in allRefs are wanted; the loop re-checks this.
			// sourceOcc maps each owner to the flows it sends, and destOcc maps each owner to the
			// flows it receives.
			AlfaSql sql = new AlfaSql("InformationFlow", "FromOwner,ToOwner", "");

			sql.Where = "(AND FromOwner ContainsOR " + allRefs.RefArray.ToSqlString()
				+ " ToOwner ContainsOR " + allRefs.RefArray.ToSqlString() + " )";

			AlfaDataSet ds = Cntx.GetDataSet(sql);

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference infoFlowRef = ds[i].Reference;
				AlfaReference sourceRef = ds.GetReference(i, "FromOwner");
				AlfaReference destRef = ds.GetReference(i, "ToOwner");

				if (allRefs.Contains(sourceRef) && allRefs.Contains(destRef))
				{
					AlfaRefArray sArr = (AlfaRefArray)sourceOcc[sourceRef];

					if (sArr == null)
					{
						sArr = new AlfaRefArray();
						sourceOcc[sourceRef] = sArr;
					}

					sArr.Add(infoFlowRef);

					AlfaRefArray dArr = (AlfaRefArray)destOcc[destRef];

					if (dArr == null)
					{
						dArr = new AlfaRefArray();
						destOcc[destRef] = dArr;
					}

					dArr.Add(infoFlowRef);

					allInfoRefs.Add(infoFlowRef);
				}
			}

			if (allInfoRefs.Count > 0)
			{
				ifdContext.LoadClassObjects(allInfoRefs);
			}

			double off = 10;
			double itemOffsetX = 2;
			double itemOffsetY = 2;

			double itemWidth = 50;
			double itemHeight = 30;

			if (itemSizeDef != null)
			{
				itemWidth = itemSizeDef.Width;
				itemHeight = itemSizeDef.Height;
			}

			// The radius is half the smaller free extent. For a 400×300 area with 50×30 items it
			// is min(300−10−30−4, 400−50−4)/2 = 128, which puts the centre at (153, 143).
			double radius = Math.Min(clientR.Height - off - itemHeight - 2 * itemOffsetY,
				clientR.Width - itemWidth - 2 * itemOffsetX) / 2;

			double itemX0 = radius + itemWidth / 2;
			double itemY0 = radius + itemHeight / 2;

			ArrayList nodeArr = new ArrayList(objArray.Count);

			int count = objArray.Count;
			int i1 = 0;

			for (int i = 0; i < objArray.Count; i++)
			{
				// i1 advances with i, so the nodes are spaced evenly by angle; for 4 objects the
				// angles are 0, π/2, π and 3π/2.
				double t = ((double)i1 * 2 * Math.PI) / count;
				AlfaDPoint p = new AlfaDPoint(itemX0 + radius * Math.Cos(t),
					itemY0 + radius * Math.Sin(t));

				i1++;

				// A zero-size rectangle at p, inflated by half the item size, gives an item
				// rectangle centred on its point on the circle.
				AlfaDRect rect = new AlfaDRect(p, new AlfaDSize(0, 0));
				rect.Inflate(itemWidth / 2, itemHeight / 2);

				switch (Cntx.GetClassName(objArray[i].ClassId))
				{
					case "DeviceGroup":
						nodeStereotype = "DeviceItem:DeviceGroup";
						break;
					case "Device":
						nodeStereotype = "DeviceItem:Device";
						break;
					case "Peripheral":
						nodeStereotype = "ApplicationItem:Peripheral";
						break;
				}

				diagramItem = CreateDiagramNode(aDiagram, objArray[i], nodeStereotype, rect);
				nodeArr.Add(diagramItem);

				ifdContext.CheckNode(diagramItem);
			}

			int newLinkCount = 0;

			string linkStereotype = "ConnectionItem:ConnectionDot";

			// Each ordered pair of device or peripheral nodes, including a node paired with
			// itself, gets a link when some flow both starts at the first node and ends at the
			// second.
			for (int i = 0; i < devNodes.Count; i++)
			{
				if (newLinkCount > maxLinkCount) break;
				AlfaDataTreeNode device = devNodes[i];

				for (int j = 0; j < devNodes.Count; j++)
				{
					AlfaDataTreeNode dest = devNodes[j];

					AlfaRefArray sourceArr = (AlfaRefArray)sourceOcc[device.Reference];
					AlfaRefArray destArr = (AlfaRefArray)destOcc[dest.Reference];

					if (sourceArr != null && destArr != null)
					{
						AlfaRefArray infoRefArr = sourceArr.Intersection(destArr);

						if (infoRefArr.Count > 0)
						{
							AlfaDiagramNode deviceNode = null;
							AlfaDiagramNode destNode = null;

							// A node with a parent in the data tree is drawn through its parent's
							// diagram node. If FindItem finds no node for either end, no link is
							// made.
							if (device.Parent != null)
							{
								deviceNode = FindItem(nodeArr, device.Parent);
							}
							else
							{
								deviceNode = FindItem(nodeArr, device);
							}

							if (dest.Parent != null)
							{
								destNode = FindItem(nodeArr, dest.Parent);
							}
							else
							{
								destNode = FindItem(nodeArr, dest);
							}

							string theStereotype = linkStereotype;

							if (deviceNode != null && destNode != null)
							{
								// The link refers to the first shared flow, and Tag2 holds how
								// many flows the pair shares.
								AlfaDiagramLink conLine = aDiagram.CreateConnection(deviceNode, 
									destNode, (AlfaReference)infoRefArr[0], theStereotype, false);
								conLine.Tag2 = infoRefArr.Count;

								ifdContext.CheckLinkAndDecoration(aDiagram, conLine, false);

								newLinkCount++;

								// The limit is checked after the increment, so maxLinkCount + 1
								// links exist when it triggers. This break leaves only the inner
								// loop; the check at the top of the outer loop stops the rest.
								if (newLinkCount > maxLinkCount)
								{
									bShowThresholdWarning = true;
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For a DeviceGroup, the objects are its ConsistsOf members followed by its Devices. For a
		/// Device, they are every owner at either end of a flow touching it, deduplicated, plus the
		/// device itself. Any other class yields an empty list, and CreateDeviceDiagram then
		/// returns early.
		/// </summary>
		private AlfaRefArray GetDiagramObjects(AlfaReference aBaseRef)
		{
			string className = Cntx.GetClassName(aBaseRef);

			switch (className)
			{
				case "DeviceGroup":
					{
						AlfaRefArray coRefArray = Cntx.GetRefArrayValue(aBaseRef,
							"ConsistsOf");
						AlfaRefArray devRefArray = Cntx.GetRefArrayValue(aBaseRef, "Devices");

						coRefArray.Add(devRefArray);

						return coRefArray;
					}
				case "Device":
					{
						AlfaSql sql = new AlfaSql("InformationFlow", "FromOwner,ToOwner");

						sql.Where = "(OR FromOwner Contains '" + aBaseRef + "' ToOwner Contains '" +
							aBaseRef + "')";

						AlfaDataSet ds = Cntx.GetDataSet(sql);

						AlfaRefArray arr = ds.GetColumnRefArray("FromOwner");

						arr.Adjoin(ds.GetColumnRefArray("ToOwner"));

						arr.RemoveDuplications();

						arr.Adjoin(aBaseRef);

						return arr;
					}
			}

			return new AlfaRefArray();
		}

		/// <summary>
		/// Linear search matching each diagram node's ObjRef against the tree node's reference;
		/// returns the first match or null.
		/// </summary>
		private AlfaDiagramNode FindItem(ArrayList objItems, AlfaDataTreeNode node)
		{
			for (int i = 0; i < objItems.Count; i++)
			{
				AlfaDiagramNode diagramItem = (AlfaDiagramNode)objItems[i];

				if (diagramItem.ObjRef.Equals(node.Reference))
				{
					return diagramItem;
				}
			}

			return null;
		}
	}
}
