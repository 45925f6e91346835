/*
 * Provides the shared steps for showing assignment lists as data sets, which a handler calls in
 * order: Init reads the UI definition and decides which properties to query, GetResultDataSet
 * enriches the queried rows with columns copied from related artifacts and persons, and
 * FinishDataSet sorts. The flags bCreatorCol, bAssignedToCol and bBelongsToCol are state shared
 * between these steps; the two person flags are set by the caller before Init, which may clear
 * them, and the artifact flag is set by Init itself. Related objects are fetched in one batch per
 * kind, added as prefixed columns such as "Creator.Name", and copied row by row by matching
 * references. FillActiveSubAssignments separately counts child assignments in editable statuses.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ASMT_CreatorAssignmentsDataSet : AlfaSolutionPresentationObject
	{		
		/// <summary>
		/// Release status definition of Assignment, read in Init; when it is null, closedStatus
		/// keeps its default and FillActiveSubAssignments counts children of every status.
		/// </summary>
		protected AlfaReleaseStatusDef statusDef;
		
		protected string closedStatus = "Closed";
		/// <summary>
		/// When true, Creator and LastAssignee are queried and the Creator.* columns are filled;
		/// the caller sets it before Init, which clears it when Person has no show props.
		/// </summary>
		protected bool bCreatorCol;
		/// <summary>
		/// When true, AssignedTo is queried and the AssignedTo.* columns are filled; the caller
		/// sets it before Init, which may clear it.
		/// </summary>
		protected bool bAssignedToCol;
		/// <summary>
		/// Set by Init from whether Artifact has show props.
		/// </summary>
		protected bool bBelongsToCol;
		
		protected string colNameObjectType = "ObjectType";
		protected string colNameActiveSub = "ActiveSubAssignments";
		protected string colNameCreator = "Creator"; 
		protected string colNameAssignedTo = "AssignedTo";
		protected string colNameBelongsTo = "BelongsTo";
		protected string colNameLastAssignee = "LastAssignee"; 
		
		/// <summary>
		/// Stays -1 when ActiveSubAssignments is not among the assignment show props; otherwise it
		/// holds that property's former position, and later code only compares it with -1.
		/// </summary>
		protected int iActiveSubCol = -1;		
		/// <summary>
		/// Property list passed to the assignment query; Init rebuilds it on each call.
		/// </summary>
		protected AlfaStrArray assignShowProps = new AlfaStrArray(); 					

		//------------------------------------------------------------------------------------------	
		public ASMT_CreatorAssignmentsDataSet()
		{
			this.bAllowClipboard = false;						
		}

		//------------------------------------------------------------------------------------------	
		protected void Init(AlfaPresentationDataSet anObject)
		{
			this.ReadDefinition(anObject);			
			
			//--- process some specific features	
			this.statusDef = this.Cntx.ReleaseStatusManager.GetReleaseStatusDef("Assignment");
			if (this.statusDef != null)
			{
				this.closedStatus = this.statusDef.ClosedStatus;
			}

			//--- get assignment prop list from the UI definition
			string sShowProps = this.vx.GetClassShowProps("Assignment"); //"ShowProps" field is empty, can't use this.GetShowProps(this.dataSetDefClass);
			this.assignShowProps = new AlfaStrArray(sShowProps, ','); 
			
			//--- remove active sub assignments prop since it must be explicitly calculated
			this.iActiveSubCol = this.assignShowProps.IndexOf(this.colNameActiveSub); 
			if (this.iActiveSubCol != -1)
			{						
				this.assignShowProps.RemoveAt(this.iActiveSubCol); 
			}
		
			//--- add status since it is used to mark the rows and may not be included in the show props 
			this.assignShowProps.Adjoin("Status");

			//--- add target date since it is used to mark the overdue rows and may not be included in the show props 
			this.assignShowProps.Adjoin("TargetDate");

			//--- add artifact (belongs to) prop list (if not empty)
			string sObjShowProps = this.vx.GetClassShowProps("Artifact");
			if (sObjShowProps != "")
			{
				this.bBelongsToCol = true;
				this.assignShowProps.Adjoin(this.colNameBelongsTo); 
			}
			else
			{
				this.bBelongsToCol = false;
			}
			
			//--- add person (creator, assigned to) prop lists (if not empty)
			string sPersonShowProps = this.vx.GetClassShowProps("Person");
			// Without Person show props no person columns can be built, so both person flags are
			// cleared whatever the caller set.
			if (sPersonShowProps == "")
			{
				this.bCreatorCol = false;
				this.bAssignedToCol = false;
			}

			// Creator and LastAssignee both depend on bCreatorCol; there is no separate
			// LastAssignee flag.
			if (this.bCreatorCol)
			{
				this.assignShowProps.Adjoin(this.colNameCreator); 
				this.assignShowProps.Adjoin(this.colNameLastAssignee);
			}

			if (this.bAssignedToCol)
			{
				this.assignShowProps.Adjoin(this.colNameAssignedTo); 
			}
		}
		
		//------------------------------------------------------------------------------------------	
		protected AlfaDataSet GetResultDataSet(AlfaDataSet dsAssignments)
		{
			//--- translate enums
			dsAssignments.TranslateEnumValues("Status");
			// AssignmentType is translated only when the show props brought that column in.
			if (dsAssignments.Columns.Contains("AssignmentType"))
			{
				dsAssignments.TranslateEnumValues("AssignmentType");
			}
			
			//--- add column for calculated active sub Assignments 
			if (this.iActiveSubCol != -1)
			{
				dsAssignments.AddColumn(this.colNameActiveSub, AlfaValueType.Integer, false); 				
			}
			
			//--- add info for assignments
			this.AddInfo(dsAssignments, "Assignment", "");

			//--- add to the data set artifact's (belongs to) fields (if not empty)
			AlfaDataSet dsArtifact = null;
			if (this.bBelongsToCol)
			{			
				AlfaRefArray refArtifactsArray = new AlfaRefArray();
				// The BelongsTo values are collected, de-duplicated and stripped of empties so
				// each artifact is fetched once; with none left, no artifact columns are added.
				refArtifactsArray = dsAssignments.GetColumnRefArray(this.colNameBelongsTo);
				refArtifactsArray.RemoveDuplications();
				refArtifactsArray.RemoveEmpty();
				if (refArtifactsArray.Count > 0)
				{
					dsArtifact = this.GetArtifactDataSet(refArtifactsArray); 
					// AddColumns must run before AddArtifactInfo, which looks up each
					// "BelongsTo.<prop>" column index by name.
					this.AddColumns(dsAssignments, dsArtifact, this.colNameBelongsTo);
					this.AddArtifactInfo(dsAssignments, "Artifact", this.colNameBelongsTo);
				}
			}

			//--- add to the data set creator fields (if not empty)
			AlfaDataSet dsCreator = null;
			if (this.bCreatorCol)
			{
				AlfaRefArray refCreatorArray = new AlfaRefArray();
				refCreatorArray = dsAssignments.GetColumnRefArray(this.colNameCreator);
				refCreatorArray.RemoveDuplications();
				refCreatorArray.RemoveEmpty();
				if (refCreatorArray.Count > 0)
				{
					string sPersonProps = vx.GetClassShowProps("Person");
					dsCreator = this.Cntx.GetDataSet(refCreatorArray, sPersonProps, "");
					this.AddColumns(dsAssignments, dsCreator, this.colNameCreator);
					this.AddPersonInfo(dsAssignments, "Person", this.colNameCreator);
				}
			}
			
			//--- add to the data set assigned to fields (if not empty)
			AlfaDataSet dsAssignedTo = null;
			if (this.bAssignedToCol)
			{		
				AlfaRefArray refAssignedToArray = dsAssignments.GetColumnRefArray(this.colNameAssignedTo);
				refAssignedToArray.RemoveDuplications();
				refAssignedToArray.RemoveEmpty();
				if (refAssignedToArray.Count > 0)
				{
					string sPersonProps = vx.GetClassShowProps("Person");
					dsAssignedTo = this.Cntx.GetDataSet(refAssignedToArray, sPersonProps, "");					
					this.AddColumns(dsAssignments, dsAssignedTo, this.colNameAssignedTo);
					this.AddPersonInfo(dsAssignments, "Person", this.colNameAssignedTo);
				}
			}
			
			//--- add to the data set last assignee fields (if not empty)
			AlfaDataSet dsLastAssignee = null;
			if (this.bCreatorCol)
			{
				AlfaRefArray refLastAssigneeArray = new AlfaRefArray();
				refLastAssigneeArray = dsAssignments.GetColumnRefArray(this.colNameLastAssignee);
				refLastAssigneeArray.RemoveDuplications();
				refLastAssigneeArray.RemoveEmpty();
				if (refLastAssigneeArray.Count > 0)
				{
					string sPersonProps = vx.GetClassShowProps("Person");
					// LastAssignee persons are fetched but get no columns or info of their own;
					// their values are copied into the Creator.* columns in the loop below.
					dsLastAssignee = this.Cntx.GetDataSet(refLastAssigneeArray, sPersonProps, "");
				}
			}
						
			//--- transfer fields values from support data sets to dsAssignments (real referers)
			for (int i = 0; i < dsAssignments.Count; i++)
			{
				AlfaReference assignRef = dsAssignments[i].Reference;
				AlfaDataSetRow dsRow = dsAssignments[i];
				
				// Each TransferValues call fills the prefixed columns from the matching support
				// row; a row whose reference is empty or not found keeps those columns empty.
				if (this.bBelongsToCol && (dsArtifact != null))
				{	
					this.TransferValues(dsAssignments, i, dsArtifact, this.colNameBelongsTo);
				}				
				if (this.bCreatorCol && (dsCreator != null))
				{		
					this.TransferValues(dsAssignments, i, dsCreator, this.colNameCreator);
					if (dsLastAssignee != null)
					{		
						// This runs after the creator transfer, so where the last assignee is
						// found, its values replace the creator's in the same Creator.* columns.
						this.TransferValues(dsAssignments, i, dsLastAssignee, this.colNameLastAssignee, this.colNameCreator); //transferred with name Creator since data set info is added once by "Creator" type col
					}
				}
				if (this.bAssignedToCol && (dsAssignedTo != null))
				{	
					this.TransferValues(dsAssignments, i, dsAssignedTo, this.colNameAssignedTo);
				}
			}//for i
			
			return dsAssignments;
		}
				
		//------------------------------------------------------------------------------------------	
		protected AlfaDataSet GetArtifactDataSet(AlfaRefArray refs)
		{
			// Artifacts may belong to different classes, so one query is built per class; empty
			// refs or no Artifact show props give an empty data set.
			if (refs.Count == 0)
			{
				return this.Cntx.CreateDataSet("", "");
			}

			string sPersonProps = vx.GetClassShowProps("Artifact");
			if (sPersonProps == "")
			{
				return this.Cntx.CreateDataSet("", "");
			}

			AlfaStrArray artifactProps = new AlfaStrArray(sPersonProps, ',');
			// ObjectType is removed from the queried properties and computed per row afterwards;
			// objTypeInd also records whether that column must be added.
			int objTypeInd = artifactProps.IndexOf(this.colNameObjectType);
			if (objTypeInd != -1)
			{
				artifactProps.RemoveAt(objTypeInd);
			}			
			sPersonProps = artifactProps.ToCommaString();
			
			AlfaDataSet dsResult = null;
			// The loop runs until refs is empty; each pass queries the class whose id
			// SortReferencesByClass returns, using the references it placed in refClassArray, and
			// a zero id or unknown class skips the query for that pass.
			while (refs.Count > 0)
			{
				AlfaRefArray refClassArray = new AlfaRefArray();
				int classId = this.Cntx.ModelSource.SortReferencesByClass(refs, refClassArray);
				if (classId != 0)
				{
					AlfaClass artifactClass = this.Cntx.ModelSource.FindClassById(classId);
					if (artifactClass != null)
					{
						AlfaSql sql = new AlfaSql(artifactClass.Name, sPersonProps, "");
						string sWhere = "";
						for (int j = 0; j < refClassArray.Count; j++)
						{
							// For two references rendered by ToSqlString as a and b, the clause
							// becomes "(OR  RefStr = a RefStr = b )"; a single reference is left
							// without the OR wrapper.
							sWhere = sWhere + " RefStr = " + refClassArray[j].ToSqlString();
						}
						if (refClassArray.Count > 1)
						{
							sWhere = "(OR " + sWhere + " )";
						}
						sql.Where = sWhere;
						// A failing query for one class is caught and ignored, so that class's
						// artifacts are absent from the result.
						try
						{
							AlfaDataSet ds2 = this.Cntx.GetDataSet(sql);
							// The first class result becomes dsResult, and the rows of later
							// classes are appended to it.
							if (dsResult == null)
							{
								dsResult = ds2;
							}
							else
							{
								for (int k = 0; k < ds2.Count; k++)
								{							
									dsResult.Rows.Add(ds2[k]);
								}
							}
						}
						catch
						{
						}
					}
				}				
			}//while

			// dsResult starts empty if every class query fails or returns no class.
			if (dsResult == null)
			{
				dsResult = this.Cntx.CreateDataSet("", "");
			}
			if (objTypeInd != -1)
			{
				//---- add Object Type column
				dsResult.AddColumn(this.colNameObjectType, AlfaValueType.String, false);
				for (int i = 0; i < dsResult.Count; i++)
				{
					AlfaDataSetRow assignRow = dsResult[i];
					// The caption comes from the class name of the row's own reference, so mixed
					// classes get their own type text.
					string typeCaption = CommonUtil.GetClassTrCaption(this.Cntx, this.Cntx.GetClassName(assignRow.Reference));
					dsResult.SetValue(assignRow, this.colNameObjectType, typeCaption);
				}
			}

			return dsResult;
		}
		
		//------------------------------------------------------------------------------------------	
		protected void FinishDataSet(AlfaDataSet dsAssignments)
		{
			dsAssignments.Sort();
		}

		//------------------------------------------------------------------------------------------	
		protected void AddInfo(AlfaDataSet dsAssignments, string aDefClass, string aBindColumnName)
		{
			// Info is created on first use, so whichever of AddInfo, AddPersonInfo or
			// AddArtifactInfo runs first creates it and the others append column info to it.
			if (dsAssignments.Info == null)
			{
				dsAssignments.Info = new AlfaDataSetInfo();
				dsAssignments.Info.Layout = AlfaDataSetLayout.Resizable;//any value is allowed here
			}

			AlfaStrArray props = new AlfaStrArray(this.vx.GetClassShowProps(aDefClass), ',');
			AlfaStrArray sortProps = new AlfaStrArray(this.vx.GetClassSortProps(aDefClass), ",");
			
			for (int j = 0; j < props.Count; j++)
			{
				string propName = props[j];				
				string propAlias = this.GetClassPropertyAlias(this.vx, aDefClass, propName);
				// With show props "Name,Status", sort props "Status" and bind column "BelongsTo",
				// only "BelongsTo.Status" is added to SortColumns, while both columns get column
				// info.
				int iSortPropIndex = sortProps.IndexOf(propName);
				bool bSortProp = (iSortPropIndex != -1);				

				if (aBindColumnName != "")
				{
					propName = aBindColumnName + "." + propName;
				}
				
				if (bSortProp)
				{
					dsAssignments.SortColumns.Add(propName);
				}
				// The index is looked up by the possibly prefixed name, so the columns must
				// already exist in dsAssignments.
				dsAssignments.Info.CreateColInfo(propAlias, dsAssignments.Columns.IndexOf(propName));
			}//for j
		}

		//------------------------------------------------------------------------------------------	
		protected void AddColumns(AlfaDataSet dsAssignments, AlfaDataSet dsFrom, string aBindColumnName)
		{
			AlfaDataSetRow dsRow = null;
			// Types are taken from the cells of dsFrom's first row, and with no rows every added
			// column is String; dsFrom columns Name and FirstName bound to "Creator" add
			// Creator.Name and Creator.FirstName.
			if (dsFrom.Count > 0)
			{
				dsRow = dsFrom[0];
			}
			for (int j = 0; j < dsFrom.Columns.Count; j++)
			{
				string propName = dsFrom.Columns[j];	
				propName = aBindColumnName + "." + propName;
	
				AlfaValueType valueType = AlfaValueType.String;
				if (dsRow != null)
				{
					valueType = dsRow[j].Type;
				}
				dsAssignments.AddColumn(propName, valueType, false);
			}
		}

		//------------------------------------------------------------------------------------------			
		protected void TransferValues(AlfaDataSet dsAssignments, int dsRow, AlfaDataSet dsFrom, string aBindColumnName)
		{
			AlfaReference masterRef = dsAssignments.GetReference(dsRow, aBindColumnName); //may be not reference but property value
			if (!masterRef.IsEmpty) 
			{
				// The support row is found by reference, and column i of dsFrom goes to
				// "<bind>.<column>" in dsAssignments, matching the names made by AddColumns.
				int dsFromRow = dsFrom.Rows.IndexOf(masterRef);
				if (dsFromRow != -1)
				{
					for (int i = 0; i < dsFrom.Columns.Count; i++)
					{
						string propName = dsFrom.Columns[i];
						
						string colName = aBindColumnName + "." + propName;						
						dsAssignments.PutValue(dsRow, colName, dsFrom[dsFromRow][i]);
					}
				}				
			} 
		}

		protected void TransferValues(AlfaDataSet dsAssignments, int dsRow, AlfaDataSet dsFrom, string aBindColumnName, string aTargetBindColumnName)
		{
			// Works like the four-argument overload, except that the reference is read from
			// aBindColumnName while values go to columns prefixed with aTargetBindColumnName.
			AlfaReference masterRef = dsAssignments.GetReference(dsRow, aBindColumnName); 
			if (!masterRef.IsEmpty) 
			{
				int dsFromRow = dsFrom.Rows.IndexOf(masterRef);
				if (dsFromRow != -1)
				{
					for (int i = 0; i < dsFrom.Columns.Count; i++)
					{
						string propName = dsFrom.Columns[i];
						
						string colName = aTargetBindColumnName + "." + propName; 	//column name is required in dsAssignments but not in dsFrom data set	
						dsAssignments.PutValue(dsRow, colName, dsFrom[dsFromRow][i]);
					}
				}				
			} 
		}

		protected void FillActiveSubAssignments(AlfaDataSet dsAssignments)
		{
			//--- NOTE 
			//ComplianceObject and Task collection subassignments contain Running, Todo, Closed subassignments
			//that should be all shown altogether (don't depend on their type)

			//--- sql can't contain more than approx 2000 symbols in the Where clause)
			int MAX_ASSIGNMENTS = 50;
			
			//--- editable statuses
			string editableStatus = "";
			if (this.statusDef != null)
			{
				AlfaStrArray openStatusesArray = new AlfaStrArray(this.statusDef.EditableStatusSet, ',');
				if (openStatusesArray.Count > 0)
				{
					// An editable set "A,B" gives "(OR  Status = 'A' Status = 'B')"; an empty set
					// or a null statusDef leaves the status filter off.
					editableStatus = "(OR ";
					for (int i = 0; i < openStatusesArray.Count; i++)
					{
						editableStatus = editableStatus + " Status = '" + openStatusesArray[i] + "'";
					}
					editableStatus = editableStatus + ")";
				}
			}

			AlfaSql sql;
			for (int iRow = 0; iRow < dsAssignments.Count; iRow = iRow + MAX_ASSIGNMENTS)
			{
				AlfaRefArray assignRefs = new AlfaRefArray(MAX_ASSIGNMENTS);
				for (int j = iRow; (j < (iRow + MAX_ASSIGNMENTS)) && (j < dsAssignments.Count); j++)
				{
					assignRefs.Add(dsAssignments[j].Reference);
				}
				
				AlfaDataSet dsActiveAssignments = null;

				// Without the calculated column nothing is queried, and the loop below writes
				// nothing.
				if (this.iActiveSubCol != -1)
				{			
					sql = new AlfaSql("Assignment", "Parent", "");
					String sWhere = "Parent CONTAINSOR '" + assignRefs.ToCommaString() + "'";
					if (editableStatus != "")
					{
						sWhere = "(AND " + sWhere + " " + editableStatus + ")"; //active status
					}
					sql.Where = sWhere;
					dsActiveAssignments = this.Cntx.GetDataSet(sql);
				}

				for (int j = iRow; (j < (iRow + MAX_ASSIGNMENTS)) && (j < dsAssignments.Count); j++)
				{
					AlfaReference assignRef = dsAssignments[j].Reference;
					AlfaDataSetRow dsRow = dsAssignments[j];
					
					//--- calculate active sub Assignments (mandatory since it reflects number of "child" Assignments in all Subassignments and edit forms)
					if ((this.iActiveSubCol != -1) && (dsActiveAssignments != null))
					{
						// A count is written only when at least one child matches, so assignments
						// without active children keep the column empty rather than zero.
						AlfaDataSetRowArray rows = dsActiveAssignments.FindRowsByValue("Parent",assignRef);
						if (rows.Count > 0)
						{
							dsAssignments.SetValue(dsRow, this.colNameActiveSub, rows.Count);
						}
					}					
				}
			}//for iRow
		}
		
		//------------------------------------------------------------------------------------------	
		protected void AddPersonInfo(AlfaDataSet dsAssignments, string aDefClass, string aBindColumnName)
		{
			if (dsAssignments.Info == null)
			{
				dsAssignments.Info = new AlfaDataSetInfo();
				dsAssignments.Info.Layout = AlfaDataSetLayout.Resizable;//any value is allowed here
			}

			//--- add prefix to the captions
			string captionPrefix = SolTr.Translate("Assignee");
			// The prefix depends on the bind column: Creator gives "Originator", LastAssignee
			// gives "Last Assignee", and any other gives "Assignee".
			if (aBindColumnName == this.colNameCreator)
			{
				captionPrefix = SolTr.Translate("Originator");
			}
			else if (aBindColumnName == this.colNameLastAssignee)
			{
				captionPrefix = SolTr.Translate("Last Assignee");
			}

			AlfaStrArray props = new AlfaStrArray(this.vx.GetClassShowProps(aDefClass), ',');
			AlfaStrArray sortProps = new AlfaStrArray(this.vx.GetClassSortProps(aDefClass), ",");

			for (int j = 0; j < props.Count; j++)
			{
				string propName = props[j];				
				string propAlias = this.GetClassPropertyAlias(this.vx, aDefClass, propName);
				int iSortPropIndex = sortProps.IndexOf(propName);
				bool bSortProp = (iSortPropIndex != -1);				
				
				if (aBindColumnName != "")
				{
					propName = aBindColumnName + "." + propName;
				}
				
				if (bSortProp)
				{
					dsAssignments.SortColumns.Add(propName);
				}

				//--- add prefix to the caption
				propAlias = captionPrefix + " " + propAlias;

				dsAssignments.Info.CreateColInfo(propAlias, dsAssignments.Columns.IndexOf(propName));

			}//for j
		}

		//------------------------------------------------------------------------------------------	
		protected void AddArtifactInfo(AlfaDataSet dsAssignments, string aDefClass, string aBindColumnName)
		{
			if (dsAssignments.Info == null)
			{
				dsAssignments.Info = new AlfaDataSetInfo();
				dsAssignments.Info.Layout = AlfaDataSetLayout.Resizable;//any value is allowed here
			}

			//--- add prefix to the captions
			string captionPrefix = SolTr.Translate("Object");

			AlfaStrArray props = new AlfaStrArray(this.vx.GetClassShowProps(aDefClass), ',');
			AlfaStrArray sortProps = new AlfaStrArray(this.vx.GetClassSortProps(aDefClass), ",");

			for (int j = 0; j < props.Count; j++)
			{
				string propName = props[j];				
				string propAlias = this.GetClassPropertyAlias(this.vx, aDefClass, propName);
				
				//--- caption for presentation elements 
				if (propName == "ObjectType")
				{
					propAlias = Tr.TranslateMM("Type");
				}

				int iSortPropIndex = sortProps.IndexOf(propName);
				bool bSortProp = (iSortPropIndex != -1);				
				
				if (aBindColumnName != "")
				{
					propName = aBindColumnName + "." + propName;
				}
				
				if (bSortProp)
				{
					dsAssignments.SortColumns.Add(propName);
				}

				//--- add prefix to the caption
				propAlias = captionPrefix + " " + propAlias;

				dsAssignments.Info.CreateColInfo(propAlias, dsAssignments.Columns.IndexOf(propName));

			}//for j
		}
		
		//------------------------------------------------------------------------------------------	

		protected string GetClassPropertyAlias(ObjectDataSetDef aDef, string aDefClass, string aShowProp)
		{
			string propAlias = this.vx.GetClassPropertyAlias(aDefClass, aShowProp);

			// The alias from vx is only the fallback; when the class and property exist in the
			// model, the context's property caption replaces it.
			AlfaClass cl = this.Cntx.ModelSource.FindClassByName(aDefClass);
			if (cl != null)
			{
				AlfaProperty prop = cl.GetProperty(aShowProp);
				if (prop != null)
				{
					propAlias = this.Cntx.GetPropertyCaption(cl, prop, true);
				}
			}

			return propAlias;
		}
	}
}
