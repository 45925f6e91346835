/*
 * Three handlers registered as "PresentationObjectHandler" serve presentation objects. The first
 * builds a tree of business modules with one checkbox column per allowed reference of a chosen
 * attribute definition. It keeps that tree between OnGetData calls so that hotspot clicks can edit
 * it, and it writes the checked cells back as AttributeValue instances on "SaveChanges". The
 * second lists BAMPresentation objects for a model or another owner, and it handles creating,
 * copying and the Primary flag. The third copies a whole BAModel and passes every other action to
 * its base class.
 */
namespace ITPlanSolution


{
	using System;
	using System.Collections;
	using AlfaCore;
	using QuanoLix;
	
	using PrideRen;
	
	/// <summary>
	/// OnGetData builds and caches the tree, OnClickHotSpot edits the cached tree, and
	/// OnExecuteAction saves it, so the latter two depend on OnGetData having run first.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BAM_ModuleTreeAttributeMap : AlfaExecutable
	{
		/// <summary>
		/// This is the tree last built. It is reused until the attribute definition reference
		/// changes, so unsaved checkbox edits survive refreshes.
		/// </summary>
		protected AlfaDataSet currDataSet;
		/// <summary>
		/// Deepest module Level seen while building; it is reset to 0 before each build.
		/// </summary>
		protected int maxTreeLevel;
		protected PrideRen.AttributeDef attrDef;
		protected AttributeManager am;
		protected string searchStr = "";
		/// <summary>
		/// Model whose modules are shown, also used by the search query; it keeps its previous
		/// value when the base object is neither a BAModel nor a BusinessModule.
		/// </summary>
		protected AlfaReference modelRef = AlfaReference.Empty;
		/// <summary>
		/// Last attribute definition seen; a different one discards currDataSet and rebuilds
		/// refRange.
		/// </summary>
		protected AlfaReference attrDefRef = AlfaReference.Empty;

	    /// <summary>
	    /// Allowed reference values; position i maps to column startValColIndex + i and to
	    /// refImageRange[i].
	    /// </summary>
	    protected AlfaRefArray refRange = new AlfaRefArray();
	    protected AlfaRefImageArray refImageRange = new AlfaRefImageArray();
	    protected Hashtable objHash = new Hashtable();

		/// <summary>
		/// Index of the first value column; while it is -1, SetRowValues does nothing.
		/// </summary>
		protected int startValColIndex = -1;

		public BAM_ModuleTreeAttributeMap() : base()
		{
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
		{
			// Any exception is reported through ErrorState instead of reaching the host.
			try
			{
				// Cleared first so that a failure leaves the presentation empty rather than
				// showing stale data.
				anObject.CaptionBarString = ""; 
				anObject.DataSet = null;
				
            am = new AttributeManager(Cntx);

				// otherRef stays Empty for a model base; for a module base it passes that module
				// to ReadModuleTree as well.
				AlfaReference otherRef = AlfaReference.Empty; 
				string seClassName = Cntx.GetClassName(anObject.BaseReference);
				switch (seClassName)
				{
					case "BAModel":
						modelRef = anObject.BaseReference;
						break;
					case "BusinessModule":
					   modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
						otherRef = anObject.BaseReference;
						break;
				}

				AlfaReference newAttributeDefRef = Cntx.GetRefValue(
					       anObject.ContextReference, "AttributeDef");  
				if (!newAttributeDefRef.Equals(attrDefRef))
				{
					currDataSet = null;
					attrDefRef = newAttributeDefRef; 
					if (attrDefRef.IsEmpty)
					{
						// With no definition, the tree gets only the Module column and Save is
						// disabled.
						refRange.Clear(); 
						attrDef = null; 
					}
					else
					{
						refRange.Clear(); 
						attrDef = am.GetAttributeDef(attrDefRef);
						if (attrDef != null)
						{
							// The range is reduced so that each allowed reference gets one column,
							// e.g. [A, empty, B, A] becomes [A, B].
							refRange = new AlfaRefArray(attrDef.RefRange); 
							refRange.RemoveEmpty(); 
							refRange.RemoveDuplications(); 
		     				refImageRange = am.GetRefImages(refRange, true);
						}
					}
				}

		      // Save is enabled only when a definition resolved; it may be disabled again below
		      // for an empty tree.
		      anObject.EnableButton("SaveChanges", attrDef != null);  
				
				// check for search string
				string searchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString"); 
				searchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchStr); 

				// Cached path: only the search selection is reapplied, so the edited checkbox
				// state is kept.
				if (currDataSet != null)
				{
					anObject.DataSet = currDataSet; 
		
					if (searchStr != "")
					{
						SetToSearchString(anObject, currDataSet, searchStr);
					}
					if (currDataSet.Count == 0)
					{
						// disable save button if no modules exist
						anObject.EnableButton("SaveChanges", false);
					}        
					
					return;
				}
				     
				
				// create module tree hierarchy
				BusinessModuleManager bm = new BusinessModuleManager(Cntx);
				BusinessModuleArray modules = bm.ReadModuleTree(modelRef, otherRef);
				
				// create a tree displayset
				AlfaDataSet ds = Cntx.CreateDataSet(); 
				ds.IsTree = true; 
				ds.TreeInfoType = DSTreeInfoType.RowId; 
				
				AlfaDataSetInfo info = new AlfaDataSetInfo(); 
				ds.Info = info; 

				// Each CreateColInfo on info opens a header group, and the nested call adds the
				// visible column under it; ValueRef gets no column info.
				AlfaDataSetColInfo ci = null; 
				// first column info container
				ds.AddColumn("ValueRef", AlfaValueType.Reference); 
				ds.AddColumn("Module", AlfaValueType.Text); 
				ci = info.CreateColInfo("", -1); 
				ci.CreateColInfo(SolTr.Translate("Module"), ds.GetColIndex("Module"), 50);
				
				// refRange is filled only when attrDef resolved, so attrDef is non-null inside
				// this block.
				if (refRange.Count > 0)
				{
					// Siblings and Children are per-row options read by OnClickHotSpot, which
					// clears them after each click.
					ds.AddColumn("Siblings", AlfaValueType.Boolean);
					ci = info.CreateColInfo("", -1); 
					ci.CreateColInfo(SolTr.Translate("Siblings"), ds.GetColIndex("Siblings"), 5, false); 
					ds.AddColumn("Children", AlfaValueType.Boolean);
					ci = info.CreateColInfo("", -1); 
					ci.CreateColInfo(SolTr.Translate("Children"), ds.GetColIndex("Children"), 5, false); 
				
					ci = info.CreateColInfo(attrDef.Name, -1); 
					// Value columns start after ValueRef, Module, Siblings and Children, so this
					// is 4, and refRange[2] lands in column 6.
					startValColIndex = ds.Columns.Count; 
					
					for (int i = 0; i < refRange.Count; i++)
					{
						AlfaRefImage refImage = refImageRange[i]; 
						
						// Columns are named by position ("0", "1", ...); subtracting
						// startValColIndex maps a column back to refRange.
						string tag = i.ToString();
						ds.AddColumn(tag, AlfaValueType.Boolean); 
						ci.CreateColInfo(refImage.Image, ds.GetColIndex(tag), 5).SubType = AlfaDataSetColSubType.HotSpot; 
						
					}
				}

				// read values to find out whether ref is assgned	
				AlfaRefArray refs = new AlfaRefArray(); 
				modules.GetAllReferences(refs); 
				AttributeValueArray values = am.GetAttributeDefValues(attrDefRef, refs); 
				
				Hashtable valHash = values.CreateObjectHash(); 

				maxTreeLevel = 0; 
				for (int i = 0; i < modules.Count; i++) 
				{
					BusinessModule about = modules[i];
					
					AlfaDataSetRow row = ds.AddEmptyRow(about.Reference);
					ds.PutValue(ds.Count - 1, "Module", about.LevelIDName);
					SetRowValues(ds, row, values, valHash); 

					// create subrows
					CreateTreeSubRows(about, ds, row, values, valHash);
				}
				
				// For example, a deepest Level of 2 gives a TreeLevel of 3.
				ds.Info.TreeLevel = maxTreeLevel + 1;

				if (ds.Count == 0)
				{
					// disable save button if no modules exist
					anObject.EnableButton("SaveChanges", false);
				}        

				if (searchStr != "")
				{
					SetToSearchString(anObject, ds, searchStr);
				}


				// Cached only after a successful build; currDataSet is null whenever this path
				// runs, so an exception leaves it null and the next call rebuilds.
				currDataSet = ds; 
				anObject.DataSet = currDataSet; 
        }
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		/// <summary>
		/// Sets the clicked value column on the clicked row and, depending on that row's Siblings
		/// and Children flags, on other rows too; the change is only in memory until SaveChanges.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnClickHotSpot")]
		public void OnClickHotSpot(PrideRen.AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try 
			{
				int idx = anInfo.Row;
				int colIdx = anInfo.Column; 

				AlfaDataSetRow row = currDataSet[idx];

				bool siblings = currDataSet.GetBool(idx, "Siblings");
				bool children = currDataSet.GetBool(idx, "Children");
				AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
				rows.Add(row);
				if (siblings)
				{
					// For a nested row, siblings are the parent's other children; for a top-level
					// row, they are the other top-level rows.
					AlfaDataSetRow parentRow = row.Parent; 
					if (parentRow != null)
					{
						for (int i = 0; i < parentRow.Rows.Count; i++)
						{
							AlfaDataSetRow r = parentRow.Rows[i]; 
							if (r == row)
								continue;
							rows.Add(r);
						}
					}
					else
					{
						for (int i = 0; i < currDataSet.Count; i++)
						{
							AlfaDataSetRow r = currDataSet[i]; 
							if (r.Parent != null)
								continue;
							if (r == row)
								continue;
							rows.Add(r);
						}
					} 
				}
				if (children)
				{
					// The target set is replaced by the rows that GetAllChildRows collects from
					// each row gathered so far.
					AlfaDataSetRowArray rows2 = new AlfaDataSetRowArray();
					for (int i = 0; i < rows.Count; i++)
					{
						rows[i].GetAllChildRows(rows2); 
					}
					rows = rows2; 
				}

				// Every collected row gets the inverse of the clicked cell, not its own inverse.
				// For example, if the clicked cell is false and a sibling's is true, both end up
				// true.
				bool b = row.GetBool(colIdx);
				b = !b;
				// For a single-valued attribute, checking a column first clears all value columns
				// on the affected rows, so at most one stays checked; unchecking clears nothing
				// else.
				if (b && !attrDef.MultipleValues)
				{
					// clear all values of rows
					for (int i = 0; i < rows.Count; i++)
					{
						AlfaDataSetRow r = rows[i]; 
						for (int j = startValColIndex; j < currDataSet.Columns.Count; j++)
						{
							r[j].Set(false); 
						}
					}
				}

				for (int i = 0; i < rows.Count; i++)
				{
					AlfaDataSetRow r = rows[i]; 
					r[colIdx].Set(b); 
				}

				// The flags are reset so that the next click affects only this row unless they are
				// checked again.
				currDataSet.PutValue(idx, "Siblings", false); 
				currDataSet.PutValue(idx, "Children", false); 

			}catch(Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		/// <summary>
		/// Only "SaveChanges" is handled; it writes the cached tree, and nothing happens while
		/// attrDef is null.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(PrideRen.AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "SaveChanges")
				{
					SaveRefAttributeChanges(attrDef, refRange, currDataSet, startValColIndex); 
				}
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e );
			}
		}


		/// <summary>
		/// Stores the row's AttributeValue reference and checks the columns of its current
		/// references. For example, value [B] with range [A, B] and start 4 sets column 5;
		/// references outside the range are ignored.
		/// </summary>
		protected void SetRowValues(AlfaDataSet ds, AlfaDataSetRow aRow, AttributeValueArray values, Hashtable objValHash)
		{
			if (startValColIndex == -1)
				return; 
			AttributeValue av = (AttributeValue)objValHash[aRow.Reference]; 
			if (av == null)
				return; 

			aRow[ds.GetColIndex("ValueRef")].Set(av.Reference); 
			AlfaRefArray aRefArray = new AlfaRefArray(av.RefValue); 
			
            // The loaded references are kept so that Save can add or remove only what changed.
            aRow.Tag = aRefArray; 

		    bool b = (aRefArray.Count > 0);
			if (b)
			{
				for (int i = 0; i < aRefArray.Count; i++)
				{
					AlfaReference r = aRefArray[i]; 
					int index = refRange.IndexOf(r); 
					if (index != -1)
					{
						int idx = startValColIndex + index;
						aRow[idx].Set(true);
					}
				}
			}
		}

		/// <summary>
		/// Recurses depth-first, creating a sub-row for each child module and raising maxTreeLevel
		/// to the deepest Level visited.
		/// </summary>
		protected void CreateTreeSubRows(BusinessModule aModule, AlfaDataSet ds, AlfaDataSetRow aModuleRow, AttributeValueArray values, Hashtable objValHash)
		{
			maxTreeLevel = Math.Max(maxTreeLevel, aModule.Level); 
			for (int i = 0; i < aModule.Children.Count; i++)
			{	
				AlfaDataSetRow childrow = aModuleRow.CreateSubRow();
				// The reference must be set before SetRowValues, which looks the value up by the
				// row's reference.
				childrow.Reference = aModule.Children[i].Reference; 
				
				SetRowValues(ds, childrow, values, objValHash); 
				
				childrow[ds.GetColIndex("Module")].Set(aModule.Children[i].LevelIDName);
				
				// create subrows
				CreateTreeSubRows(aModule.Children[i], ds, childrow, values, objValHash);
			}
		}
		
		/// <summary>
		/// Finds the first module of the model, ordered by LevelIDNum, whose LevelID or Name
		/// matches. It then collapses the tree, expands the path to that module's row and selects
		/// it; with no match it only sets a caption message.
		/// </summary>
		protected virtual void SetToSearchString(AlfaPresentationObject anObject, AlfaDataSet ds, string aSearchStr)
		{
			// The search text is passed through AlfaSql.GetSqlString before being placed inside
			// quotes in the query.
			string s = AlfaSql.GetSqlString(aSearchStr);
			AlfaSql sql = new AlfaSql("BusinessModule", "LevelIDNum", "LevelIDNum");
			sql.Where = "(AND Model Contains " + modelRef.ToSqlString() + " (OR LevelID like '" + s + "' Name like '" + s + "') )";
			AlfaDataSet defSet = Cntx.GetDataSet(sql); 
			if (defSet.Count == 0)
			{
				anObject.CaptionBarString = SolTr.Translate("No business modules have been found to match the ID or Name defined."); 
				return; 
			}

			AlfaReference defRef = defSet[0].Reference; 

			for (int i = 0; i < ds.Count; i++)
			{
				if (ds[i].Reference.Equals(defRef))
				{
					anObject.RunTimeSettings.Clear(); 
					ds.ClearSelect(); 
					ds.CollapseAllRows(); 
					
					ds.ExpandRow(i); 
					ds.Select(i, true); 
					return;
				}
				else
				{
					// go through all children
					AlfaDataSetRowArray rows = new AlfaDataSetRowArray(); 
					ds[i].GetAllChildRows(rows); 
					for (int j = 0; j < rows.Count; j++)
					{
						if (rows[j].Reference.Equals(defRef))
						{
							anObject.RunTimeSettings.Clear(); 
							ds.ClearSelect(); 
							ds.CollapseAllRows(); 

							AlfaDataSetRow row = rows[j]; 
							// The list runs from the row up to the root, and walking it backwards
							// expands the root first so that each next row is reachable; entry 0
							// is the row itself and is selected.
							AlfaDataSetRowArray allParents = GetAllRowParents(row); 

							// expand all rows
							for (int k = allParents.Count - 1; k >= 0; k--)
							{
								int index = ds.Rows.IndexOfObject(allParents[k]); 
								// If an ancestor is not found in ds.Rows, the method stops with
								// nothing selected.
								if (index == -1)
									return; 
							
								ds.ExpandRow(index); 
								if (k == 0)
								{
									ds.Select(index, true); 
								}
							}
							return;
						}
					}
				}
				
			}
		}

		/// <summary>
		/// Returns the row followed by its ancestors, e.g. C under B under A gives [C, B, A].
		/// </summary>
		protected AlfaDataSetRowArray GetAllRowParents(AlfaDataSetRow aRow)
		{
			AlfaDataSetRowArray rows = new AlfaDataSetRowArray(); 
			while (aRow != null)
			{
				rows.Add(aRow); 
				aRow = aRow.Parent; 
			}
			return rows; 
		}

		
		/// <summary>
		/// One query returns the values of the given definition for any of the given objects, with
		/// the columns AttrDef, Object, RefValue and RefArrayValue.
		/// </summary>
		public AlfaDataSet GetAttributeRefValues(AlfaReference anAttrDefRef, AlfaRefArray semObjects)
		{ 
			AlfaSql sql = new AlfaSql("AttributeValue", 
				"AttributeValue.AttrDef,AttributeValue.Object,AttributeValue.RefValue,AttributeValue.RefArrayValue","");
			sql.SetVersion5(); 
			sql.Where = "(AND  AttributeValue.AttrDef Contains " + anAttrDefRef.ToSqlString() + 
				" AttributeValue.Object ContainsOR " + semObjects.ToSqlString() + ")";  
			return Cntx.GetDataSet(sql); 
		}
		
		/// <summary>
		/// For each row collected under a top-level row, ensures an AttributeValue exists, gathers
		/// the checked references and writes them. Single-valued attributes set or clear RefValue;
		/// multi-valued ones add and remove RefArrayValue relations against the row's Tag.
		/// </summary>
		public void SaveRefAttributeChanges(AttributeDef anAttrDef, AlfaRefArray rangeRefs, AlfaDataSet ds, int aStartValIndex)
		{
			if (anAttrDef == null)
				return; 
			
			AlfaReference attrDefRef = anAttrDef.Reference; 
			bool multipleValue = anAttrDef.MultipleValues; 

			AlfaDataSetRowArray rows = new AlfaDataSetRowArray(); 
			for (int i = 0; i < ds.Count; i++)
			{
				// Only top-level rows start a collection; GetAllChildRows gathers the rows beneath
				// them.
				if (ds[i].Parent != null)
					continue; 
				
				rows.Clear(); 
				ds[i].GetAllChildRows(rows); 

				for (int j = 0; j < rows.Count; j++)
				{
					AlfaDataSetRow r = rows[j]; 

					AlfaReference thisObj = r.Reference; 
                    AlfaReference av = r.GetReference(ds.GetColIndex("ValueRef")); 
					AlfaInstance inst = null; 


					if (av.IsEmpty)
					{
						// The new value reference is written into ValueRef so that a later save
						// updates this instance instead of creating another.
						inst = Cntx.CreateInstance("AttributeValue");
						av = inst.Reference; 
						ds.SetValue(r, "ValueRef", av); 

						Cntx.AddRelation(av, "AttrDef", attrDefRef); 
						Cntx.AddRelation(av, "Object", thisObj); 
					}
					else
					{
						inst = Cntx.GetInstanceForUpdate(av); 
					}

					if (inst != null)
					{
						// find all references that are assigned
						AlfaRefArray refs = new AlfaRefArray(); 
						for (int l = aStartValIndex; l < ds.Columns.Count; l++)
						{
							if (r.GetBool(l))
							{
								// Converts the column to a range index; the bounds check skips any
								// column that does not map into rangeRefs.
								int index = l - aStartValIndex; 
								if (index >= 0 && index < rangeRefs.Count)
								{
									refs.Add(rangeRefs[index]); 
								}
							}
						}
						AlfaRefArray oldRefs = new AlfaRefArray(); 
		                if( r.Tag != null && r.Tag is AlfaRefArray )
						{
							oldRefs = (AlfaRefArray)r.Tag; 
						}

						if (!multipleValue)
						{
							// The first checked column in range order wins, e.g. columns 4 and 6
							// checked give rangeRefs[0].
							if (refs.Count == 0)
							{
								inst.ClearValue("RefValue", false); 
							}
							else
							{
								inst.PutValue("RefValue", refs[0]); 
							}
							
						}
						else
						{
							// For example, old [A, B] and new [B, C] add C and remove A.
							AlfaRefArray diff = refs.Difference(oldRefs); 

							for (int k = 0 ; k < diff.Count; k++)
							{
								AlfaReference vR = diff[k]; 
								Cntx.AddRelation(av, "RefArrayValue", vR); 
							}

							diff = oldRefs.Difference(refs); 

							for (int k = 0 ; k < diff.Count; k++)
							{
								AlfaReference vR = diff[k]; 
								Cntx.RemoveRelation(av, "RefArrayValue", vR); 
							}
						}
						// Tag becomes the saved set, so a repeated save sends only later changes.
						r.Tag = refs; 
					}
				}
			}
		}

		
	}
	
	/// <summary>
	/// Lists BAMPresentation objects for a base object and handles presentation creation, primary
	/// flag changes and copying.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BAM_Presentations : AlfaExecutable
	{
		
		public BAM_Presentations() : base()
		{
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
		{
			
			try 
			{
				anObject.DataSet = null;
				
				// read the schema by the baseref
				anObject.DataSet = GetPresentationDataSet(anObject.BaseReference); 
			} 
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		/// <summary>
		/// Links the new presentation's Owner to the base object and its Model to the base itself
		/// for a BAModel, otherwise to the base's Model relation; Type is the default for the
		/// base's class name.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(PrideRen.AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string seClassName = Cntx.GetClassName(anObject.BaseReference);
				AlfaReference modelRef = AlfaReference.Empty; 
				switch (seClassName)
				{
					case "BAModel":
						modelRef = anObject.BaseReference;
						break;
					case "BusinessModule":
						modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
						break;
					default:
						modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
						break;
				}

				Cntx.AddRelation(anInfo.Reference, "Owner", anObject.BaseReference);
				Cntx.AddRelation(anInfo.Reference, "Model", modelRef);
				

				string diagramType = BAMPresentation.GetDefaultType(seClassName); 
				
				Cntx.PutValue(anInfo.Reference, "Type", diagramType); 
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e );
			}
		}
		
		
		/// <summary>
		/// Runs only after a successful edit of "CreatePresentation"; the diagram instance and the
		/// diagram are created in one transaction that commits only if both calls return.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
		public void OnAfterEdit(PrideRen.AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
		{
			if (!bRes)
				return;
			try
			{
				if (anInfo.Name == "CreatePresentation")
				{
					Cntx.StartTransaction(); 

					bool success = false; 
					try
					{		
						AlfaReference instanceRef = anInfo.Reference; 
						BAMPresentation mgr = new BAMPresentation(Cntx);
						AlfaReference diagramRef = mgr.CreateNewDiagramInstance(instanceRef);
						mgr.CreateDiagram(diagramRef, instanceRef);

						success = true; 
					}
					finally
					{
						Cntx.EndTransaction(success); 
					}
					

				}

			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e );
			}
		}
		
		/// <summary>
		/// Any action other than "NavigateToObject" is redirected to the module diagram graphic
		/// view; "NavigateToObject" is left unchanged.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{	
				if (anInfo.Name != "NavigateToObject")
				{
					anInfo.View = "GraphicView:" + "BAMP_ModuleDiagram"; 
					return; 
				}

			}catch(Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				String command = anInfo.Name;
				switch (command)
				{
					// Clearing the flag on all presentations of the same owner before setting it
					// means these commands leave at most one primary per owner.
					case "SetPrimary":
						RemovePresentationPrimary(Cntx.GetRefValue(anInfo.Reference, "Owner")); 
						SetPresentationPrimary(anInfo.Reference);
						break; 
					case "RemovePrimary":
						RemovePresentationPrimary(Cntx.GetRefValue(anInfo.Reference, "Owner")); 
						break; 
					
					// The copy gets "Copy of" plus the source name, and Primary false, so it does
					// not compete with the source.
					case "CopyPresentation":
						AlfaReference sourceRef = anInfo.Reference; 
						AlfaInstance instance = Cntx.CreateInstance("BAMPresentation");  
						BAMCopyManager mgr = new BAMCopyManager(Cntx); 
						mgr.SetTargetReference(sourceRef, instance); 
						mgr.CopyPresentation(sourceRef, instance.Reference); 

						string name = Cntx.GetStrValue(sourceRef, "Name");
						name = SolTr.Translate("Copy of") + " " + name; 
						Cntx.PutValue(instance, "Name", name); 
						Cntx.PutValue(instance, "Primary", false); 
						break; 
						
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
		
		/// <summary>
		/// For a BAModel, builds a two-level tree with category rows "Model Level Presentations"
		/// and "Non-Model Presentations"; for any other base, returns a flat list of presentations
		/// owned by it. Rows are categorised as "Primary" or "Other" in both cases.
		/// </summary>
		protected AlfaDataSet GetPresentationDataSet(AlfaReference aBaseRef)
		{
			AlfaDataSet ds = null; 

			string type = Cntx.GetClassName(aBaseRef); 
			int moduleClassId = Cntx.GetClassId("BusinessModule"); 
			int modelClassId = Cntx.GetClassId("BAModel"); 
			int chainClassId = Cntx.GetClassId("BAMChain"); 

			if (type == "BAModel")
			{
				// fetch model related diagrams
				AlfaSql sql = new AlfaSql("BAMPresentation", "Name,Primary", "Name");
				// Model-level means that the model owns the presentation itself.
				sql.Where = "(AND  Model Contains " + aBaseRef.ToSqlString() + " Owner Contains " + aBaseRef.ToSqlString() + ")"; 
				AlfaDataSet modelRelatedDs = Cntx.GetDataSet(sql); 
				modelRelatedDs.AddColumn("OwnerImage", AlfaValueType.Text); 
				for (int i = 0; i < modelRelatedDs.Count; i++)
				{
					bool primary = modelRelatedDs.GetBool(i, "Primary"); 
					string catName = "Other"; 
					if (primary)
						catName = "Primary"; 
					modelRelatedDs[i].Category = catName; 
				}

				// fetch non-model diagrams
				sql = new AlfaSql("BAMPresentation", "Name,Owner,Primary", "Name");
				// Presentations owned by modules, models or chains are excluded here, so ones
				// owned by modules or chains appear in neither group.
				sql.Where = "(AND  Model Contains " + aBaseRef.ToSqlString() + 
					" Owner NOT TypeOf '" + moduleClassId + "' Owner NOT TypeOf '" + modelClassId + "' Owner NOT TypeOf '" + chainClassId + "')"; 
				AlfaDataSet nonModelPresentations = Cntx.GetDataSet(sql); 
				AlfaRefArray refs = nonModelPresentations.GetColumnRefArray("Owner"); 
				AlfaRefImageArray imageRefs = Cntx.ModelSource.GetRefImages(refs, " "); 
				nonModelPresentations.AddColumn("OwnerImage", AlfaValueType.Text); 
				for (int i = 0; i < nonModelPresentations.Count; i++)
				{
					bool primary = nonModelPresentations.GetBool(i, "Primary"); 
					string catName = "Other"; 
					if (primary)
						catName = "Primary"; 
					nonModelPresentations[i].Category = catName; 

					AlfaReference r = nonModelPresentations.GetReference(i, "Owner"); 
					// Shown when the owner is empty or has no image.
					string image = "Unknown Owner"; 
					if (!r.IsEmpty)
					{
						int index = imageRefs.IndexOf(r); 
						if (index != -1)
						{
							image = imageRefs[index].Image; 
						}
					}
					
					nonModelPresentations.PutValue(i, "OwnerImage", image);
				}
                                                      

				// Dropping Owner leaves Name, Primary and OwnerImage, the same columns as
				// modelRelatedDs, before both groups' rows are moved under category rows.
				nonModelPresentations.RemoveColumn("Owner"); 

				// ds starts with modelRelatedDs's columns but no rows; each category row gets the
				// category row info.
				ds = modelRelatedDs.CreateEmptyCopy(false); 
				AlfaDataSetRowInfo ri = DSStyle.GetCategoryInfo(ds); 
				
				if (modelRelatedDs.Count > 0)
				{
					AlfaDataSetRow r1 = ds.AddEmptyRow(); 
				    r1.RowInfo = ri; 

					ds.SetValue(r1, "Name", SolTr.Translate("Model Level Presentations")); 

					r1.AddRows(modelRelatedDs.Rows); 
					ds.ExpandRow(0); 
				}
				
				if (nonModelPresentations.Count > 0)
				{

					AlfaDataSetRow r2 = ds.AddEmptyRow(); 
					r2.RowInfo = ri; 

					ds.SetValue(r2, "Name", SolTr.Translate("Non-Model Presentations")); 
					r2.AddRows(nonModelPresentations.Rows); 
				}

                
                ds.Info = new AlfaDataSetInfo(); 
				ds.IsTree = true; 
				// Two levels: category rows and the presentation rows beneath them.
				ds.Info.TreeLevel = 2;  
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 60); 
				ds.Info.CreateColInfo(SolTr.Translate("Owner"), ds.GetColIndex("OwnerImage"), 30); 
				ds.Info.CreateColInfo(SolTr.Translate("Primary"), ds.GetColIndex("Primary"), 10); 
			}
			else
			{
                // read all diagrams
				AlfaSql sql = new AlfaSql("BAMPresentation", "Name,Primary", "Name");
				sql.Where = "Owner Contains " + aBaseRef.ToSqlString();					
				ds = Cntx.GetDataSet(sql); 
				for (int i = 0; i < ds.Count; i++)
				{
					bool primary = ds.GetBool(i, "Primary"); 
					string catName = "Other"; 
					if (primary)
						catName = "Primary"; 
					ds[i].Category = catName; 
				}

				ds.Info = new AlfaDataSetInfo(); 
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 90); 
				ds.Info.CreateColInfo(SolTr.Translate("Primary"), ds.GetColIndex("Primary"), 10); 
			}
			return ds; 
		}
			
		/// <summary>
		/// One update clears Primary on every primary presentation of the owner.
		/// </summary>
		protected void RemovePresentationPrimary(AlfaReference aBaseRef)
		{
			AlfaUpdateSql sql = new AlfaUpdateSql("BAMPresentation"); 
			sql.Update = " Primary = 0"; 
			sql.Where = " ( AND Primary = 1 Owner Contains " + aBaseRef.ToSqlString() + " )"; 
			Cntx.ModelSource.ExecuteCommandSql(sql); 

		}
		
		
		protected void SetPresentationPrimary(AlfaReference aDiagramRef)
		{
			AlfaUpdateSql sql = new AlfaObjectUpdateSql("BAMPresentation", aDiagramRef); 
			sql.Update = " Primary = 1"; 
			Cntx.ModelSource.ExecuteCommandSql(sql); 
		}
		
		
	}
	
	/// <summary>
	/// Handles "CopyModel" by copying the source model into a new BAModel named "Copy of" plus the
	/// source name; other actions go to the base handler.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BAM_Roots : ObjectRelationDataSet
	{
		
		public BAM_Roots() : base()
		{
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "CopyModel")
				{ 
					AlfaReference sourceRef = anInfo.Reference; 
					AlfaInstance instance = Cntx.CreateInstance("BAModel");  

					BAMCopyManager mgr = new BAMCopyManager(Cntx); 
					mgr.SetTargetReference(sourceRef, instance); 
					mgr.CopyModel(sourceRef, instance.Reference); 

					string name = Cntx.GetStrValue(sourceRef, "Name");
					name = SolTr.Translate("Copy of") + " " + name; 
					Cntx.PutValue(instance, "Name", name); 
				}
				else
				{
					base.OnExecuteAction(anObject, anInfo); 
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e); 
			}
		}
	}
}
