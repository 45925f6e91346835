/*
 * Builds a two-level tree dataset that lists the related objects for each object type named in the
 * base instance's comma-separated "RequestedObjectTypes" value. It also fills the "&New" button's
 * menu with an Add and a Create entry for each usable type. OnGetData first registers each usable
 * type as a class entry in an AlfaDataTree, together with the properties it needs, and then loads
 * that tree in a single Cntx.GetDataTree call. It then walks the same sorted type list again and
 * groups the loaded nodes under one header row per type. The create, add and delete handlers pass
 * the call to the base class and turn any exception into the presentation object's error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class RQICTO_RequestedObjects:ObjectRelationDataSet
	{
		public RQICTO_RequestedObjects()
		{
		}
		
		[AlfaMethodAttribute("PresentationObjectHandler","OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try{
				// DataSet is assigned only at the very end, so clearing it first means a failure
				// in any later step leaves the view with no dataset, with the error recorded in
				// the catch.
				anObject.DataSet = null;
				
				ReadDefinition(anObject);
				
				// Both loops index this same sorted array, so the menu entries and the header rows
				// follow the same order; ParseClassName splits an entry into its class name and an
				// optional issue type.
				AlfaStrArray objects = new AlfaStrArray(Cntx.GetStrValue(anObject.BaseReference, "RequestedObjectTypes"), ',');
				objects.Sort();
				
				AlfaDataTree t = new AlfaCore.AlfaDataTree();
				// The class entries added in the loop only choose which properties are read for
				// each class; the tree is loaded once, after every entry is in place.
				t.AddClassEntry("RequestICTO", "RequestedObjects", "");
				AlfaButton bNew = anObject.FindButtonByName("&New");
				if(bNew != null)
				{
					// The menu is cleared on every call and rebuilt below, so repeated calls do
					// not stack entries; an empty type list leaves the button disabled.
					bNew.Enabled = objects.Count > 0;
					bNew.MenuItems.Clear();
				}

				// A single separator instance is shared; it is added only when the menu already
				// has items, so no separator comes before the first type's pair.
				AlfaButton bSeparator = new AlfaButton();
				bSeparator.Caption = "-";
				bSeparator.Name = "Separator";
				
				for(int i = 0; i < objects.Count; i++)
				{
					string s = objects[i];
					string sIssueType = "";
					string sClassName = AlfaClass.ParseClassName(s, ref sIssueType);

					// Types whose class is unknown or excluded get no tree entry and no menu
					// items; without a New button only the tree entries are added.
					if(!Cntx.ModelSource.Classes.Contains(sClassName) || Cntx.ModelSource.Solution.IsClassExcluded(s))
					{
						continue;
					}
					
					string sProps = "";
					// Stereotype is read only for entries that carry an issue type, because the
					// second loop filters their nodes by it.
					if(sIssueType != "")
					{
						sProps = "Name,ID,Status,Stereotype";
					}
					else
					{
						sProps = "Name,ID,Status";
					}
					
					t.AddClassEntry(sClassName, "", sProps);
					
					AlfaClassSettings objSettings = Cntx.ModelSource.Solution.GetClassSettings(s);
					// At this point the tree entry has already been added, so a type with no class
					// settings, or a view without a New button, still shows its objects and only
					// loses its menu items.
					if(objSettings == null || bNew == null)
					{
						continue;
					}

					if(bNew.MenuItems.Count > 0)
					{	
						bNew.MenuItems.Add(bSeparator);
					}
					
					string tr;
     				if(!string.IsNullOrWhiteSpace(sIssueType))
     				{
     					tr = PrideRen.CommonUtil.GetClassTrCaption(Cntx, sIssueType);
	    			}
     				else
     				{ 
     					tr = PrideRen.CommonUtil.GetClassTrCaption(Cntx, s); 
     				}

					AlfaButton bAdd = bNew.CreateChildButton();
					bAdd.ClassName = s;
					bAdd.Name = "Add" + s;
					string sCaption = SolTr.Translate("Add") + " " + tr + "...";
					bAdd.Caption = sCaption;
					bAdd.Operation = ButtonOperation.AddObject;
					bAdd.DisableInShowMode = true;
					bAdd.Transaction = true;
					bAdd.EditAfterCreate = false;
					bAdd.ApplyTo = "BaseInstance";
					// Add links an existing object picked through the class's Selector and does
					// not open an editor, while Create below makes a new object and opens it
					// because EditAfterCreate is true.
					bAdd.ObjectSelector = objSettings.Selector;
					
					AlfaButton bCreate = bNew.CreateChildButton();
					bCreate.ClassName = s;
					bCreate.Name = "Create" + s;
					sCaption = SolTr.Translate("Create") + " " + tr + "...";
					bCreate.Caption = sCaption;
					bCreate.Operation = (objSettings.DefaultEditorType == DefaultEditorType.SimpleEditor) ? ButtonOperation.CreateAndAddRelation : ButtonOperation.CreateAndAddRelation;
					bCreate.DisableInShowMode = true;
					bCreate.Transaction = true;
					bCreate.EditAfterCreate = true;
					bCreate.EditAfterCreate = true;
					bCreate.ApplyTo = "BaseInstance";
				}
				
				if(bNew != null)
				{
					bNew.SetId(bNew.Id);
				}
				
				// Every registered class is fetched for the base reference in this one call, and
				// the result lands in t, which the second loop reads.
				Cntx.GetDataTree(anObject.BaseReference, t);
				
				AlfaDataSet dsClasses = Cntx.CreateDataSet("", "");
				dsClasses.IsTree = true;
				dsClasses.AddColumn("Name", AlfaValueType.String, true);
				dsClasses.AddColumn("ID", AlfaValueType.String, true);
				dsClasses.AddColumn("Status", AlfaValueType.String, true);
				
				// Unlike the first loop, this loop does not skip unknown or excluded types, so
				// every entry in the list gets a header row.
				for(int i = 0; i < objects.Count; i++)
				{
					string sIssueType = "";
					string sClassName = AlfaClass.ParseClassName(objects[i], ref sIssueType);

					string tr;
     				if(!string.IsNullOrWhiteSpace(sIssueType))
     				{
     					tr = PrideRen.CommonUtil.GetClassTrCaption(Cntx, sIssueType);
	    			}
     				else
     				{ 
     					tr = PrideRen.CommonUtil.GetClassTrCaption(Cntx, objects[i]); 
     				}
		
					AlfaDataSetRow row = dsClasses.AddEmptyRow();
					row.Values[dsClasses.GetColIndex("Name")].Set(tr);
					// The header row shows the translated caption but keeps the full entry string,
					// issue type included, in Tag.
					row.Tag = objects[i];
					AlfaDataTreeNodeArray arr = t.GetAllNodesIfClassEqual(sClassName);
					
					for(int j = 0; j < arr.Count; j++)
					{
						// When an entry has an issue type, only nodes whose Stereotype equals it
						// go under this header, so two entries for one class with different issue
						// types split that class's nodes between them.
						if(sIssueType != "" && arr[j].GetString("Stereotype") != sIssueType)
						{
							continue;
						}
						
						AlfaDataSetRow r = row.CreateSubRow();
						r.Reference = arr[j].Reference;
						r.Values[dsClasses.GetColIndex("Name")].Set(arr[j].GetString("Name"));
						r.Values[dsClasses.GetColIndex("ID")].Set(arr[j].GetString("ID"));
						r.Values[dsClasses.GetColIndex("Status")].Set(arr[j].GetValue("Status"));
					}
				}
				
				dsClasses.Info = new AlfaCore.AlfaDataSetInfo();
				dsClasses.Info.FixedColCount = vx.NumberOfFixedColumns;
				dsClasses.Info.CreateColInfo(SolTr.Translate("Name"), dsClasses.GetColIndex("Name"), 60);
				dsClasses.Info.CreateColInfo(SolTr.Translate("ID"), dsClasses.GetColIndex("ID"), 20);
				dsClasses.Info.CreateColInfo(SolTr.Translate("Status"), dsClasses.GetColIndex("Status"), 20);
				
				// All rows are expanded so the object sub-rows are visible without expanding each
				// type header.
				dsClasses.ExpandAllRows();
				anObject.DataSet = dsClasses;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		
		/// <summary>
		/// Each of the three instance handlers delegates to ObjectRelationDataSet and reports
		/// failures through ErrorState instead of throwing to the caller.
		/// </summary>
		[AlfaMethodAttribute("PresentationObjectHandler","OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				base.OnCreateInstance(anObject, anInfo);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
				
		[AlfaMethodAttribute("PresentationObjectHandler","OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				base.OnAddInstance(anObject, anInfo);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
				
		[AlfaMethodAttribute("PresentationObjectHandler","OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				base.OnDeleteInstance(anObject, anInfo);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
