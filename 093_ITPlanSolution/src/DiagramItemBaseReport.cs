/*
 * Collects diagram items grouped by shape template, then fills each rendered item with values from
 * its data row. SetDiagramItemsValues relies on each item's DiagramObject (set by
 * RenderToDiagramItem) and on DSRowInfo being set first. For each template it finds the toolbox
 * diagram and builds property definitions from its query-value nodes. It then writes icons, plain
 * text and active references into each item's named nodes.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

public class DiagramItemBaseReport
{
	protected IAlfaContext cntx;
	protected Dictionary<string, List<DiagramItemBase>> shapeItemDict = new Dictionary<string, List<DiagramItemBase>>();

	public IAlfaContext Cntx => cntx;

	public DiagramItemBaseReport(IAlfaContext aCntx)
	{
		cntx = aCntx;
	}

	/// <summary>
	/// A null template means the item's own ShapeTemplate is used. Items sharing a template share
	/// one list, in the order they were added.
	/// </summary>
	protected void AddToShapeDictionary(DiagramItemBase anItem, string aShapeTemplate = null)
	{
		if (aShapeTemplate == null)
		{
			aShapeTemplate = anItem.ShapeTemplate;
		}
		if (!shapeItemDict.TryGetValue(aShapeTemplate, out var value))
		{
			value = new List<DiagramItemBase>();
			shapeItemDict.Add(aShapeTemplate, value);
		}
		value.Add(anItem);
	}

	public void SetDiagramItemsValues()
	{
		AlfaDiagramManager diagramManager = cntx.ModelSource.DiagramManager;
		foreach (string item in shapeItemDict.Keys)
		{
			AlfaDiagram toolboxItem = diagramManager.GetToolboxItem(item);
			// Templates with no toolbox entry, or that are user links, are skipped.
			if ((object)toolboxItem == null || toolboxItem.UserLink)
			{
				continue;
			}
			AlfaDiagramObjectArray queryValueNodes = toolboxItem.GetQueryValueNodes();
			if (((System.Collections.ArrayList)queryValueNodes).Count == 0)
			{
				continue;
			}
			UserItemPropDefArray userItemPropDefArray = new UserItemPropDefArray(((System.Collections.ArrayList)queryValueNodes).Count);
			for (int i = 0; i < ((System.Collections.ArrayList)queryValueNodes).Count; i++)
			{
				AlfaDiagramNodeBase alfaDiagramNodeBase = (AlfaDiagramNodeBase)queryValueNodes[i];
				// Only nodes with content-control info become property definitions.
				if (alfaDiagramNodeBase.ContentControlInfo != "")
				{
					UserItemPropDef userItemPropDef = new UserItemPropDef(alfaDiagramNodeBase, alfaDiagramNodeBase.ContentControlInfo);
					((System.Collections.ArrayList)userItemPropDefArray).Add(userItemPropDef);
				}
			}
			foreach (DiagramItemBase item2 in shapeItemDict[item])
			{
				Tuple<AlfaDataSet, AlfaDataSetRow> dSRowInfo = item2.DSRowInfo;
				// Items without a data row, or not rendered as a user item, are skipped.
				if (dSRowInfo == null || item2.DiagramObject == null || !(item2.DiagramObject is AlfaDiagramUserItem))
				{
					continue;
				}
				AlfaDiagramUserItem alfaDiagramUserItem = item2.DiagramObject as AlfaDiagramUserItem;
				AlfaDataSet item3 = dSRowInfo.Item1;
				AlfaDataSetRow item4 = dSRowInfo.Item2;
				foreach (UserItemPropDef item5 in (System.Collections.ArrayList)userItemPropDefArray)
				{
					AlfaDiagramNodeBase item6 = item5.Item;
					// An icon node is set only for a non-empty icon value, and the text and
					// reference steps are skipped for it.
					if (item5.IsIconItem())
					{
						string iconValue = item5.GetIconValue(item3, item4);
						if (iconValue != "")
						{
							alfaDiagramUserItem.SetIcon(item6.DesignName, iconValue, false);
						}
						continue;
					}
					object[] imageValues = item5.GetImageValues(item3, item4);
					// Text is written only to plain-text nodes; the same image values also feed
					// the active reference below.
					if (item6.ContentType == AlfaDiagramObjectContentType.PlainText)
					{
						string text = item5.GetImage(imageValues);
						alfaDiagramUserItem.SetText(item6.DesignName, text);
					}
					if (item6.ActiveItem)
					{
						AlfaReference imageReference = item5.GetImageReference(imageValues);
						// Null or empty references leave the node's active reference unchanged.
						if ((object)imageReference != null && !imageReference.IsEmpty)
						{
							alfaDiagramUserItem.SetActiveRef(item6.DesignName, imageReference);
						}
					}
				}
			}
		}
	}
}
