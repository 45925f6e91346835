/*
 * Runs a selector view for diagram items, choosing the kind of list from a mode string on the
 * view's base reference and writing the user's choice back into that same string. OnEnterView
 * reads the mode, sets the caption and clears the string. OnGetPresentationData builds the data
 * set for that mode and keeps it in a field. OnExitView reads the selected rows from that data set
 * when bRes is true. The handlers depend on this order, since the later ones use the selectorType
 * and dsItems that the earlier ones set.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	[AlfaClass("EditorHandler")]
	public class DM_ItemSelector : AlfaExecutable
	{
		/// <summary>
		/// Built by OnGetPresentationData and read by OnExitView; if exit runs before it is built,
		/// the resulting exception goes to the view's error state.
		/// </summary>
		AlfaDataSet dsItems;
		string selectorType = "";
		
		public DM_ItemSelector()
		{
		}
		
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// The "String" value carries the mode in and the selection out.
				selectorType = Cntx.GetStrValue(aView.BaseReference, "String");
				
				switch (selectorType)
				{
					case "StdButton":
						aView.Caption = Tr.Translate("Diagram Shapes Selector");
						break;
					case "TBClass":
						aView.Caption = Tr.Translate("Diagram Definition Toolbox Item Class Selector");
						break;
					case "ToClass":
						aView.Caption = Tr.Translate("Diagram Definition Connection Selector for Incoming Class");
						break;
					case "FromClass":
						aView.Caption = Tr.Translate("Diagram Definition Connection Selector for Outgoing Class");
						break;
					case "NodeClass":
						aView.Caption = Tr.Translate("Diagram Definition Node Class Selector");
						break;
					case "BaseDef":
						aView.Caption = Tr.Translate("Diagram Definition Selector");
						break;
					case "BaseItem":
					// An empty or unknown mode acts like BaseItem and leaves the caption
					// unchanged.
					default:
						break;
				}
				
				// Clearing it means a cancelled exit or an empty selection leaves the caller with
				// "" rather than the mode name.
				Cntx.PutValue(aView.BaseReference, "String", "");
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationDataSet anObject)
		{
			try
			{
				switch (selectorType)
				{
					case "StdButton":
						dsItems = AlfaDMDesigner.CreateCombinedStandardButtonsDataSet(Cntx, true);
						break;
					case "TBClass":
					case "ToClass":
					case "FromClass":
					case "NodeClass":
						AlfaStrArray colNames = AlfaDMDesigner.GetSelectorClassNames(Cntx);
						dsItems = Cntx.CreateStringDataSet(colNames, true);
						// Only a "Name" column is kept, which OnExitView reads for these modes.
						dsItems.Columns.Clear();
						dsItems.Columns.Add("Name");
						break;
					case "BaseDef":
						dsItems = AlfaDMDesigner.CreateBaseDefinitionsDataSet(Cntx);
						break;
					case "BaseItem":
					default:
						dsItems = AlfaDMDesigner.CreateCombinedBaseItemsDataSet(Cntx);
						break;
				}
				
				anObject.DataSet = dsItems;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (bRes == false)
				return;
			
			try
			{
				AlfaIntArray selectedIndexes = dsItems.SelectedIndexes;
				
				if (selectedIndexes.Count > 0)
				{
					switch (selectorType)
					{
						case "StdButton":
							AlfaStrArray selectedWCIds = new AlfaStrArray();
							// Only this mode returns every selected row: each row's qualified item
							// is collected, empty entries are dropped, and the rest are joined
							// with commas.
							foreach(int i in selectedIndexes)
							{
								selectedWCIds.Adjoin(AlfaDMDesigner.GetQualifiedBaseItem(dsItems, i));
							}
							selectedWCIds.RemoveAllEmptyLines();
							Cntx.PutValue(aView.BaseReference, "String", selectedWCIds.ToCommaString());
							break;
						case "TBClass":
						case "ToClass":
						case "FromClass":
						case "NodeClass":
							// These modes return only the first selected row.
							string itemName = dsItems.GetString(selectedIndexes[0], "Name");
							Cntx.PutValue(aView.BaseReference, "String", itemName);
							break;
						case "BaseDef":
							string defName = dsItems.GetString(selectedIndexes[0], "Name");
							Cntx.PutValue(aView.BaseReference, "String", defName);
							break;
						case "BaseItem":
						default:
							string wcId = dsItems.GetString(selectedIndexes[0], "QualifiedName");
							Cntx.PutValue(aView.BaseReference, "String", wcId);
							break;
					}
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e);
			}
		}
	}
}
