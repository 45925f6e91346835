using System;
using System.Text;
using System.Drawing;
using Newtonsoft.Json.Linq;

using QuanoLix;
using AlfaCore;
using ObdaLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Kontroler aktivnosti objectChangesDataSet objekta
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectChangesDataSet : ObjectRelationDataSet
	{
		/// <summary>
		/// ObjectChangeDef definicija
		/// </summary>
		protected ObjectChangeDef objChangeDef;
		/// <summary>
		/// Class name of changes
		/// </summary>
		protected string changeClassName = "";
		/// <summary>
		/// message The object is already subject to an active object change and cannot be used as the subject of the required object change.
		/// </summary>
		protected string msgChangeNotAllowed = SolTr.Translate("The object is already subject to an active object change and cannot be used as the subject of the required object change.");
		/// <summary>
		/// message This action requires a pending organizational change. The selected object is not presently subject of any change.
		/// </summary>
		protected string msgChangeNotAllowedForUnchanged = SolTr.Translate("This action requires a pending organizational change. The selected object is not presently subject of any change.");
		/// <summary>
		/// message There is no active changes defined for this object.
		/// </summary>
		protected string msgNoActiveChangesDefined = SolTr.Translate("There are no active changes defined for this object.");
		/// <summary>
		/// message The assignments have already been generated. You cannot reset the changes that have been made.
		/// </summary>
		protected string msgResetNotAllowedAsmt = SolTr.Translate("The assignments have already been generated. You cannot reset the changes that have been made.");
		/// <summary>
		/// message The selected change is a sub-change.So, The reset changes functionality is not allowed.
		/// </summary>
		protected string msgResetChangeNotAllowedSubChange = SolTr.Translate("The selected change is a sub-change. The reset changes functionality is not allowed.");
		/// <summary>
		/// message The object cannot be deleted because the associated pending change or one of its sub-changes may not yet be deleted.
		/// </summary>
		protected string msgChangeIsNotReadyForDelete = SolTr.Translate("The object cannot be deleted because the associated pending change or one of its sub-changes may not yet be deleted.");
		/// <summary>
		/// message The object cannot be deleted because it is either not the subject of a pending change or the change may not yet be deleted.
		/// </summary>
		protected string msgNoChangeDefined = SolTr.Translate("The object cannot be deleted because it is either not the subject of a pending change or the change may not yet be deleted.");
		/// <summary>
		/// message The object has already been marked as ready for deletion.
		/// </summary>
		protected string msgInitiateDelByReadyForDel = SolTr.Translate("The object has already been marked as ready for deletion.");
		/// <summary>
		/// Konstruktor
		/// </summary>
		public ObjectChangesDataSet()
		{
		}

		/// <summary>
		/// Daje objekte PO prikaza
		/// </summary>
		/// <param name="anObject"></param>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// The base call fills the rows first; the change columns below are appended
				// afterwards and the loop annotates the rows that the base produced.
				base.OnGetData(anObject);

				// The change class must be resolved before the definition is read, since ReadXml
				// takes it as its key. For any class other than OrgaUnit or BusinessProcess the
				// name stays as it was.
				SetChangeClassName();
				// The definition is read once and reused by every later action on this handler,
				// all of which read its type, sub-type and status names.
				if (objChangeDef == null)
				{
					objChangeDef = new ObjectChangeDef(Cntx);
					objChangeDef.ReadXml(changeClassName);
				}
				// Creating or restructuring actions are hidden when the definition disallows
				// changes from the UI. The Mark actions are governed separately by
				// ProcessExternalChanges.
				if (!objChangeDef.AllowObjectChangeOnUI)
				{
					SetVisibility(anObject, "CreateNew,AddExisting,SpinOffNew,MergeWith,Absorb,ChangeParent,InitiateDeletion,SeparatorItem", false);
				}
				if (!objChangeDef.ProcessExternalChanges)
				{
					SetVisibility(anObject, "MarkAsNew,MarkAsSpinOff,MarkAsMerger,MarkAsAbsorbed,MarkAsDeleted,SeparatorItem", false);
				}

				if (anObject.DataSet == null)
				{
					anObject.DataSet = Cntx.CreateDataSet(vx.GetDataSetColumns(), vx.SortProps);
					vx.CreateDataSetInfo(anObject.DataSet);
				}

				// These three columns must stay the last ones added, in this order, because the
				// column info at the end locates them as Count-3, Count-2 and Count-1.
				AlfaDataSet ads = anObject.DataSet;
				ads.AddColumn("ChangeType", AlfaValueType.String, true);
				ads.AddColumn("ChangeSubType", AlfaValueType.String, true);

				TextAttributes ta = Cntx.ModelSource.GuiScheme.AppFont;
				// The strikeout font is built once, outside the loop, and shared by every
				// vanishing row.
				Font VanishingFont = anObject.DataSet.GetFont(ta.Name, ta.Size, System.Drawing.FontStyle.Strikeout);

				anObject.DataSet.AddColumn("InProgress", AlfaValueType.String, true);
				// This is fetched once so that every sub-assignment status in every row can be
				// compared against the same list.
				AlfaStrArray completedStatusesList = AssignmentManager.GetCompletedStatuses(Cntx);
				for (int i = 0; i < ads.Count; i++)
				{
					//1. Get the active change object linked to the element
					AlfaReference elementRef = ads[i].Reference;
					// The last row of this data set is taken as the most recent change; the code
					// relies on that ordering.
					AlfaDataSet acds = ObjectChangeManager.GetChangesDS(Cntx, changeClassName, elementRef);
					//2. get the last active change
					if (acds != null && acds.Count > 0)
					{
						int lastIndex = acds.Count - 1;
						AlfaReference lastChangeRef = acds[lastIndex].Reference;

						string lastStatus = acds.GetString(lastIndex, "Status");
						string changeType = acds.GetString(lastIndex, "ChangeType");
						string changeSubType = acds.GetString(lastIndex, "ChangeSubType");
						ads.SetValue(i, "ChangeType", changeType);
						ads.SetValue(i, "ChangeSubType", changeSubType);
						// A completed change, or one ready for deletion, is shown in gray with its
						// status in place of a percentage, and no progress is computed for it.
						if (lastStatus == objChangeDef.StatusCompleted || lastStatus == objChangeDef.StatusReadyForDelete)
						{
							anObject.DataSet.SetValue(i, "InProgress", lastStatus);
							AlfaDataSetRowInfo dsri = new AlfaDataSetRowInfo();
							dsri.FgColor = Color.Gray;
							anObject.DataSet[i].RowInfo = dsri;
						}
						else
						{
							//2.2 if it's open, set the row style and the progress column
							if (changeType == objChangeDef.TypeNew)
							{
								ads[i].RowInfo = new AlfaDataSetRowInfo(Color.Blue);
							}
							else if (changeType == objChangeDef.TypeVanishing)
							{
								ads[i].RowInfo = new AlfaDataSetRowInfo(VanishingFont);
								ads[i].RowInfo.FgColor = Color.Red;
							}
							else if (changeSubType == objChangeDef.SubTypeParentChanged)
							{
								ads[i].RowInfo = new AlfaDataSetRowInfo(Color.Maroon);
							}
							else
							{
								ads[i].RowInfo = new AlfaDataSetRowInfo(Color.Maroon);
							}
							// if there is a generated assignment for the change obtain the progress
							AlfaReference genAsmt = Cntx.GetRefValue(lastChangeRef, "GeneratedAssignment");
							// A change with no generated assignment has no work started yet, so it
							// shows 0%.
							if (genAsmt.IsEmpty)
							{
								anObject.DataSet.SetValue(i, "InProgress", "0%");
							}
							else
							{
								AlfaRefArray subAsmts = Cntx.GetRefArrayValue(genAsmt, "SubAssignments");
								// A generated assignment without sub-assignments counts as
								// finished, so it shows 100%.
								if (subAsmts.Count == 0)
								{
									anObject.DataSet.SetValue(i, "InProgress", "100%");
								}
								else
								{
									AlfaStrArray subAsmtsStatusesList = Cntx.GetDataSet(subAsmts, "Status", "").GetColumnStrArray("Status");
									int completedCount = 0;
									for (int j = 0; j < subAsmtsStatusesList.Count; j++)
									{
										if (completedStatusesList.IndexOf(subAsmtsStatusesList[j]) != -1)
										{
											completedCount++;
										}
									}
									// This is the share of sub-assignments whose status is in the
									// completed list. For example, 3 completed out of 8 gives
									// 37.5%, and 2 out of 3 gives 66.67% after rounding to two
									// places. The divisor is never zero here because the empty
									// case was handled above.
									double inProgress = (completedCount * 100d) / subAsmtsStatusesList.Count;
									inProgress = Math.Round(inProgress, 2);
									anObject.DataSet.SetValue(i, "InProgress", inProgress.ToString() + "%");
								}
							}
						}
					}
					//2.3 for the unchanged ones
					else
					{
						// Objects with no change get the literal "Unchanged" in both columns and
						// keep their default row style and an empty progress value.
						ads.SetValue(i, "ChangeType", "Unchanged");
						ads.SetValue(i, "ChangeSubType", "Unchanged");
					}
				}
				// The offsets count back from the end of the column list and depend on the three
				// AddColumn calls above.
				ads.Info.CreateColInfo(SolTr.Translate("Change Type"), ads.Columns.Count - 3, 20);
				ads.Info.CreateColInfo(SolTr.Translate("Change Sub-Type"), ads.Columns.Count - 2, 20);
				anObject.DataSet.Info.Columns.Add(new AlfaDataSetColInfo(SolTr.Translate("In Progress"), anObject.DataSet.Columns.Count - 1, 20));
			}
			catch (Exception ex)
			{
				// Failures are reported through ErrorState instead of being thrown to the
				// framework.
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Adds one instance
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// AddExisting gets two preliminary checks before the shared dispatch below: the
			// enable-phase confirmation and the early exits.
			if (anInfo.Name == "AddExisting")
			{
				if (anInfo.Reference.IsEmpty)
				{
					return;
				}

				AlfaReference parentRef = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
				// The object already belongs to this base, so there is nothing to add.
				if (parentRef.Equals(anObject.BaseReference))
				{
					return;
				}
				//1. on enable action >> show notification
				if (anInfo.EnableAction == true)
				{
					if (!parentRef.IsEmpty)
					{
						throw new PrideRen.ActionEnableException(SolTr.Translate("Would you like to change the parent of the selected object?"));
					}
					return;
				}
			}

			try
			{
				switch (anInfo.Name)
				{
					case "AddExisting":
						AddExisting(anObject.BaseReference, anInfo.Reference);
						break;
					case "ChangeParent":
						ChangeParent(anObject, anInfo);
						break;
					case "MarkAsMerger":
						MarkAsMerger(anObject, anInfo);
						break;
					case "MergeWith":
						MergeWith(anObject, anInfo);
						break;
					case "MarkAsAbsorbed":
						MarkAsAbsorbed(anObject, anInfo);
						break;
					case "Absorb":
						Absorb(anObject, anInfo);
						break;
					case "MarkAsSpinOff":
						// The first selected row is the object being marked, and anInfo.Reference
						// is the object it is spun off from.
						AlfaRefArray rs = anObject.GetSelection();
						if (rs.Count == 0)
						{
							return;
						}
						MarkAsSpinOff(rs[0], anInfo.Reference);
						break;
					default:
						base.OnAddInstance(anObject, anInfo);
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Creates one instance
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnCreateInstance(anObject, anInfo);
				// Every object created here immediately receives a new-creation change, so it
				// appears as New in the list. The base call must run first so that
				// anInfo.Reference points at the created instance.
				ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, anInfo.Reference, AlfaReference.Empty, objChangeDef.TypeNew, objChangeDef.SubTypeNewCreation);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Deletes object instance
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Deletion is allowed only for an object whose latest unfinished change, together
				// with every change whose ParentChange is that change, is in the ready-for-delete
				// status. An object with no such change cannot be deleted at all.
				AlfaDataSet changesDS = ObjectChangeManager.GetNonCompletedChangesDS(Cntx, changeClassName, anInfo.Reference);
				if (changesDS != null && changesDS.Count > 0)
				{
					int lastChangeIndex = changesDS.Count - 1;
					string changeType = changesDS.GetString(lastChangeIndex, "ChangeType");
					AlfaReference changeRef = changesDS[lastChangeIndex].Reference;
					AlfaSql subChangesSql = new AlfaSql(changeClassName);
					subChangesSql.Where = "ParentChange contains '" + changeRef + "'";
					AlfaRefArray subChangesRefs = Cntx.GetDataSet(subChangesSql).GetRowsReferences();
					// The change itself is checked along with its sub-changes.
					subChangesRefs.Add(changeRef);
					for (int i = 0; i < subChangesRefs.Count; i++)
					{
						if (Cntx.GetStrValue(subChangesRefs[i], "Status") != objChangeDef.StatusReadyForDelete)
						{
							throw new AlfaSolutionException(msgChangeIsNotReadyForDelete);
						}
					}

				}
				else
				{
					throw new AlfaSolutionException(msgNoChangeDefined);
				}
				// The instance is deleted before the class-specific cleanup in OnDeleteObject
				// runs.
				base.OnDeleteInstance(anObject, anInfo);
				OnDeleteObject(anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Executes action
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The base runs first for every action. The cases below only add the
				// change-specific behaviour.
				base.OnExecuteAction(anObject, anInfo);
				switch (anInfo.Name)
				{
					case "MarkAsNewCreation":
						MarkAsNewCreation(anObject.GetSelection());
						break;
					case "MarkAsDeleted":
						MarkAsDeleted(anObject, anInfo);
						break;
					case "InitiateDeletion":
						InitiateDeletion(anObject, anInfo);
						break;
					case "CompleteChange":
						CompleteChange(anObject, anInfo);
						break;
					case "ResetChanges":
						ResetChanges(anObject, anInfo);
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// duplicates the current instance and opens it with the new name
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		/// <param name="aSrcRef"></param>
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
			try
			{
				// Only SpinOffNew adds change tracking to a duplicate. Other duplicates get just
				// the base behaviour, which has already run before the try block.
				if (anInfo.Name == "SpinOffNew")
				{
					if (anObject.GetSelection().Count == 0)
					{
						return;
					}
					SpinOffNew(aSrcRef, anInfo.Reference);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		/// <summary>
		/// Called before the navigate operation
		/// Adds extended relations
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Navigation to sub-assignments is redirected to the assignment generated by the
				// latest unfinished change. All three failure cases raise the same message.
				if (anInfo.Name == "ShowSubAssignments")
				{
					AlfaDataSet changesDS = ObjectChangeManager.GetNonCompletedChangesDS(Cntx, changeClassName, anInfo.Reference);
					if (changesDS == null || changesDS.Count == 0)
					{
						throw new AlfaSolutionException(SolTr.Translate("No details to change have been found"));
					}
					int lastChangeIndex = changesDS.Count - 1;
					// A change that is ready for deletion has no details to show, even when an
					// assignment exists.
					if (changesDS.GetString(lastChangeIndex, "Status") == objChangeDef.StatusReadyForDelete)
					{
						throw new AlfaSolutionException(SolTr.Translate("No details to change have been found"));
					}
					AlfaReference changeRef = changesDS[lastChangeIndex].Reference;
					AlfaReference genAsmt = Cntx.GetRefValue(changeRef, "GeneratedAssignment");
					if (genAsmt.IsEmpty)
					{
						throw new AlfaSolutionException(SolTr.Translate("No details to change have been found"));
					}
					// Replacing the reference makes the navigation open the generated assignment
					// instead of the selected object.
					anInfo.Reference = genAsmt;

				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Sets visisility item in menu
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="aBtnNamesStr"></param>
		/// <param name="bVisible"></param>
		protected virtual void SetVisibility(AlfaPresentationDataSet anObject, string aBtnNamesStr, bool bVisible)
		{
			// get the process menu button
			AlfaButton processBtn = anObject.Buttons.FindByName("Process");
			//1. if not exist
			if (processBtn == null)
			{
				// Without a Process menu button there is nothing to hide, and no error is raised.
				return;
			}
			//2. get string splitted array
			AlfaStrArray namesArray = new AlfaStrArray(aBtnNamesStr, ',');
			//3. if no items
			if (namesArray.Count == 0)
			{
				return;
			}
			//4. go through the names
			for (int i = 0; i < namesArray.Count; i++)
			{
				// The names are comma separated. Names that do not exist in the menu are skipped
				// silently.
				AlfaButton menuItem = processBtn.MenuItems.FindByName(namesArray[i]);
				if (menuItem != null)
				{
					menuItem.Visible = bVisible;
				}
			}
		}
		/// <summary>
		/// Set Change Class Name
		/// </summary>
		protected virtual void SetChangeClassName()
		{
			// This mapping must match the classes handled by the switches in MarkAsSpinOff,
			// SpinOffNew and OnDeleteObject.
			switch (vx.ClassName)
			{
				case "OrgaUnit":
					changeClassName = "OrganizationalChange";
					break;
				case "BusinessProcess":
					changeClassName = "BusinessProcessChange";
					break;
			}
		}

		/// <summary>
		/// Marks the selected units as New creation , it means, new objects that are just been created
		/// </summary>
		/// <param name="aRefs"></param>
		protected virtual void MarkAsNewCreation(AlfaRefArray aRefs)
		{
			//1. start transaction
			Cntx.ModelSource.StartInMemoryTransaction(true);
			// The success flag is set only after the whole loop has run. Any throw leaves it
			// false, so EndInMemoryTransaction discards the sub-types already written for earlier
			// refs.
			bool success = false;
			try
			{
				//2. handle one by one
				for (int i = 0; i < aRefs.Count; i++)
				{
					AlfaDataSet changesDS = ObjectChangeManager.GetActiveChangesDS(Cntx, changeClassName, aRefs[i]);
					if (changesDS != null && changesDS.Count > 0)
					{
						int lastChangeIndex = changesDS.Count - 1;
						// Only a New change whose sub-type is still empty can be marked. Anything
						// else is reported as not allowed, and an object with no active change
						// gets the unchanged message.
						if (changesDS.GetString(lastChangeIndex, "ChangeType") == objChangeDef.TypeNew)
						{
							//3. if already marked then inform user
							if (changesDS.GetString(lastChangeIndex, "ChangeSubType") != "")
							{
								throw new AlfaSolutionException(msgChangeNotAllowed);
							}
							//4. set the new change sub type
							AlfaReference changeRef = changesDS[lastChangeIndex].Reference;
							Cntx.GetInstanceForUpdate(changeRef);
							Cntx.PutValue(changeRef, "ChangeSubType", objChangeDef.SubTypeNewCreation);
						}
						else
						{
							throw new AlfaSolutionException(msgChangeNotAllowed);
						}
					}
					else
					{
						throw new AlfaSolutionException(msgChangeNotAllowedForUnchanged);
					}
				}
				success = true;
			}
			finally
			{
				// The in-memory transaction is closed on every path. Exceptions still propagate to
				// the caller's catch.
				Cntx.ModelSource.EndInMemoryTransaction(success, false);
			}
		}
		/// <summary>
		/// Marks the selected units as deleted, it means that they
		/// will be removed
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void MarkAsDeleted(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			//1. selection is a must
			AlfaRefArray refs = anObject.GetSelection();
			// With an empty selection the method returns before any transaction is started.
			if (refs.Count == 0)
			{
				return;
			}
			//2. set transaction
			Cntx.ModelSource.StartInMemoryTransaction(true);
			bool success = false;
			try
			{
				//3. for each ref
				for (int i = 0; i < refs.Count; i++)
				{
					AlfaReference selectedRef = refs[i];
					AlfaDataSet changesDS = ObjectChangeManager.GetNonCompletedChangesDS(Cntx, changeClassName, selectedRef);
					if (changesDS != null && changesDS.Count > 0)
					{
						int lastChangeIndex = changesDS.Count - 1;
						// This is the Vanishing counterpart of MarkAsNewCreation. It fills only an
						// empty sub-type of a non-completed vanishing change, with Deletion.
						if (changesDS.GetString(lastChangeIndex, "ChangeType") == objChangeDef.TypeVanishing)
						{
							//4. check if already has a sub-style set
							if (changesDS.GetString(lastChangeIndex, "ChangeSubType") != "")
							{
								throw new AlfaSolutionException(msgChangeNotAllowed);
							}
							AlfaReference changeRef = changesDS[lastChangeIndex].Reference;
							Cntx.GetInstanceForUpdate(changeRef);
							Cntx.PutValue(changeRef, "ChangeSubType", objChangeDef.SubTypeDeletion);
						}
						else
						{
							throw new AlfaSolutionException(msgChangeNotAllowed);
						}
					}
					else
					{
						throw new AlfaSolutionException(msgChangeNotAllowedForUnchanged);
					}
				}
				success = true;
			}
			catch (Exception ex)
			{
				// The error is recorded on ErrorState and success stays false, so the transaction
				// is ended without committing.
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.ModelSource.EndInMemoryTransaction(success, false);
			}
		}
		/// <summary>
		/// Adds the existing child to aBaseRef
		/// </summary>
		/// <param name="aBaseRef"></param>
		/// <param name="aRefToAdd"></param>
		protected virtual void AddExisting(AlfaReference aBaseRef, AlfaReference aRefToAdd)
		{
			//0. First check that we are to not create upper loop
			AlfaRefArray refs = Cntx.GetAllObjectsRecursive(aBaseRef, "BelongsTo");
			// If the object to add is already above the base in the BelongsTo chain, making it a
			// child would close a cycle.
			if (refs.Contains(aRefToAdd))
			{
				throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy."));
			}
			//1. performs change for OrgaUnit
			Cntx.StartTransaction();
			bool success = false;
			try
			{
				//2. first check the active change is open, then we are to not create new change
				AlfaReference activeChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, aRefToAdd);
				if (!activeChange.IsEmpty)
				{
					throw new AlfaSolutionException(msgChangeNotAllowed);
				}
				//3. create change for the new object
				AlfaReference parentRef = Cntx.GetRefValue(aRefToAdd, "BelongsTo");
				ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, aRefToAdd, parentRef, AlfaReference.Empty, objChangeDef.TypeChanging, objChangeDef.SubTypeParentChanged);
				// When the base has the same class, the object is reparented under it. Otherwise
				// only the old parent link is removed.
				if (aBaseRef.ClassId == aRefToAdd.ClassId)
				{
					Cntx.AddRelation(aRefToAdd, "BelongsTo", aBaseRef);
				}
				else
				{
					Cntx.RemoveRelation(aRefToAdd, "BelongsTo", parentRef);
				}
				success = true;
			}
			finally
			{
				Cntx.EndTransaction(success);
			}
		}
		/// <summary>
		/// Changed parent of selected elements
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void ChangeParent(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			AlfaRefArray selRefs = anObject.GetSelection();
			if (selRefs.Count == 0)
			{
				return;
			}
			Cntx.StartTransaction();
			bool success = false;
			try
			{
				// This return happens inside the try, so the finally still ends the transaction,
				// with success false.
				if (anInfo.Reference.IsEmpty)
				{
					return;
				}
				//0. First check that we are to not create upper loop
				for (int i = 0; i < selRefs.Count; i++)
				{
					// If the target is among the descendants of a selected object, reparenting would
					// create a cycle.
					if (Cntx.GetAllObjectsRecursive(selRefs[i], "ConsistsOf").Contains(anInfo.Reference))
					{
						throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy."));
					}
					AlfaReference ch = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, selRefs[i]);
					if (!ch.IsEmpty)
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
				}
				// The target parent must not be the subject of an active change either.
				AlfaReference activeChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, anInfo.Reference);
				if (!activeChange.IsEmpty)
				{
					throw new AlfaSolutionException(msgChangeNotAllowed);
				}
				// The first selected object's parent is recorded as the old parent for every
				// selected object.
				AlfaReference oldRef = Cntx.GetRefValue(selRefs[0], "BelongsTo");
				//1. create change and change relation
				for (int i = 0; i < selRefs.Count; i++)
				{
					ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, selRefs[i], oldRef, AlfaReference.Empty, objChangeDef.TypeChanging, objChangeDef.SubTypeParentChanged);
					Cntx.AddRelation(selRefs[i], "BelongsTo", anInfo.Reference);
				}
				success = true;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.EndTransaction(success);
			}
		}
		/// <summary>
		///Resets tchange parent
		/// </summary>
		/// <param name="aSrcRef"></param>
		/// <param name="aParentRef"></param>
		/// <param name="anAffectedRef"></param>
		/// <param name="aChangeRef"></param>
		protected virtual void ResetChangeParent(AlfaReference aSrcRef, AlfaReference aParentRef, AlfaReference anAffectedRef, AlfaReference aChangeRef)
		{
			// On reset the new parent link is dropped and the recorded previous parent, if any, is
			// restored. The change record is deleted last.
			Cntx.RemoveRelation(aSrcRef, "BelongsTo", aParentRef);
			if (!anAffectedRef.IsEmpty)
			{
				Cntx.AddRelation(aSrcRef, "BelongsTo", anAffectedRef);
			}
			Cntx.DeleteInstance(aChangeRef);
		}
		/// <summary>
		/// Change : Marks as the selected unit as the merger = copletely new group
		///  for new one create change element
		///  for other updated element in the previous one
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void MarkAsMerger(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			//1. selection is a must
			AlfaRefArray refs = anObject.GetSelection();
			if (refs.Count == 0)
			{
				return;
			}

			// Only the first selected object becomes the merger, and anInfo.Reference becomes the
			// merged object.
			AlfaReference selectedRef = refs[0];
			AlfaReference aOtherRef = anInfo.Reference;
			//2. set transaction
			Cntx.StartTransaction();
			bool success = false;
			try
			{
				string lastChangeSubType = "";
				AlfaReference lastActiveChangeRef = AlfaReference.Empty;
				AlfaDataSet changesDS = ObjectChangeManager.GetActiveChangesDS(Cntx, changeClassName, selectedRef);
				if (changesDS != null && changesDS.Count > 0)
				{
					int lastChangeIndex = changesDS.Count - 1;
					// The merger must already carry a New change, whose sub-type is either empty
					// or already Merger.
					if (changesDS.GetString(lastChangeIndex, "ChangeType") != objChangeDef.TypeNew)
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
					lastChangeSubType = changesDS.GetString(lastChangeIndex, "ChangeSubType");
					// an already set sub type must be the merger
					if (lastChangeSubType != "")
					{
						if (lastChangeSubType != objChangeDef.SubTypeMerger)
						{
							throw new AlfaSolutionException(msgChangeNotAllowed);
						}
					}
					lastActiveChangeRef = changesDS[lastChangeIndex].Reference;
				}
				else
				{
					throw new AlfaSolutionException(msgChangeNotAllowedForUnchanged);
				}
				// The object being merged must have no active change of its own.
				AlfaReference otherLastChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, aOtherRef);
				if (!otherLastChange.IsEmpty)
				{
					throw new AlfaSolutionException(msgChangeNotAllowed);
				}
				if (!lastActiveChangeRef.IsEmpty)
				{
					if (lastChangeSubType != objChangeDef.SubTypeMerger) // set the change type
					{
						Cntx.GetInstanceForUpdate(lastActiveChangeRef);
						Cntx.PutValue(lastActiveChangeRef, "ChangeSubType", objChangeDef.SubTypeMerger);
					}
				}
				else
				{
					// This is not reached in practice, because an object without an active change
					// has already been rejected above.
					lastActiveChangeRef = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, selectedRef, selectedRef, objChangeDef.TypeChanging, objChangeDef.SubTypeMerger);
				}
				// create the other unit change, it is kind of vanishing one 
				AlfaReference otherChangeRef = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, aOtherRef, selectedRef, selectedRef, objChangeDef.TypeVanishing, objChangeDef.SubTypeMerged);
				// set the change relation
				Cntx.AddRelation(otherChangeRef, "ParentChange", lastActiveChangeRef);
				success = true;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.EndTransaction(success);
			}
		}
		/// <summary>
		/// Merges instances
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void MergeWith(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			//0. start transaction
			Cntx.StartTransaction();
			bool success = false;
			AlfaReference aDestRef = anInfo.Reference;
			try
			{
				// Both returns fall inside the try, so the finally ends the transaction, with
				// success false.
				if (aDestRef.IsEmpty)
				{
					return;
				}
				AlfaRefArray refs = anObject.GetSelection();
				if (refs.Count == 0)
				{
					return;
				}

				string lastChangeSubType = "";
				// The destination may already be a merger or a new creation. Any other active
				// change on it blocks the merge.
				AlfaReference lastActiveChangeRef = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, aDestRef);
				if (!lastActiveChangeRef.IsEmpty)
				{
					lastChangeSubType = Cntx.GetStrValue(lastActiveChangeRef, "ChangeSubType");
					if (lastChangeSubType != objChangeDef.SubTypeMerger && lastChangeSubType != objChangeDef.SubTypeNewCreation)
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
				}
				for (int i = 0; i < refs.Count; i++)
				{
					AlfaReference actChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, refs[i]);
					if (!actChange.IsEmpty)
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
				}
				//2. create change objects and their relation
				if (lastActiveChangeRef.IsEmpty)
				{
					lastActiveChangeRef = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, aDestRef, aDestRef, objChangeDef.TypeChanging, objChangeDef.SubTypeMerger);
				}
				else
				{
					// A new creation does not take the Merger sub-type itself. A separate
					// New/Merger change is created as its sub-change, and the merged objects hang
					// beneath that one.
					if (lastChangeSubType == objChangeDef.SubTypeNewCreation)
					{
						AlfaReference parentChange = lastActiveChangeRef;
						lastActiveChangeRef = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, aDestRef, aDestRef, objChangeDef.TypeNew, objChangeDef.SubTypeMerger);
						Cntx.AddRelation(lastActiveChangeRef, "ParentChange", parentChange);
					}
				}
				for (int i = 0; i < refs.Count; i++)
				{
					AlfaReference sourceRef = refs[i];
					// If the destination is part of the selection, it is skipped, so it never
					// receives a vanishing change pointing at itself.
					if (!sourceRef.Equals(aDestRef))
					{
						AlfaReference mergedChangeRef = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, sourceRef, aDestRef, aDestRef, objChangeDef.TypeVanishing, objChangeDef.SubTypeMerged);
						Cntx.AddRelation(mergedChangeRef, "ParentChange", lastActiveChangeRef);
					}

				}
				success = true;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.EndTransaction(success);
			}
		}
		/// <summary>
		/// Absorbs batch of organization 
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void MarkAsAbsorbed(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			//1. performs change for selected elements
			AlfaRefArray refs = anObject.GetSelection();
			// The selection is read twice. The validation loop uses refs and the creation loop
			// uses selRefs, indexed by the same counter.
			if (refs.Count == 0)
			{
				return;
			}

			AlfaReference otherRef = anInfo.Reference;
			AlfaRefArray selRefs = anObject.GetSelection();
			if (selRefs.Count == 0)
			{
				return;
			}
			Cntx.StartTransaction();
			bool success = false;
			try
			{
				//1. First check that the destination is not yet changed
				AlfaReference otherChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, otherRef);
				string changeSubType = "";
				if (!otherChange.IsEmpty)
				{
					string changeType = Cntx.GetStrValue(otherChange, "ChangeType");
					changeSubType = Cntx.GetStrValue(otherChange, "ChangeSubType");
					// Only a destination that is already a merger, or one with no active change,
					// may absorb.
					if (changeSubType != objChangeDef.SubTypeMerger)
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
				}
				//2. iterate selected elements to absorb one by one
				for (int i = 0; i < refs.Count; i++)
				{
					//3. Get the last change and check that it's absorbed change
					AlfaReference sourceChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, refs[i]);
					if (sourceChange.IsEmpty)
					{
						throw new AlfaSolutionException(msgChangeNotAllowedForUnchanged);
					}
					if (Cntx.GetStrValue(sourceChange, "ChangeType") != objChangeDef.TypeVanishing)
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
					if (Cntx.GetStrValue(sourceChange, "ChangeSubType") != "")
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
				}
				//4. The performes are OK we can create the changes for selected ones
				//5. create change object for the otherSg, if required
				if (!otherChange.IsEmpty)
				{
					if (changeSubType != objChangeDef.SubTypeMerger)
					{
						Cntx.GetInstanceForUpdate(otherChange);
						Cntx.PutValue(otherChange, "ChangeSubType", objChangeDef.SubTypeMerger); ;
					}
				}
				else
				{
					otherChange = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, otherRef, otherRef, objChangeDef.TypeChanging, objChangeDef.SubTypeMerger);
				}
				//6. iterate through all and create relations for them
				for (int i = 0; i < refs.Count; i++)
				{
					AlfaReference sourceRef = selRefs[i];
					// The destination is skipped if it is itself selected.
					if (!sourceRef.Equals(otherRef))
					{
						AlfaReference mergedChangeRef = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, sourceRef, otherRef, otherRef, objChangeDef.TypeVanishing, objChangeDef.SubTypeMerged);
						Cntx.AddRelation(mergedChangeRef, "ParentChange", otherChange);
					}
				}
				success = true;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.EndTransaction(success);
			}
		}
		/// <summary>
		/// Less complex function of Absorb 
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void Absorb(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			//1. selection is a must
			AlfaRefArray refs = anObject.GetSelection();
			if (refs.Count == 0)
			{
				return;
			}

			AlfaReference selectedRef = refs[0];
			AlfaReference absorbedRef = anInfo.Reference;
			// An object cannot absorb itself.
			if (selectedRef.Equals(absorbedRef))
			{
				return;
			}
			//2. set transaction
			Cntx.StartTransaction();
			bool success = false;
			try
			{
				string lastChangeSubType = "";
				AlfaReference lastActiveChangeRef = AlfaReference.Empty;
				AlfaDataSet changesDS = ObjectChangeManager.GetActiveChangesDS(Cntx, changeClassName, selectedRef);
				if (changesDS != null && changesDS.Count > 0)
				{
					int lastChangeIndex = changesDS.Count - 1;
					lastActiveChangeRef = changesDS[lastChangeIndex].Reference;
					string lastChangeType = changesDS.GetString(lastChangeIndex, "ChangeType");
					lastChangeSubType = changesDS.GetString(lastChangeIndex, "ChangeSubType");
					// only a merger or a new creation may absorb
					if (lastChangeSubType != objChangeDef.SubTypeMerger && lastChangeSubType != objChangeDef.SubTypeNewCreation)
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
				}
				// The absorbed object must not be the subject of any active change.
				AlfaReference otherLastChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, absorbedRef);
				if (!otherLastChange.IsEmpty)
				{
					throw new AlfaSolutionException(msgChangeNotAllowed);
				}
				if (!lastActiveChangeRef.IsEmpty)
				{
					Cntx.GetInstanceForUpdate(lastActiveChangeRef); // set the change type
					Cntx.PutValue(lastActiveChangeRef, "ChangeSubType", objChangeDef.SubTypeMerger);
				}
				else
				{
					lastActiveChangeRef = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, selectedRef, selectedRef, objChangeDef.TypeChanging, objChangeDef.SubTypeMerger); ;
				}
				// create the other unit change, it is kind of vanishing one 
				AlfaReference otherChangeRef = ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, absorbedRef, selectedRef, selectedRef, objChangeDef.TypeVanishing, objChangeDef.SubTypeMerged);
				// set the change relation
				Cntx.AddRelation(otherChangeRef, "ParentChange", lastActiveChangeRef);
				success = true;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.EndTransaction(success);
			}
		}
		/// <summary>
		/// Marks a new object as spun off from another one
		/// </summary>
		/// <param name="toRef"></param>
		/// <param name="fromRef"></param>
		protected virtual void MarkAsSpinOff(AlfaReference toRef, AlfaReference fromRef)
		{
			//2. set transaction
			Cntx.ModelSource.StartInMemoryTransaction(true);
			bool success = false;
			try
			{
				// The target must be a fresh New change with an empty sub-type. The spin-off is
				// recorded as a sub-change of it, and its source is linked as AffectedObject.
				AlfaReference lastChangeRef = ObjectChangeManager.GetLastNonCompletedChange(Cntx, changeClassName, toRef);
				if (!lastChangeRef.IsEmpty)
				{
					string changeType = Cntx.GetStrValue(lastChangeRef, "ChangeType");
					if (changeType == objChangeDef.TypeNew)
					{
						string lastChangeSubType = Cntx.GetStrValue(lastChangeRef, "ChangeSubType");
						if (lastChangeSubType != "")
						{
							throw new AlfaSolutionException(msgChangeNotAllowed);
						}
						// The name is saved before copying and written back afterwards, so the
						// spun-off object keeps its own name after the source's data is copied in.
						string name = Cntx.GetStrValue(toRef, "Name");
						switch (vx.ClassName)
						{
							case "OrgaUnit":
								string otherRelsStr = "ShortName,Description,Contact";
								OrgaUnitManager.CopyOrganization(Cntx, fromRef, toRef, false, otherRelsStr);
								break;
							case "BusinessProcess":
								BusinessProcessManager.CopyProcess(Cntx, fromRef, toRef, false, true, true);
								break;
						}
						// The responsible user is taken from the source's parent, not from the
						// source itself.
						AlfaReference parentRef = Cntx.GetRefValue(fromRef, "BelongsTo");
						AlfaReference respReference = Cntx.GetRefValue(parentRef, "ResponsibleUser");
						Cntx.PutValue(toRef, "ResponsibleUser", respReference);
						Cntx.PutValue(toRef, "Name", name);
						lastChangeRef = ObjectChangeManager.CreateChangeSubChange(Cntx, changeClassName, lastChangeRef, objChangeDef.SubTypeSpinOff);
						Cntx.AddRelation(lastChangeRef, "AffectedObject", fromRef);
					}
					else
					{
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
				}
				else
				{
					throw new AlfaSolutionException(msgChangeNotAllowedForUnchanged);
				}
				success = true;
			}
			finally
			{
				Cntx.ModelSource.EndInMemoryTransaction(success, false);
			}

		}
		/// <summary>
		/// Creates organization spun off
		/// </summary>
		/// <param name="aSrcRef"></param>
		/// <param name="aTargetRef"></param>
		protected virtual void SpinOffNew(AlfaReference aSrcRef, AlfaReference aTargetRef)
		{
			//1. performs change for OrgaUnit
			AlfaReference activeChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, aSrcRef);
			// The source of a spin-off must not be the subject of an active change.
			if (!activeChange.IsEmpty)
			{
				throw new AlfaSolutionException(msgChangeNotAllowed);
			}
			string relsStr;
			switch (vx.ClassName)
			{
				case "OrgaUnit":
					relsStr = "ShortName,Description,Contact";
					OrgaUnitManager.CopyOrganization(Cntx, aSrcRef, aTargetRef, false, relsStr);
					break;
				case "BusinessProcess":
					BusinessProcessManager.CopyProcess(Cntx, aSrcRef, aTargetRef, false, true, true);
					break;
			}
			AlfaReference parentRef = Cntx.GetRefValue(aSrcRef, "BelongsTo");
			AlfaReference respReference = Cntx.GetRefValue(parentRef, "ResponsibleUser");
			Cntx.PutValue(aTargetRef, "ResponsibleUser", respReference);
			// The new object records its source and the source's parent in a New/SpinOff change.
			ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, aTargetRef, aSrcRef, parentRef, objChangeDef.TypeNew, objChangeDef.SubTypeSpinOff);
		}
		/// <summary>
		/// Initiates deletion to selected instances
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void InitiateDeletion(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			//1. selection is a must
			AlfaRefArray refs = anObject.GetSelection();
			if (refs.Count == 0)
			{
				return;
			}
			//2. set transaction
			Cntx.ModelSource.StartInMemoryTransaction(true);
			bool success = false;
			try
			{
				for (int i = 0; i < refs.Count; i++)
				{
					AlfaReference selectedRef = refs[i];
					AlfaReference activeChange = ObjectChangeManager.GetLastNonCompletedChange(Cntx, changeClassName, selectedRef);
					if (!activeChange.IsEmpty)
					{
						// An object already waiting for deletion gets a specific message. Any
						// other non-completed change blocks deletion with the general one.
						if (Cntx.GetStrValue(activeChange, "Status") == objChangeDef.StatusReadyForDelete)
						{
							throw new AlfaSolutionException(msgInitiateDelByReadyForDel);
						}
						throw new AlfaSolutionException(msgChangeNotAllowed);
					}
					AlfaReference parentRef = Cntx.GetRefValue(selectedRef, "BelongsTo");
					// All selected objects are marked within one in-memory transaction. A failure
					// on any of them discards the marks already made for the others.
					ObjectChangeManager.CreateObjectChange(Cntx, changeClassName, selectedRef, parentRef, objChangeDef.TypeVanishing, objChangeDef.SubTypeDeletion);
				}
				success = true;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.ModelSource.EndInMemoryTransaction(success, false);
			}
		}
		/// <summary>
		/// Completes the current change proccess and all its lasting sub-changes
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void CompleteChange(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// Only the latest non-completed change and its direct sub-changes are completed.
			AlfaReference lastChangeRef = ObjectChangeManager.GetLastNonCompletedChange(Cntx, changeClassName, anInfo.Reference);
			if (lastChangeRef.IsEmpty)
			{
				throw new AlfaSolutionException(msgNoActiveChangesDefined);
			}
			Cntx.StartTransaction();
			bool success = false;
			try
			{
				//set the last change state to complete , and other sub changes to complete as well
				AlfaSql subChangesSql = new AlfaSql(changeClassName);
				subChangesSql.Where = "ParentChange contains '" + lastChangeRef + "'";
				AlfaRefArray subChangesRefs = Cntx.GetDataSet(subChangesSql).GetRowsReferences();
				subChangesRefs.Add(lastChangeRef);
				for (int i = 0; i < subChangesRefs.Count; i++)
				{
					AlfaInstance chnageInst = Cntx.GetInstanceForUpdate(subChangesRefs[i]);
					if (chnageInst != null)
					{
						AlfaStrValue str = chnageInst.GetStrValue("ChangeType");
						// Vanishing changes end in ready-for-delete, which is the state
						// OnDeleteInstance requires. All other changes end as completed.
						if (str != null && str.Defined() && str.Datum == objChangeDef.TypeVanishing)
						{
							chnageInst.PutValue("Status", objChangeDef.StatusReadyForDelete);
						}
						else
						{
							chnageInst.PutValue("Status", objChangeDef.StatusCompleted);
						}
						// mark all assignments as completed
						AlfaReference assignmentRef = Cntx.GetRefValue(chnageInst, "GeneratedAssignment");
						if (!assignmentRef.IsEmpty)
						{
							// The closed status comes from the Assignment release-status
							// definition. If that definition is missing, the assignments receive
							// an empty status.
							AlfaReleaseStatusManager rsmgr = new AlfaReleaseStatusManager();
							rsmgr.Init(Cntx.ModelSource);
							AlfaReleaseStatusDef rsDef = rsmgr.GetReleaseStatusDef("Assignment");
							string closedStatus = "";
							if (rsDef != null)
							{
								closedStatus = rsDef.ClosedStatus;
							}

							AlfaRefArray allAssignmentsRefs = Cntx.GetAllObjectsRecursive(assignmentRef, "SubAssignments");
							// The generated assignment itself is added to its own recursive
							// sub-assignments, so the whole tree is closed.
							allAssignmentsRefs.Adjoin(assignmentRef);
							for (int j = 0; j < allAssignmentsRefs.Count; j++)
							{
								Cntx.GetInstanceForUpdate(allAssignmentsRefs[j]);
								Cntx.PutValue(allAssignmentsRefs[j], "Status", closedStatus);
							}
						}
					}
				}
				success = true;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.EndTransaction(success);
			}

		}
		/// <summary>
		/// Deletes a unit after the chnages 
		/// </summary>
		/// <param name="aRef"></param>
		protected virtual void OnDeleteObject(AlfaReference aRef)
		{
			switch (vx.ClassName)
			{
				case "OrgaUnit":
					OrgaUnitManager.OnDeleteOrganization(Cntx, aRef);
					break;
				case "BusinessProcess":
					BusinessProcessManager.OnDeleteProcess(Cntx, aRef);
					break;
			}
		}
		/// <summary>
		/// Reset the changes for the selected item instance
		/// </summary>
		/// <param name="anObject"></param>
		/// <param name="anInfo"></param>
		protected virtual void ResetChanges(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// A reset is refused once assignments have been generated, and sub-changes of a merge
			// cannot be reset on their own.
			AlfaReference lastChangeRef = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, anInfo.Reference);

			if (lastChangeRef.IsEmpty)
			{
				throw new AlfaSolutionException(msgNoActiveChangesDefined);
			}
			Cntx.StartTransaction();
			bool success = false;
			try
			{
				AlfaDataSet changesDs = Cntx.GetDataSet(lastChangeRef, "ChangeType,ChangeSubType,Status,GeneratedAssignment,SourceObject,ParentChange,AffectedObject", "");
				if (changesDs.Count == 0)
				{
					throw new AlfaSolutionException(msgNoActiveChangesDefined);
				}
				if (!changesDs.GetReference(0, "GeneratedAssignment").IsEmpty)
				{
					throw new AlfaSolutionException(msgResetNotAllowedAsmt);
				}
				string changeType = changesDs.GetString(0, "ChangeType");
				string changeSubType = changesDs.GetString(0, "ChangeSubType");
				AlfaReference newObject = changesDs.GetReference(0, "SourceObject");
				// For a spin-off or a new creation, the class-specific cleanup runs first, then
				// the change is deleted, then the object itself.
				if (changeSubType == objChangeDef.SubTypeSpinOff)
				{
					if (!newObject.IsEmpty)
					{
						OnDeleteObject(newObject);
						Cntx.DeleteInstance(lastChangeRef);
						Cntx.DeleteInstance(newObject);
					}
				}
				else if (changeType == objChangeDef.TypeNew && changeSubType == objChangeDef.SubTypeNewCreation)
				{
					if (!newObject.IsEmpty)
					{
						OnDeleteObject(newObject);
						Cntx.DeleteInstance(lastChangeRef);
						Cntx.DeleteInstance(newObject);
					}
				}
				else if (changeSubType == objChangeDef.SubTypeMerger)
				{
					// Deleting the merger change also removes the sub-changes that point to it
					// through ParentChange.
					AlfaSql subChangesSql = new AlfaSql(changeClassName);
					subChangesSql.Where = "ParentChange contains '" + lastChangeRef + "'";
					AlfaRefArray subChangesRefs = Cntx.GetDataSet(subChangesSql).GetRowsReferences();
					for (int i = 0; i < subChangesRefs.Count; i++)
					{
						Cntx.DeleteInstance(subChangesRefs[i]);
					}
					Cntx.DeleteInstance(lastChangeRef);
				}
				else if (changeType == objChangeDef.TypeVanishing && changeSubType == objChangeDef.SubTypeDeletion)
				{
					Cntx.DeleteInstance(lastChangeRef);
				}
				else if (changeSubType == objChangeDef.SubTypeMerged)
				{
					throw new AlfaSolutionException(msgResetChangeNotAllowedSubChange);
				}
				else if (changeSubType == objChangeDef.SubTypeParentChanged)
				{
					AlfaReference affectedObject = changesDs.GetReference(0, "AffectedObject");
					// SourceObject is the moved object, BaseReference is its current parent, and
					// AffectedObject is the parent to restore.
					ResetChangeParent(newObject, anObject.BaseReference, affectedObject, lastChangeRef);
				}
				else
				{
					// Any other change kind is left in place. Only the ParentChange check applies
					// to it.
					if (!changesDs.GetReference(0, "ParentChange").IsEmpty)
					{
						throw new AlfaSolutionException(msgResetChangeNotAllowedSubChange);
					}
				}
				success = true;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				Cntx.EndTransaction(success);
			}
		}
	}//cls
}//ns

// eof "ObjectChangesDataSet.cs"
