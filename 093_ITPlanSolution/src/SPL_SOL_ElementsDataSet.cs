using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SPL_SOL_ElementsDataSet : ObjectRelationDataSet
	{
		protected Int32 maxLevel;
		protected AlfaReference platformRef = AlfaReference.Empty;

		/******************* CONSTRUCTOR/INITIALIZER *******************/
		public SPL_SOL_ElementsDataSet()
		{
			// No clipboard copy/paste
			bAllowClipboard = false;
		}

		/******************* EVENT HANDLERS *******************/
	
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// First clear dataset
				((PageableDataSetBasedPO)anObject).DataSet = null;
				// Reads the view definition before vx is used below.
				ReadDefinition(anObject);
				platformRef = anObject.BaseReference;
				// Without a Component class definition the view stays empty, since the dataset was
				// cleared above.
				AlfaClassEntry classEntry = vx.Entries.Find("Component");
				if(classEntry == null) return;

				AlfaStrArray aShowProps = new AlfaStrArray(classEntry.ShowProps, ',');
				AlfaStrArray aSortProps = new AlfaStrArray(classEntry.SortProps, ',');

				// The following props are required
				if(!aShowProps.Contains("Name")) aShowProps.Insert(0,"Name");
				if(!aShowProps.Contains("Version")) aShowProps.Insert(1,"Version");
				if(!aSortProps.Contains("Name")) aSortProps.Insert(0,"Name");
				if(!aSortProps.Contains("Version")) aSortProps.Insert(1,"Version");

				// Retrieve platform component rows
				AlfaDataSet ds = GetPlatformComponents(anObject, aShowProps, aSortProps);
				
				// The sooner the better(for some reason) since attributes are added dynamically
				ds.SetRowsCategory("WITHBASE");

				// Now we will create a dataset having two columns: Name and dynamic Properties
				AlfaDataSet psimpleDs = Cntx.CreateDataSet("" , "");
				// Make the new dataSet a .Tree one
				psimpleDs.IsTree = true;
				
				// Add columns
				int	columnSize = 5;
				// Spreads the width evenly with a minimum of 5, e.g. 8 columns give 100/8 = 12 and
				// 30 columns give 5.
				if (ds.Columns.Count > 0)
					columnSize = Math.Max(5,100/(ds.Columns.Count));

				psimpleDs.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };
				// Create columns

				AlfaClass cls = Cntx.ModelSource.FindClassByName("Component");
				
				// Create Columns for Name
				psimpleDs.AddColumn("Name", AlfaValueType.String,false); 
				psimpleDs.Info.CreateColInfo(SolTr.Translate("Name"),ds.GetColIndex("Name"),columnSize).IsTreeColumn = true; 

				// Only columns that are properties of Component become visible columns; Name is
				// already present and CopyFrom is added after the loop.
				for(int i = 0; i < ds.Columns.Count; i++)
				{
					if(ds.Columns[i] == "Name")
						continue;
					AlfaProperty prop = cls.GetProperty(ds.Columns[i]);
					if(prop == null)
						continue;
					
					psimpleDs.AddColumn(prop.Name, prop.Type,false);
					psimpleDs.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i, columnSize).IsTreeColumn = false;                                    
				}

				psimpleDs.AddColumn("CopyFrom", AlfaValueType.String,false);
				psimpleDs.Info.CreateColInfo(SolTr.Translate("Copy from Platform"),ds.GetColIndex("CopyFrom"),columnSize).IsTreeColumn = false;

				//--------------------------------------

				AlfaDataSetRowInfo boldInfo = DSStyle.GetBoldInfo(psimpleDs);
				// Steps:
				// First add to psimpleDs the solution platform name with bold info
				AlfaDataSetRow row = psimpleDs.AddEmptyRow(platformRef);
				row.RowInfo = boldInfo;
				string solutionTName;

				// NOTE: it seems that some DB may contain some inconsistencies
				// i.e., some object is listed in ConsistsOf, but deleted.
				// Possible causes: direct interventions on DB outside use of the application
				// In the following instruction this *defect* of DB is caught
				// and the method returns "" that prints <NONAME>
				solutionTName = Cntx.GetStrValue(platformRef, "PlatformTemplate.Name");
				// An empty name also covers a ConsistsOf entry pointing to a deleted object.
				if(solutionTName != "")
					row[psimpleDs.GetColIndex("Name")].Set(SolTr.Translate("Platform Template") + " : " + solutionTName);
				else
					row[psimpleDs.GetColIndex("Name")].Set(SolTr.Translate("<Select this row and click the Edit button to define the platform template>" ));
				
				// The first bold row stands for the current platform; its own components follow it
				// as top-level rows.
				row.Category = "This";
				psimpleDs.Rows.AddRange(ds.Rows);

				// Get the whole set of items directly included by the solution platform
				AlfaRefArray consistsOfArray = Cntx.GetRefArrayValue(platformRef, "ConsistsOf");
				// We retrieve data including version because otherwise JoinColumns below fails.
				AlfaDataSet dsPlatforms = Cntx.GetDataSet(consistsOfArray, "Name,Version,StartDate,EndDate","Name,Version");
				// Included platform rows get the same "Name v.Version" form as the component rows.
				dsPlatforms.JoinColumns("Name,Version", "Name", " v.");
				for(int p=0;p<dsPlatforms.Count;p++)
				{
					row = psimpleDs.AddEmptyRow(dsPlatforms[p].Reference);
					row.RowInfo = boldInfo;
					row.Category = "IncludedPlatform";
					for(int c = 0; c<dsPlatforms.Columns.Count; c++)
					{
						// Only columns that also exist in the tree are copied; StartDate and
						// EndDate are skipped unless the view shows them.
						int idx = psimpleDs.GetColIndex(dsPlatforms.Columns[c]);
						if(idx != -1)
							row[idx].Set(dsPlatforms[p][c]);
					}
					// Add rows of components 
					CreateSubrowsForIncludedPlatforms(psimpleDs, row, aShowProps, aSortProps, boldInfo);
				}													

				// Clears sorting so the built order is kept: the platform row, its components,
				// then the included platforms.
				psimpleDs.SortColumns.Clear();
				// maxLevel is only raised, never reset here, so the depth of an earlier load can
				// carry over.
				psimpleDs.Info.TreeLevel = maxLevel;
				psimpleDs.TreeInfoType = DSTreeInfoType.RowId;

				// Assign table as pageable data set
				((PageableDataSetBasedPO)anObject).DataSet = psimpleDs;
			}
			catch(System.Exception ex)
			{
				anObject.ErrorState.Set(ex,AppError.Error);
			}
		}

		// Note that OnGetPreClassList has been *intentionally avoided*
		// i.e., method has not been overridden here since we want
		// the search (necessary when we use same data of a pre-defined report) 
		// returns all classes of following classes, and NOT only classes of pre-defined report not contained in all classes.
		// This implies that PreClassList (defined as returnable by SolutionBase class for search) has no meaning here.
		// So we do not even need to call OnGetPreClassList.

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string name = anInfo.Button.Name;
				// Add links the selected platform through ConsistsOf, while Copy below creates new
				// elements owned by the current platform.
				if(name == "AddSolutionPlatform" || name == "AddPlatform")
				{
					if(anObject.BaseReference.IsEmpty)
						throw new AlfaSolutionException(SolTr.Translate("The application platform has not been defined."));
					// Rejects the selected platform if the current platform is reachable from it
					// through BelongsTo, which would make a loop.
					if(Cntx.GetAllObjectsRecursive(anInfo.Reference, "BelongsTo").Contains(anObject.BaseReference))
						throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy.") + SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") + SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
					// Same loop test through ConsistsOf: the selected platform must not already
					// contain the current one at any depth.
					if(Cntx.GetAllObjectsRecursive(anInfo.Reference, "ConsistsOf").Contains(anObject.BaseReference))
						throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy.") + SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") + SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
					// Blocks embedding a platform that is already included, directly or at any
					// deeper level.
					if(Cntx.GetAllObjectsRecursive(anObject.BaseReference, "ConsistsOf").Contains(anInfo.Reference))
						throw new AlfaSolutionException(SolTr.Translate("A standard platform has already been embedded."));
					Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
				}
				else if(name == "CopySolutionPlatform" || name == "CopyPlatform")
				{
					if(anObject.BaseReference.IsEmpty)
						throw new AlfaSolutionException(SolTr.Translate("The application platform has not been defined."));
					else
					{
						// Get components of platform
						AlfaRefArray array = Cntx.GetAllObjectsRecursive(anInfo.Reference, "ConsistsOf");
						// Sort array to make it consistent with platformTier's and Layer's order
						array = StandardPlatformManager.GetPlatformElements(Cntx, array);
						AlfaDataSet ds = Cntx.GetDataSet(array, "Name,Component,Layer,Tier", "");
						// Needed to create platform components
						AlfaRefArray tiers = Cntx.GetRefArrayValue(anObject.BaseReference, "PlatformTemplate.Tiers");
						AlfaRefArray layers = Cntx.GetRefArrayValue(anObject.BaseReference, "PlatformTemplate.Layers");
						for(int c=0; c<ds.Count; c++)
						{
							AlfaInstance oPlatformComponentInstance = Cntx.CreateInstance("SolutionPlatformElement");
							AlfaReference tierRef = ds.GetReference(c, "Tier");
							AlfaReference layerRef = ds.GetReference(c, "Layer");
							AlfaReference compRef = ds.GetReference(c, "Component");
							StandardPlatformManager.AttachElement(Cntx, anObject.BaseReference, compRef, oPlatformComponentInstance, tierRef, layerRef);
							// The instance, in this case, is added to an existing platform (that is in some ways one of x modules)
							// Anyway we retrieve original platform instance in "Standard Platform" attribute
							Cntx.AddRelation(oPlatformComponentInstance.Reference, "StandardPlatform", anInfo.Reference);
						}
					}
				}
				else if(name == "AddSolutionComponents" || name == "AddComponents")
				{
					for(int i = 0; i < anInfo.RefBlock.Count; i++)
					{
						AlfaInstance oPlatformComponentInstance = Cntx.CreateInstance("SolutionPlatformElement");
						// Added components get no tier or layer.
						StandardPlatformManager.AttachElement(Cntx, anObject.BaseReference, anInfo.RefBlock[i], oPlatformComponentInstance, AlfaReference.Empty, AlfaReference.Empty);
					}
				}
			}
			catch(System.Exception ex)
			{
				anObject.ErrorState.Set(ex,AppError.Error);
			}
		}
	
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Remove details, i.e. Standard Platform if embedded
				// Probably it should be removed recursively
				// but it seems (fortunately) it works properly this way tooo,
				// i.e. all relations are removed.
				Cntx.RemoveRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);

			}
			catch(System.Exception ex)
			{
				anObject.ErrorState.Set(ex,AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference owner = Cntx.GetRefValue(anInfo.Reference, "Owner");
				// Only elements owned by the current platform may be deleted; rows of included
				// platforms have another owner and are rejected.
				if(!(owner.Equals(anObject.BaseReference)))
					throw new AlfaSolutionException(SolTr.Translate("The component belongs to an embedded platform and cannot be deleted."));
			}
			catch(System.Exception ex)
			{
				anObject.ErrorState.Set(ex,AppError.Error);
			}
		}

		/// <summary>
		/// OnNavigateToRefObject and OnEdit are managed in SolutionBase class. 
		/// In fact, direct editing is not allowed since this DS embeds two object types:
		/// Platform-SolutionPlatform and SolutionPlatformElement.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference editReference = anInfo.Reference;
				// Only platform elements are checked; platform rows are not blocked here.
				if(Cntx.GetClassName(editReference) == "SolutionPlatformElement")
				{
					AlfaReference owner = Cntx.GetRefValue(editReference, "Owner");
					// Elements owned by an included platform are read-only from this view.
					if(!owner.Equals(anObject.BaseReference))
						throw new AlfaSolutionException(SolTr.Translate("The component belongs to an included platform and cannot be edited."));
				}
			}
			catch(System.Exception ex)
			{
				anObject.ErrorState.Set(ex,AppError.Error);
			}
		}

		/// <summary>
		/// Before retrieving the requested object.
		/// If the "Platform" column is clicked it is assumed the user wanted to navigate to the related standard platform component. 
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if(anInfo.Name.Equals("NavigateToBase"))
				{
					// The user wants to navigate to the reference object.
					// We catch the order to navigate and replace the reference of Component
					// to be opened (the instance of SolutionPlatformElement) with the reference of Platform Component.
					anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
				}
			}
			catch(System.Exception ex)
			{
				anObject.ErrorState.Set(ex,AppError.Error);
			}
		}


		/// <summary>
		/// Before trying to add new element this method is called.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string toolbarCommand = anInfo.Name;
				if(toolbarCommand == "AddSolutionComponents")
				{
					AlfaReference project = Cntx.GetRefValue(anObject.BaseReference, "Project");
					AlfaSql sqlPlatform = new AlfaSql("SolutionComponent", "Name,Version");
					// Offers only components of the same project that are neither deleted nor
					// being updated; a null flag counts as not set.
					sqlPlatform.Where = "(AND Project Contains '" + project + "' (OR Deleted IS NULL Deleted = 0) (OR Updating IS NULL Updating = 0) )";
					AlfaDataSet ds = Cntx.GetDataSet(sqlPlatform);
					anInfo.SelectorInfo.SelectableClasses.Clear();
					anInfo.SelectorInfo.DataSet = ds;
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
					anInfo.SelectorInfo.Caption = SolTr.Translate("Select Solution Component");
					anInfo.SelectorInfo.SelectableClasses.Add("SolutionComponent");
					anInfo.SelectorInfo.StartClass = "SolutionComponent";
				}
				else if(toolbarCommand == "CopySolutionPlatform" || toolbarCommand == "AddSolutionPlatform")
				{
					// In IncludedPlatform you can copy/add Platform or/and Solution Platforms
					AlfaReference project = Cntx.GetRefValue(anObject.BaseReference, "Project");
					AlfaSql sqlPlatform = new AlfaSql("SolutionStandardPlatform", "Name,Version");
					// Same filter as the component selector, applied to platforms.
					sqlPlatform.Where = "(AND Project Contains '" + project + "' (OR Deleted IS NULL Deleted = 0) (OR Updating IS NULL Updating = 0) )";

					// Platforms ond Solution Platform share exactly the same interface, so Platform SQL works on  SolutionPlatform table too.
					AlfaDataSet ds = Cntx.GetDataSet(sqlPlatform);
					anInfo.SelectorInfo.SelectableClasses.Clear();
					anInfo.SelectorInfo.DataSet = ds;
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
					anInfo.SelectorInfo.Caption = SolTr.Translate("Select Solution Standard Platform");
					anInfo.SelectorInfo.SelectableClasses.Add("SolutionStandardPlatform");
					anInfo.SelectorInfo.StartClass = "SolutionStandardPlatform";
				}
				else
					base.OnGetSelector(anObject, anInfo);
			}
			catch(System.Exception ex)
			{
				anObject.ErrorState.Set(ex,AppError.Error);
			}
		}



		/******************* UTILITIES *******************/
		protected virtual AlfaDataSet GetPlatformComponents(AlfaPresentationObject anObject, AlfaStrArray aShowProps, AlfaStrArray aSortProps)
		{
			// Drops any requested property that Component and SolutionComponent do not both have,
			// so the two queries below ask for the same columns and can be merged.
			CheckComponentPropertiesAlignment(aShowProps, aSortProps);

			// Create AlfaRefArray with requested properties
			AlfaStrArray showProps = new AlfaStrArray(aShowProps);
			showProps.AddPrefix("Component.");
			showProps.Add("StandardPlatform.Name");
			showProps.Add("StandardPlatform.Version");
			showProps.Add("SolutionStandardPlatform.Name");
			showProps.Add("SolutionStandardPlatform.Version");			

			// Create AlfaRefArray with requested properties by which the column needs to be ordered
			AlfaStrArray sortProps = new AlfaStrArray(aSortProps);
			sortProps.AddPrefix("Component.");

			AlfaSql sql = new AlfaSql("SolutionPlatformElement", showProps.ToCommaString(), sortProps.ToCommaString());	

			sql.Join = "INNERJOIN Component ON SolutionPlatformElement.Component = Component.REFSTR\r\n" +
				"LEFTJOIN StandardPlatform ON SolutionPlatformElement.StandardPlatform = StandardPlatform.REFSTR\r\n" +
				"LEFTJOIN SolutionStandardPlatform ON SolutionPlatformElement.StandardPlatform = SolutionStandardPlatform.REFSTR";

			// Both queries select elements whose Owner is the shown platform; elements of included
			// platforms are added later as subrows, never here.
			sql.Where = "SolutionPlatformElement.Owner CONTAINS '" + anObject.BaseReference + "'";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			// Folds the version into the name, e.g. Name "Db" and Version "3" give "Db v.3".
			ds.JoinColumns("Component.Name,Component.Version","Component.Name", " v.");
			ds.JoinColumns("StandardPlatform.Name,StandardPlatform.Version","StandardPlatform.Name", " v.");
			ds.JoinColumns("SolutionStandardPlatform.Name,SolutionStandardPlatform.Version","SolutionStandardPlatform.Name", " v.");
			// Merges the two "copied from" names into one column, so one CopyFrom cell carries
			// whichever of the two LEFTJOINs matched, e.g. "Base v.2" joined with an empty name.
			ds.JoinColumns("StandardPlatform.Name,SolutionStandardPlatform.Name","StandardPlatform.Name", "");
			ds.RenameColumn("StandardPlatform.Name", "CopyFrom");
			showProps = new AlfaStrArray(aShowProps);
			showProps.AddPrefix("SolutionComponent.");
			showProps.Add("StandardPlatform.Name");
			showProps.Add("StandardPlatform.Version");
			showProps.Add("SolutionStandardPlatform.Name");
			showProps.Add("SolutionStandardPlatform.Version");			

			// Create AlfaRefArray with requested properties by which the column needs to be ordered
			sortProps = new AlfaStrArray(aSortProps);
			sortProps.AddPrefix("SolutionComponent.");

			// As classes are different, we must use two distinct SQL requests but make one unique DS
			sql = new AlfaSql("SolutionPlatformElement", showProps.ToCommaString(), sortProps.ToCommaString());	

			sql.Join = "INNERJOIN SolutionComponent ON SolutionPlatformElement.Component = SolutionComponent.REFSTR\r\n" +
				"LEFTJOIN StandardPlatform ON SolutionPlatformElement.StandardPlatform = StandardPlatform.REFSTR\r\n" +
				"LEFTJOIN SolutionStandardPlatform ON SolutionPlatformElement.StandardPlatform = SolutionStandardPlatform.REFSTR";
			

			sql.Where = "SolutionPlatformElement.Owner CONTAINS '" + anObject.BaseReference + "'";
			AlfaDataSet ds2 = Cntx.GetDataSet(sql);
			ds2.JoinColumns("SolutionComponent.Name,SolutionComponent.Version","SolutionComponent.Name", " v.");
			ds2.JoinColumns("StandardPlatform.Name,StandardPlatform.Version","StandardPlatform.Name", " v.");
			ds2.JoinColumns("SolutionStandardPlatform.Name,SolutionStandardPlatform.Version","SolutionStandardPlatform.Name", " v.");
			ds2.JoinColumns("StandardPlatform.Name,SolutionStandardPlatform.Name","StandardPlatform.Name", "");
			ds2.RenameColumn("StandardPlatform.Name", "CopyFrom");
			// Replace of SolutionComponent with Component in column names so that a single dataset can be used.
			for(int i=0;i<ds2.Columns.Count;i++)
				ds2.Columns[i] = ds2.Columns[i].Replace("SolutionComponent.","Component.");
			

			// Merge DataSets
			ds.AddDataSet(ds2,false);

			ds.Sort();

			// Runs after Sort so the prefixed sort columns still match; the prefix is dropped so
			// OnGetData can find "Name", "Version" and "CopyFrom" by plain name.
			for(int i=0;i<ds.Columns.Count;i++)
				ds.Columns[i] = ds.Columns[i].Replace("Component.","");
			

			ds.SortColumns.Clear();

			return ds;
		}

		private void CreateSubrowsForIncludedPlatforms(AlfaDataSet ds, AlfaDataSetRow aRow, AlfaStrArray aShowProps, AlfaStrArray aSortProps, AlfaDataSetRowInfo aBoldInfo)
		{
			AlfaReference parentRef = aRow.Reference;

			AlfaStrArray showProps = null, sortProps = null;
			AlfaSql sql = null;
			AlfaDataSet ds1 = null;

			// A SolutionStandardPlatform may hold both SolutionComponent and Component elements,
			// so it needs two queries merged; any other parent is read from PlatformElement with
			// Component only.
			if(parentRef.ClassId == Cntx.GetClassId("SolutionStandardPlatform"))
			{
				// This is unfortunate, but the two source tables are different.
				// Create AlfaRefArray with requested properties
				showProps = new AlfaStrArray(aShowProps);
				// Create AlfaRefArray with requested properties by which the column needs to be ordered
				sortProps = new AlfaStrArray(aSortProps);
				// components of same name should be "merged"

				showProps.Adjoin("REFSTR");
				showProps.AddPrefix("SolutionComponent.");
				sortProps.AddPrefix("SolutionComponent.");
				sql = new AlfaSql("SolutionPlatformElement", showProps.ToCommaString(), sortProps.ToCommaString());	

				sql.Join = "INNERJOIN SolutionComponent ON SolutionPlatformElement.Component = SolutionComponent.REFSTR";					
				sql.Where = "SolutionPlatformElement.Owner CONTAINS '" + parentRef + "'";
				// Distinct merges elements of the same component, so each component appears once
				// under a parent.
				sql.Distinct = true;
				ds1 = Cntx.GetDataSet(sql);
				ds1.JoinColumns("SolutionComponent.Name,SolutionComponent.Version","SolutionComponent.Name", " v.");		
				// An empty CopyFrom column keeps the subrows aligned with the columns of the
				// top-level rows.
				ds1.AddColumn("CopyFrom", AlfaValueType.String,false);
				for(int i=0;i<ds1.Count;i++)
				{
					// The row reference becomes the component itself, not the element, before the
					// REFSTR column is dropped.
					AlfaReference compRef = ds1.GetReference(i, "SolutionComponent.REFSTR");
					ds1[i].Reference = compRef;
				}
				ds1.RemoveColumn("SolutionComponent.REFSTR");

				// Create AlfaRefArray with requested properties
				showProps = new AlfaStrArray(aShowProps);
				// Create AlfaRefArray with requested properties by which the column needs to be ordered
				sortProps = new AlfaStrArray(aSortProps);
				// components of same name should be "merged"

				showProps.Adjoin("REFSTR");
				showProps.AddPrefix("Component.");
				sortProps.AddPrefix("Component.");
				sql = new AlfaSql("SolutionPlatformElement", showProps.ToCommaString(), sortProps.ToCommaString());	

				sql.Join = "INNERJOIN Component ON SolutionPlatformElement.Component = Component.REFSTR";					
				sql.Where = "SolutionPlatformElement.Owner CONTAINS '" + parentRef + "'";
				sql.Distinct = true;
				AlfaDataSet ds2 = Cntx.GetDataSet(sql);
				ds2.JoinColumns("Component.Name,Component.Version","Component.Name", " v.");		
				ds2.AddColumn("CopyFrom", AlfaValueType.String,false);
				for(int i=0;i<ds2.Count;i++)
				{
					AlfaReference compRef = ds2.GetReference(i, "Component.REFSTR");
					ds2[i].Reference = compRef;
				}
				ds2.RemoveColumn("Component.REFSTR");

				ds1.AddDataSet(ds2, false);
				ds1.Sort();
			}
			else
			{
				// Create AlfaRefArray with requested properties
				showProps = new AlfaStrArray(aShowProps);
				// Create AlfaRefArray with requested properties by which the column needs to be ordered
				sortProps = new AlfaStrArray(aSortProps);
				// components of same name should be "merged"

				showProps.Adjoin("REFSTR");
				showProps.AddPrefix("Component.");
				sortProps.AddPrefix("Component.");
				sql = new AlfaSql("PlatformElement", showProps.ToCommaString(), sortProps.ToCommaString());	

				sql.Join = "INNERJOIN Component ON PlatformElement.Component = Component.REFSTR";					
				sql.Where = "PlatformElement.Owner CONTAINS '" + parentRef + "'";
				sql.Distinct = true;
				ds1 = Cntx.GetDataSet(sql);
				ds1.JoinColumns("Component.Name,Component.Version","Component.Name", " v.");		
				ds1.AddColumn("CopyFrom", AlfaValueType.String,false);
				for(int i=0;i<ds1.Count;i++)
				{
					AlfaReference compRef = ds1.GetReference(i, "Component.REFSTR");
					ds1[i].Reference = compRef;
				}
				ds1.RemoveColumn("Component.REFSTR");
			}

			// A non-empty parent adds component rows one level below it, so the tree depth must
			// reach that level plus two.
			if(ds1.Count > 0)
				maxLevel = Math.Max(aRow.Level+2, maxLevel);	
			aRow.AddRows(ds1.Rows);
			
			// Get array of included platforms
			AlfaRefArray consistsOfArray = Cntx.GetRefArrayValue(parentRef, "ConsistsOf");
			// We retrieve data including version because otherwise JoinColumns below fails.
			AlfaDataSet dsPlatforms = Cntx.GetDataSet(consistsOfArray, "Name,Version,StartDate,EndDate","Name,Version");
			dsPlatforms.JoinColumns("Name,Version", "Name", " v.");
			for(int r=0;r<dsPlatforms.Count;r++)
			{
				AlfaDataSetRow chRow = aRow.CreateSubRow();
				// Each nested platform row raises the depth so it can be expanded down to its own
				// components.
				maxLevel = Math.Max(chRow.Level+2, maxLevel);	
				chRow.Reference = dsPlatforms[r].Reference;
				chRow.RowInfo = aBoldInfo;
				for(int c = 0; c<dsPlatforms.Columns.Count; c++)
				{
					int idx = ds.GetColIndex(dsPlatforms.Columns[c]);
					if(idx != -1)
						chRow[idx].Set(dsPlatforms[r][c]);
				}
				// Recursively add rows of components 
				CreateSubrowsForIncludedPlatforms(ds, chRow, aShowProps, aSortProps, aBoldInfo);
			}													

		}

		protected void CheckComponentPropertiesAlignment(AlfaStrArray showProps, AlfaStrArray sortProps)
		{
			AlfaClass cls = Cntx.ModelSource.FindClassByName("Component");
			AlfaClass cls2 = Cntx.ModelSource.FindClassByName("SolutionComponent");
			// If either class is missing, both lists are emptied, so the later queries select only
			// the fixed StandardPlatform columns.
			if(cls == null || cls2 == null)
			{
				showProps.Clear();
				sortProps.Clear();
				return;
			}
			// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
			for(int i = showProps.Count-1; i >=0; i--)
			{
				AlfaProperty prop1 = cls.GetProperty(showProps[i]);
				AlfaProperty prop2 = cls2.GetProperty(showProps[i]);
				if(prop1 == null || prop2 == null)
					showProps.RemoveAt(i);
			}

			for(int i = sortProps.Count-1; i >=0; i--)
			{
				AlfaProperty prop1 = cls.GetProperty(sortProps[i]);
				AlfaProperty prop2 = cls2.GetProperty(sortProps[i]);
				if(prop1 == null || prop2 == null)
					sortProps.RemoveAt(i);
			}
		}
	}
}
