/*
 * Builds an interface system diagram around an Application or Component by finding the information
 * flows tied to it through InterfaceSystem records and drawing every flow as two links that run
 * through the base object. GetDiagram calls Init and then CreateDiagram, and passes any result to
 * DiagramViewManager. CreateDiagram draws nodes only for those two base classes, then always moves
 * items, may add link count decorations, may apply an automatic layouter, and truncates the size.
 * CreateInterfaceSystemDiagram puts the base object in the centre, pure senders on the left, pure
 * receivers on the right, and owners that both send and receive along the top and, if needed, the
 * bottom. The maxLinkCount and maxNodeCount limits trim the data and set bShowThresholdWarning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
namespace ITPlanSolution
{
	// Interface system diagram of an application or a component
	[AlfaClass("PresentationObjectHandler")]
	public class COM_InterfaceSystemDiagram : InformationFlowDiagram
	{
		/// <summary>
		/// Cached manager that is filled on first read of ComponentMngr.
		/// </summary>
		private ComponentManager _compMngr = null;
		public COM_InterfaceSystemDiagram()
			: base()
		{
		}
		private ComponentManager ComponentMngr
		{
			get
			{
				// Created once with the current Cntx and reused on every later read.
				if (_compMngr == null)
				{
					_compMngr = SolutionFactory.CreateComponentManager(Cntx);
				}
				return _compMngr;
			}
		}
		protected override void Init(AlfaPresentationDiagram anObject)
		{
			base.Init(anObject);
		}
		protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
		{
			// Init runs before CreateDiagram so the base initialisation is done before the diagram
			// is built.
			Init(anObject);
			AlfaDiagram diagram = CreateDiagram(anObject, aBaseRef);
			if (diagram != null)
			{
				DiagramViewManager dvMngr = new DiagramViewManager(Cntx);
				dvMngr.UpdateInformationFlowDiagram(anObject, diagram, ifdContext, diagramViewRef, this.bAggregate);
				// Reset after one update, so the aggregate flag applies only to the diagram just
				// built.
				this.bAggregate = false;
			}
			return diagram;
		}
		protected override bool IsNavigatorObject(AlfaReference aRef)
		{
			string className = Cntx.GetClassName(aRef);
			// Only these four class names count as navigator objects, so a Peripheral node is
			// never one, even though it can appear in the diagram.
			AlfaStrArray classList = new AlfaStrArray("ApplicationGroup,Application,Component,LocalComponent", ',');
			return classList.Contains(className);
		}
		protected AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
		{
			AlfaDiagram aDiagram = anObject.CreateDiagram();
			aDiagram.BaseReference = aBaseRef;
			aDiagram.Landscape = this.bLandscape;

			aDiagram.SetFormat(AlfaDiagramFormat.DefaultFormatName);
			string baseClassName = Cntx.GetClassName(aDiagram.BaseReference);
			// For any other base class no nodes are drawn, but the post-processing below still
			// runs on the empty diagram.
			if (baseClassName == "Application" || baseClassName == "Component")
			{
				// Diagram construction
				CreateInterfaceSystemDiagram(aDiagram);
			}
			// Do some standard post-processings
			MoveItems(aDiagram);

			// Add link count decorations (after the item move process),
			// but only with a default layouter and if the link properties are not selected
			if (ifdContext.IFDef.LinkCountDecoration && DiagramUtility.IsDefaultLayout(anObject.LayouterDefName) && !ifdContext.LinkPropertiesSelected)
			{
				CreateLinkCountDecorations(aDiagram, ifdContext);
			}

			// Applying a diagram layouter?
			if (!DiagramUtility.IsDefaultLayout(anObject.LayouterDefName))
			{
				// Make an automatic layout...
				DiagramLayouter layouter = new DiagramLayouter(Cntx);
				// Layout bounds default to the initial page size of the default format.
				System.Drawing.Size pageSize = aDiagram.GetLogInitSize();
				RectangleD bounds = new RectangleD(0, 0, pageSize.Width, pageSize.Height);
				// If diagramFormat names a known format, the diagram switches to it and the bounds
				// are taken from that page size.
				if (diagramFormat != "" && AlfaDiagram.Formats.FindByName(diagramFormat) != null)
				{
					aDiagram.SetFormat(diagramFormat);
					pageSize = aDiagram.GetLogInitSize();
					bounds = new RectangleD(0, 0, pageSize.Width, pageSize.Height);
				}
				layouter.MakeLayout(aDiagram, anObject.LayouterDefName, bounds, anObject);
				// Text boxes are moved after the layouter has positioned the nodes.
				aDiagram.MoveAllTextBoxes();
			}
			TruncateDiagramSize(aDiagram);
			return aDiagram;
		}

		// ================================================================
		private void CreateInterfaceSystemDiagram(AlfaDiagram aDiagram)
		{
			AlfaReference baseRef = aDiagram.BaseReference;
			string baseClassName = Cntx.GetClassName(baseRef.ClassId);

			// The query returns one row per InformationFlow that has an InterfaceSystem whose
			// System contains the base object, with the flow's FromOwner and ToOwner.
			AlfaSql sql = new AlfaSql("InformationFlow",
				"InformationFlow.FromOwner,InformationFlow.ToOwner", "");
			sql.Join = "InnerJoin InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.RefStr";
			sql.Where = "InterfaceSystem.System Contains " + aDiagram.BaseReference.ToSqlString();
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			// Keeps only the first maxLinkCount rows. For example, 120 rows with a limit of 100
			// drop rows 100 to 119 and turn on the warning.
			if (ds.Count > this.maxLinkCount)
			{
				ds.Rows.RemoveRange(this.maxLinkCount, ds.Count - this.maxLinkCount);
				this.bShowThresholdWarning = true;
			}

			// Distinct sending and receiving owners. A single owner can appear in both lists.
			AlfaRefArray fromRefs = ds.GetColumnRefArray("InformationFlow.FromOwner");
			fromRefs.RemoveDuplications();
			AlfaRefArray toRefs = ds.GetColumnRefArray("InformationFlow.ToOwner");
			toRefs.RemoveDuplications();
			// Owners of class Application, Component and Peripheral, plus the base object when it
			// has that class, are preloaded into ifdContext in three passes, one per class.
			int itemClassId = Cntx.GetClassId("Application");
			AlfaRefArray appRefs = fromRefs.GetArrayIfClass(itemClassId, true);
			AlfaRefArray otherRefs = toRefs.GetArrayIfClass(itemClassId, true);
			appRefs.Adjoin(otherRefs);
			if (aDiagram.BaseReference.ClassId == itemClassId)
			{
				appRefs.Adjoin(aDiagram.BaseReference);
			}
			ifdContext.LoadClassObjects(appRefs);
			itemClassId = Cntx.GetClassId("Component");
			appRefs = fromRefs.GetArrayIfClass(itemClassId, true);
			otherRefs = toRefs.GetArrayIfClass(itemClassId, true);
			appRefs.Adjoin(otherRefs);
			if (aDiagram.BaseReference.ClassId == itemClassId)
			{
				appRefs.Adjoin(aDiagram.BaseReference);
			}
			ifdContext.LoadClassObjects(appRefs);
			itemClassId = Cntx.GetClassId("Peripheral");
			appRefs = fromRefs.GetArrayIfClass(itemClassId, true);
			otherRefs = toRefs.GetArrayIfClass(itemClassId, true);
			appRefs.Adjoin(otherRefs);
			if (aDiagram.BaseReference.ClassId == itemClassId)
			{
				appRefs.Adjoin(aDiagram.BaseReference);
			}
			ifdContext.LoadClassObjects(appRefs);

			// Splits the owners: senders only go to fromArray, receivers only to toArray, and
			// owners that do both go to bothArray.
			AlfaRefArray fromArray = fromRefs.Difference(toRefs);
			AlfaRefArray toArray = toRefs.Difference(fromRefs);
			AlfaRefArray bothArray = fromRefs.Intersection(toRefs);
			int totalItemCount = fromArray.Count + toArray.Count + bothArray.Count;
			if (totalItemCount > maxNodeCount)
			{
				// Each group is cut by the same share. With 30 items and a maximum of 20, ratio is
				// 1/3, so groups of 12, 9 and 9 lose 4, 3 and 3. Each share is floored, so with 21
				// items and groups of 10, 10 and 1, nothing is removed.
				double ratio = (totalItemCount - maxNodeCount) / (double)totalItemCount;
				// This is the number of the items we remove
				int removeCount = (int)Math.Floor(fromArray.Count * ratio);
				// The removed items are taken from the end of each array.
				fromArray.RemoveRange(fromArray.Count - removeCount, removeCount);
				removeCount = (int)Math.Floor(toArray.Count * ratio);
				toArray.RemoveRange(toArray.Count - removeCount, removeCount);
				removeCount = (int)Math.Floor(bothArray.Count * ratio);
				bothArray.RemoveRange(bothArray.Count - removeCount, removeCount);
				this.bShowThresholdWarning = true;
			}
			// Default margin, gaps and node size in diagram units. itemSizeDef overrides only the
			// node size.
			double diff = 10.0;
			double itemGap = 2.0;
			double itemGap2 = 2.0;
			double stWidth = 50.0;
			double stHeight = 20.0;
			if (this.itemSizeDef != null)
			{
				stWidth = this.itemSizeDef.Width;
				stHeight = this.itemSizeDef.Height;
			}
			// The working area is a square on the shorter diagram side, inset by diff on all
			// sides. A 300 by 200 diagram gives 180 by 180, starting at 10,10.
			double diagMinSide = Math.Min(aDiagram.Width, aDiagram.Height);
			AlfaDRect rect = new AlfaDRect(0, 0, diagMinSide, diagMinSide);
			rect.Inflate(-diff, -diff);
			bool bHorzMiddleArray = false;
			bool bVertMiddleArray = false;
			int bothCount = 0;
			if (bothArray.Count > 0)
			{
				bHorzMiddleArray = true;
				bothCount = bothArray.Count;
				// Check the arrays widths, if too wide try to put half of the nodes into a vertical array
				double arrWidth = (bothCount - 1) * (stWidth + itemGap) + stWidth;
				if (fromArray.Count > 0)
				{
					arrWidth = arrWidth + stWidth;
				}
				if (toArray.Count > 0)
				{
					arrWidth = arrWidth + stWidth;
				}
				if (arrWidth > rect.Width)
				{
					// Try to put half of the nodes into a vertical array
					int halfCount = (int)((bothArray.Count / 2) + bothArray.Count % 2);
					bVertMiddleArray = true;
					bothCount = halfCount;
					arrWidth = (halfCount - 1) * (stWidth + itemGap) + stWidth;
					if (fromArray.Count > 0)
					{
						arrWidth = arrWidth + stWidth;
					}
					if (toArray.Count > 0)
					{
						arrWidth = arrWidth + stWidth;
					}
					if (arrWidth > rect.Width)
					{
						// Cannot be placed side by side, try to use the original diagram width
						if (aDiagram.Width > diagMinSide)
						{
							// The area grows to the needed width only when the diagram is wider
							// than the square, and never past the diagram width minus both
							// margins.
							rect.Width = Math.Min(arrWidth, aDiagram.Width - (diff * 2.0));
						}
					}
				}
			}
			// Region for the top and bottom rows, narrowed by one node width for each used side
			// column.
			AlfaDRect innerRect = rect;
			if (fromArray.Count > 0)
			{
				innerRect.Left = innerRect.Left + stWidth;
			}
			if (toArray.Count > 0)
			{
				innerRect.Right = innerRect.Right - stWidth;
			}
			int sideCount = Math.Max(fromArray.Count, toArray.Count);
			if (sideCount > 0)
			{
				// Height of the side columns, plus one node height for each used top or bottom
				// row.
				double arrHeight = (sideCount - 1) * (stHeight + itemGap2) + stHeight;
				if (bHorzMiddleArray)
				{
					arrHeight = arrHeight + stHeight;
				}
				if (bVertMiddleArray)
				{
					arrHeight = arrHeight + stHeight;
				}
				if (arrHeight > rect.Height)
				{
					// Cannot be placed side by side, try to use the original diagram height
					if (aDiagram.Height > diagMinSide)
					{
						rect.Height = Math.Min(arrHeight, aDiagram.Height - (diff * 2.0));
					}
				}
			}

			// Region for the side columns, shortened by the rows above and below them.
			AlfaDRect innerRect2 = rect;
			if (bHorzMiddleArray)
			{
				innerRect2.Top = innerRect2.Top + stHeight;
			}
			if (bVertMiddleArray)
			{
				innerRect2.Bottom = innerRect2.Bottom - stHeight;
			}
			// Takes rect's bottom edge, which may have grown after innerRect was made.
			innerRect.Bottom = rect.Bottom;
			innerRect2.Right = rect.Right;

			AlfaDiagramObject newObj = null;
			string itemSource = "";
			AlfaDiagramObjectArray allItems = new AlfaDiagramObjectArray();
			// The base object's node has the standard size and is centred in rect.
			AlfaDPoint orgPos = rect.Center;
			AlfaDRect box = new AlfaDRect(orgPos.X, orgPos.Y, 0, 0);
			box.Inflate(stWidth / 2, stHeight / 2);
			// Center item
			itemSource = GetItemSource(baseClassName);
			AlfaDiagramNode mainItem = CreateDiagramNode(aDiagram, aDiagram.BaseReference, itemSource, box);
			ifdContext.CheckNode(mainItem);
			// Items placed on the left side
			AlfaDPoint pos = innerRect2.TopLeft;
			double vertDist = stHeight + itemGap2;
			if (fromArray.Count > 0)
			{
				double arrHeight = (fromArray.Count - 1) * (stHeight + itemGap2) + stHeight;
				// A column that fits is centred vertically. Otherwise the spacing shrinks so the
				// first and last nodes touch the region edges. A height of 100 with 6 nodes of 20
				// needs 130, so the step becomes (100-20)/5 = 16 and the nodes overlap.
				if (arrHeight < innerRect2.Height)
				{
					pos.Y = pos.Y + ((innerRect2.Height - arrHeight) / 2);
				}
				else if (fromArray.Count > 1)
				{
					vertDist = (innerRect2.Height - stHeight) / (fromArray.Count - 1);
				}
				for (int i = 0; i < fromArray.Count; i++)
				{
					AlfaReference fromRef = fromArray[i];
					AlfaDRect rectNode = new AlfaDRect(pos.X, pos.Y, stWidth, stHeight);
					string fromClass = Cntx.GetClassName(fromRef.ClassId);
					itemSource = GetItemSource(fromClass);

					newObj = CreateDiagramNode(aDiagram, fromRef, itemSource, rectNode);
					allItems.Add(newObj);
					ifdContext.CheckNode(newObj);

					pos.Y = pos.Y + vertDist;
				}
			}

			// Items placed on the right side
			pos = innerRect2.TopRight;
			// The right column is placed against the region's right edge, shifted in by one node
			// width.
			pos.X = pos.X - stWidth;
			vertDist = stHeight + itemGap2;
			if (toArray.Count > 0)
			{
				double arrHeight = (toArray.Count - 1) * (stHeight + itemGap2) + stHeight;
				if (arrHeight < innerRect2.Height)
				{
					pos.Y = pos.Y + ((innerRect2.Height - arrHeight) / 2);
				}
				else if (toArray.Count > 1)
				{
					vertDist = (innerRect2.Height - stHeight) / (toArray.Count - 1);
				}
				for (int i = 0; i < toArray.Count; i++)
				{
					AlfaReference toRef = toArray[i];
					AlfaDRect rectNode = new AlfaDRect(pos.X, pos.Y, stWidth, stHeight);
					string toClass = Cntx.GetClassName(toRef.ClassId);
					itemSource = GetItemSource(toClass);

					newObj = CreateDiagramNode(aDiagram, toRef, itemSource, rectNode);
					allItems.Add(newObj);
					ifdContext.CheckNode(newObj);

					pos.Y = pos.Y + vertDist;
				}
			}

			// Items placed on the top side from left to right
			pos = innerRect.TopLeft;
			double hDist = stWidth + itemGap;
			// The top row uses the first bothCount shared owners, centred or compressed in the
			// same way as the columns.
			if (bothCount > 0)
			{
				double arrWidth = (bothCount - 1) * (stWidth + itemGap) + stWidth;
				if (arrWidth < innerRect.Width)
				{
					pos.X = pos.X + ((innerRect.Width - arrWidth) / 2);
				}
				else if (bothCount > 1)
				{
					hDist = (innerRect.Width - stWidth) / (bothCount - 1);
				}
				for (int i = 0; i < bothCount; i++)
				{
					AlfaReference bothItemRef = bothArray[i];
					AlfaDRect rectNode = new AlfaDRect(pos.X, pos.Y, stWidth, stHeight);
					string bothItemClass = Cntx.GetClassName(bothItemRef.ClassId);
					itemSource = GetItemSource(bothItemClass);

					newObj = CreateDiagramNode(aDiagram, bothItemRef, itemSource, rectNode);
					allItems.Add(newObj);
					ifdContext.CheckNode(newObj);

					pos.X = pos.X + hDist;
				}
			}
			// Items placed on the bottom side from left to right
			pos = innerRect.BottomLeft;
			pos.Y = pos.Y - stHeight;
			hDist = stWidth + itemGap;
			// The bottom row gets the shared owners left over from the top row. This count is zero
			// when the shared owners were not split.
			int middleCount = bothArray.Count - bothCount;
			if (middleCount > 0)
			{
				double arrWidth = (middleCount - 1) * (stWidth + itemGap) + stWidth;
				if (arrWidth < innerRect.Width)
				{
					pos.X = pos.X + ((innerRect.Width - arrWidth) / 2);
				}
				else if (middleCount > 1)
				{
					hDist = (innerRect.Width - stWidth) / (middleCount - 1);
				}
				for (int i = bothCount; i < bothArray.Count; i++)
				{
					AlfaReference bothItemRef = bothArray[i];
					AlfaDRect rectNode = new AlfaDRect(pos.X, pos.Y, stWidth, stHeight);

					string bothItemClass = Cntx.GetClassName(bothItemRef.ClassId);
					itemSource = GetItemSource(bothItemClass);

					newObj = CreateDiagramNode(aDiagram, bothItemRef, itemSource, rectNode);
					allItems.Add(newObj);
					ifdContext.CheckNode(newObj);

					pos.X = pos.X + hDist;
				}
			}

			// Create links
			AlfaRefArray links = ds.GetRowsReferences();
			// Flow objects are preloaded before their links are checked.
			ifdContext.LoadClassObjects(links);

			string linkSource = "ConnectionItem:ConnectionDot";
			// A row becomes two links that both carry the flow reference: from its sender to the
			// centre and from the centre to its receiver. A row is skipped if either owner has no
			// node, for example after the node limit removed it.
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference linkRef = ds[i].Reference;
				AlfaReference fromItemRef = ds.GetReference(i, "InformationFlow.FromOwner");
				AlfaReference toItemRef = ds.GetReference(i, "InformationFlow.ToOwner");
				AlfaDiagramNode fromItem = FindItem(allItems, fromItemRef);
				AlfaDiagramNode toItem = FindItem(allItems, toItemRef);
				if (fromItem != null && toItem != null)
				{
					AlfaDiagramLink diagLink = aDiagram.CreateConnection(fromItem, mainItem, linkRef, linkSource, false);
					ifdContext.CheckLinkAndDecoration(aDiagram, diagLink, false);
					diagLink = aDiagram.CreateConnection(mainItem, toItem, linkRef, linkSource, false);
					ifdContext.CheckLinkAndDecoration(aDiagram, diagLink, false);
				}
			}
		}
		/// <summary>
		/// Maps a class name to the diagram item source used to draw it. Any class not listed gives
		/// an empty string.
		/// </summary>
		protected string GetItemSource(string aClassName)
		{
			string itemSource = "";
			switch (aClassName)
			{
				case "ApplicationGroup":
					itemSource = "ApplicationItem:ApplicationGroup";
					break;
				case "Application":
					itemSource = "ApplicationItem:Application";
					break;
				case "Component":
					itemSource = "ApplicationItem:StandardComponent";
					break;
				case "LocalComponent":
					itemSource = "ApplicationItem:Component";
					break;
				case "Peripheral":
					itemSource = "ApplicationItem:Peripheral";
					break;
			}
			return itemSource;
		}
		/// <summary>
		/// Linear search that returns the first node whose ObjRef equals aRef, or null if there is
		/// none. Every element is cast to AlfaDiagramNode.
		/// </summary>
		protected AlfaDiagramNode FindItem(ArrayList objItems, AlfaReference aRef)
		{
			for (int i = 0; i < objItems.Count; i++)
			{
				AlfaDiagramNode item = (AlfaDiagramNode)objItems[i];
				if (item.ObjRef.Equals(aRef))
				{
					return item;
				}
			}
			return null;
		}
	}
}
