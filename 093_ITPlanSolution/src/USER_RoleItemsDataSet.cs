/*
 * Lists the Role records whose Responsible relation matches the person in BaseReference, limited
 * to objects of the class named by the context's "ClassName" value, and lets the user reassign or
 * delete those roles. OnGetData sends business-support classes to
 * CreateRolesBusinessSupportsDataSet and handles every other class inline. Both paths query Role
 * joined with RoleType, the target class and Person, then add display columns and translated
 * captions. OnBeforeNavigate points navigation at the Role.Object of the first selected row.
 * OnAddInstance rewrites the Responsible relation of selected or all rows and denormalizes each
 * role, while OnExecuteAction deletes selected or all roles after the base handler has run.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass ("PresentationObjectHandler")]
	public class USER_RoleItemsDataSet : ObjectRelationDataSet
	{
		/// <summary>
		/// Constructs ROLE Roles Data Set
		/// </summary>
		public USER_RoleItemsDataSet ()
		 : base ()
		{
			this.bAllowClipboard = false;
		}

		[AlfaMethod ("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{
				// DataSet is cleared first, so an early return or an exception leaves the view
				// without rows rather than with data from an earlier call.
				this.ReadDefinition (anObject);
				anObject.DataSet = null;

				AlfaDataSet resultDataSet = null;

				string refClassName = Cntx.GetStrValue (anObject.ContextReference, "ClassName");
				// Without a class name nothing can be joined; returning here leaves DataSet null
				// and also skips the button-disabling step at the end.
				if (refClassName == "")
					return;

				string ShowProps = vx.GetClassShowProps (refClassName);
				string SortProps = vx.GetClassShowProps (refClassName);
				string PersShowProps = vx.GetClassShowProps ("Person");
				AlfaReference aRef = anObject.BaseReference;

				// Business Support
				if (refClassName == "BusinessSupport" ||
					refClassName == "TacticalBusinessSupport" ||
					refClassName == "StrategicBusinessSupport" ||
					refClassName == "SolutionBusinessSupport" ||
					refClassName == "StrategicBusinessSupport")
				{
					// Business-support classes get a separate builder that adds an "Object"
					// caption column in front and fills AuthorizedAccess from the responsible
					// person instead of a ResponsibleUser join.
					resultDataSet = this.CreateRolesBusinessSupportsDataSet (refClassName,
																			ShowProps,
																			SortProps,
																			PersShowProps,
																			aRef);
				}
				// other
				else
				{
					// Each property is qualified with its class so that it matches the joined
					// column names, e.g. "Name,Status" on class Application becomes
					// "Application.Name" and "Application.Status".
					AlfaStrArray aStrRefClassProp = new AlfaStrArray (ShowProps, ',');
					for (int i = 0; i < aStrRefClassProp.Count; i++)
							aStrRefClassProp [i] = refClassName + "." + aStrRefClassProp [i];

					AlfaStrArray aStrSortClassProp = new AlfaStrArray (SortProps, ',');
					for (int i = 0; i < aStrSortClassProp.Count; i++)
						aStrSortClassProp [i] = refClassName + "." + aStrSortClassProp [i];

					AlfaStrArray aPersClassProp = new AlfaStrArray (PersShowProps, ',');
					for (int i = 0; i < aPersClassProp.Count; i++)
					{
						aPersClassProp [i] = "Person." + aPersClassProp [i];
						aStrRefClassProp.Adjoin (aPersClassProp [i]);
					}

					// Role.Object must stay in the select list because OnBeforeNavigate reads it
					// to find the navigation target.
					aStrRefClassProp.Adjoin ("RoleType.Name");
					aStrRefClassProp.Adjoin ("Role.Object");

					// add responsible user fields
					AlfaClass refClass = Cntx.ModelSource.FindClassByName (refClassName);
					bool hasResponsibleUserProp = false;
					// A class that FindClassByName cannot resolve is treated as having no
					// ResponsibleUser property, so the P1 join is left out.
					if (refClass != null)
						hasResponsibleUserProp = refClass.GlobalProperties.Find ("ResponsibleUser") != null;
					if (hasResponsibleUserProp)
					{
						aStrRefClassProp.Adjoin ("P1.Name");
						aStrRefClassProp.Adjoin ("P1.FirstName");
					}

					AlfaSql sql = new AlfaSql ("Role", aStrRefClassProp.ToCommaString (), aStrSortClassProp.ToCommaString ());
					sql.Join = "InnerJoin RoleType ON Role.RoleType = RoleType.RefStr ";
					// The inner joins drop any role whose RoleType, target object or Person row is
					// missing; the optional P1 join below is a left join, so roles whose object
					// has no responsible user are kept.
					sql.Join += "InnerJoin " + refClassName + " ON " + refClassName + ".REFSTR = Role.Object ";
					sql.Join += "InnerJoin Person ON Role.Responsible = Person.RefStr ";
					if (hasResponsibleUserProp)
						sql.Join += "LeftJoin Person AS P1 ON " + refClassName + ".ResponsibleUser = P1.RefStr ";
					sql.Where = "Role.Responsible CONTAINS '" + aRef + "'";

					resultDataSet = this.Cntx.GetDataSet (sql);

					// add always the columns so that the masks can be created properly
					if (!hasResponsibleUserProp)
					{
						// JoinColumns and RenameColumn below refer to the P1 columns by name, so
						// they must exist even when the query did not select them.
						resultDataSet.AddColumn ("P1.Name", AlfaValueType.String, true);
						resultDataSet.AddColumn ("P1.FirstName", AlfaValueType.String, true);
					}

					// Every row matches the same responsible person, so that person's display text
					// is read once here and copied into each row below.
					AlfaDataSet pObject = Cntx.GetDataSet (aRef, PersShowProps, "");
					string responsiblePersonNames = "";
					if (pObject != null && pObject.Count > 0)
					{
						responsiblePersonNames = pObject.GetCombinedString (0, PersShowProps, " ");
					}

					// P1.Name and P1.FirstName are merged into P1.Name with a space between them,
					// and the result is then renamed to AuthorizedAccess.
					resultDataSet.JoinColumns ("P1.Name,P1.FirstName", "P1.Name", " ");
					resultDataSet.RenameColumn ("P1.Name", "AuthorizedAccess");
					resultDataSet.AddColumn ("RoleResponsible", AlfaValueType.String, false);
					for (int i = 0; i < resultDataSet.Count; i++)
					{
						resultDataSet.GetCombinedString (i, aPersClassProp.ToCommaString (), " ");
						resultDataSet.SetValue (i, "RoleResponsible", responsiblePersonNames);
					}

					// add column infos
					resultDataSet.Info = new AlfaDataSetInfo ();
					resultDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;

					int ix = resultDataSet.Columns.IndexOf ("RoleType.Name");
					if (ix != -1)
						resultDataSet.Info.CreateColInfo (SolTr.Translate ("Role Type"), ix);

					ix = resultDataSet.Columns.IndexOf ("RoleResponsible");
					if (ix != -1)
						resultDataSet.Info.CreateColInfo (SolTr.Translate ("Role Responsible"), ix);

					// Captions are paired by position: entry i of aStrRefClassProp belongs to
					// entry i of ShowProps. The tmp.Count > i check stops before the appended
					// Person, RoleType, Role and P1 entries, so those columns get no alias caption
					// here.
					AlfaStrArray tmp = new AlfaStrArray (ShowProps, ",");
					for (int i = 0; i < aStrRefClassProp.Count; i++)
					{
						string pName = aStrRefClassProp [i];
						int ix1 = resultDataSet.Columns.IndexOf (pName);
						if (ix1 != -1)
						{
							string aAlias = "";
							if (tmp.Count > i)
							{
								aAlias = vx.GetClassPropertyAlias (refClassName, tmp [i]);
								resultDataSet.Info.CreateColInfo (SolTr.Translate (aAlias), ix1);
							}
						}
					}
					ix = resultDataSet.Columns.IndexOf ("AuthorizedAccess");
					// Without a ResponsibleUser property the AuthorizedAccess column stays empty
					// and gets no caption.
					if (ix != -1 && hasResponsibleUserProp)
						resultDataSet.Info.CreateColInfo (SolTr.Translate ("Authorized Access"), ix);
				}

				// Sorting uses every column of the result in its current order.
				resultDataSet.SortColumns.Set (resultDataSet.Columns);
				anObject.DataSet = resultDataSet;

				// When there are no rows, every child of the EditMenuGroup button is disabled. The
				// group button itself is taken out of the list first so that it stays enabled.
				if (anObject.DataSet == null || anObject.DataSet.Count == 0)
				{
					AlfaButton aButton = anObject.FindButtonByName ("EditMenuGroup");
					if (aButton != null)
					{
						AlfaButtonArray list = new AlfaButtonArray ();
						aButton.GetAllChildren (list);
						list.Remove (aButton);
						for (int i = 0; i < list.Count; i++)
						{
							list [i].Enabled = false;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure is recorded on the presentation object rather than rethrown; DataSet
				// may still be null at this point.
				anObject.ErrorState.Set (e, AppError.Error);
			}
		}

		/// <summary>
		/// Builds the role list for business-support classes. Column 0 is an "Object" caption
		/// column and AuthorizedAccess is the last column, filled with the responsible person's
		/// display properties.
		/// </summary>
		protected AlfaDataSet CreateRolesBusinessSupportsDataSet (string aClassName,
																														string aShowProps,
																														string aSortProps,
																														string aPersShowProps,
																														AlfaReference aPersRef)
		{
			AlfaStrArray aStrRefClassProp = new AlfaStrArray (aShowProps, ',');
			for (int i = 0; i < aStrRefClassProp.Count; i++)
					aStrRefClassProp [i] = aClassName + "." + aStrRefClassProp [i];

			AlfaStrArray aStrSortClassProp = new AlfaStrArray (aSortProps, ',');
			for (int i = 0; i < aStrSortClassProp.Count; i++)
					aStrSortClassProp [i] = aClassName + "." + aStrSortClassProp [i];

			AlfaStrArray aPersClassProp = new AlfaStrArray (aPersShowProps, ',');
			for (int i = 0; i < aPersClassProp.Count; i++)
			{
				aPersClassProp [i] = "Person." + aPersClassProp [i];
				aStrRefClassProp.Adjoin (aPersClassProp [i]);
			}

			// RoleType.Name is not selected here, but the RoleType inner join below still drops
			// roles that have no role type.
			aStrRefClassProp.Adjoin ("Role.Object");
			AlfaSql sql = new AlfaSql ("Role", aStrRefClassProp.ToCommaString (), aStrSortClassProp.ToCommaString ());
			sql.Join = "InnerJoin RoleType ON Role.RoleType = RoleType.RefStr ";
			sql.Join += "InnerJoin " + aClassName + " ON " + aClassName + ".REFSTR = Role.Object ";
			sql.Join += "InnerJoin Person ON Role.Responsible = Person.RefStr ";
			sql.Where = "Role.Responsible CONTAINS '" + aPersRef + "'";
			AlfaDataSet resultDataSet = this.Cntx.GetDataSet (sql);

			// Captions for all referenced objects are fetched in a single call, before the Object
			// column is inserted.
			AlfaRefImageArray aImageRefs = BusinessSupportManager.GetBusinessSupportCaptions (Cntx, resultDataSet.GetColumnRefArray ("Role.Object"), aClassName);
			// Inserting at index 0 shifts every queried column by one; the later lookups go by
			// column name, so only the Object caption at index 0 depends on this position.
			resultDataSet.InsertColumn (0, "Object", AlfaValueType.String, false);
			resultDataSet.AddColumn ("AuthorizedAccess", AlfaValueType.String, false);

			// The index is captured right after AddColumn, while AuthorizedAccess is still the
			// last column.
			int AuthorizedAccess = resultDataSet.Columns.Count - 1;
			for (int j = 0; j < resultDataSet.Count; j++)
			{
				int k = aImageRefs.IndexOf (resultDataSet.GetReference (j, "Role.Object"));
				// A row whose object has no caption in aImageRefs keeps an empty Object value.
				if (k != -1)
				{
					resultDataSet.SetValue (j, "Object", aImageRefs [k].Image);
				}

				string AutorizedAccessUser = resultDataSet.GetCombinedString (j, aPersClassProp.ToCommaString (), " ");
				resultDataSet.SetValue (j, "AuthorizedAccess", AutorizedAccessUser);
			}

			aStrSortClassProp.Adjoin ("Object");
			aStrSortClassProp.Adjoin ("AuthorizedAccess");
			resultDataSet.SortColumns.Set (aStrSortClassProp);
			resultDataSet.Info = new AlfaDataSetInfo ();
			resultDataSet.Info.CreateColInfo (SolTr.Translate ("Object"), 0);
			// As in OnGetData, aliases are matched by position against aShowProps, so the appended
			// Person and Role.Object entries get no alias caption.
			AlfaStrArray tmp = new AlfaStrArray (aShowProps, ",");
			for (int i = 0; i < aStrRefClassProp.Count; i++)
			{
				string aMasterProperty = aStrRefClassProp [i];
				int aMACIXInt = resultDataSet.Columns.IndexOf (aMasterProperty);
				if (aMACIXInt != -1 && tmp.Count > i)
				{
					string aAlias = vx.GetClassPropertyAlias (aClassName, tmp [i]);
					resultDataSet.Info.CreateColInfo (SolTr.Translate (aAlias), aMACIXInt);
				}
			}
			resultDataSet.Info.CreateColInfo (SolTr.Translate ("Authorized Access"), AuthorizedAccess);

			return resultDataSet;
		}

		[AlfaMethod ("PresentationObjectHandler", "OnBeforeNavigate")]
		public virtual void OnBeforeNavigate (AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// With no selection, anInfo.Reference is left unchanged.
				if(((AlfaPresentationDataSet)anObject).DataSet.SelectedIndexes.Count == 0)
				{
					return;
				}
				int selIndex = ((AlfaPresentationDataSet)anObject).DataSet.SelectedIndexes[0];
				// Navigation goes to the object the role belongs to, not to the role row itself.
				anInfo.Reference = ((AlfaPresentationDataSet)anObject).DataSet.GetReference (selIndex, "Role.Object");
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set (e, AppError.Error);
			}
		}


		[AlfaMethod ("PresentationObjectHandler", "OnAddInstance")]
		public virtual void OnAddInstance (AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Substitutes the responsibility for all selected elements to
				// the selected person (anInfo.Reference)
				switch (anInfo.Name)
				{
				// Each selected role is fetched for update, given anInfo.Reference as its
				// Responsible relation, and then denormalized, in that order, before the next role
				// is handled.
				case "SubstituteResponsibility":
					{
						AlfaRefArray aRefs = anObject.DataSet.Selection;
						// Empty references are dropped; if none are left, nothing is changed.
						aRefs.RemoveEmpty ();
						if (aRefs.Count == 0)
							return;

						for (int i = 0; i < aRefs.Count; i++)
						{
							AlfaReference aRoleRef = aRefs [i];
							Cntx.GetInstanceForUpdate (aRoleRef);
							Cntx.AddRelation (aRoleRef, "Responsible", anInfo.Reference);
							RoleManager.DenormalizeRole (Cntx, aRoleRef);
						}

						return;
					}
				case "SubstituteAllResponsibilities":
					{
						if (anObject.DataSet == null || anObject.DataSet.Count == 0)
							return;
						for (int i = 0; i < anObject.DataSet.Count; i++)
						{
							// Rows without a reference are skipped; all other rows are handled the
							// same way as in SubstituteResponsibility.
							AlfaReference aRole = anObject.DataSet [i].Reference;
							if (aRole.IsEmpty)
								continue;

							Cntx.GetInstanceForUpdate (aRole);
							Cntx.AddRelation (aRole, "Responsible", anInfo.Reference);
							RoleManager.DenormalizeRole (Cntx, aRole);
						}
						return;
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set (e, AppError.Error);
			}
		}

		[AlfaMethod ("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string refClassName = Cntx.GetStrValue (anObject.ContextReference, "ClassName");
				// The field is set before the base handler runs, so any use of it there sees the
				// class of the current page.
				this.configurableClasses = refClassName;

				// The base handler runs for every action, including the two handled below.
				base.OnExecuteAction (anObject, anInfo);

				switch (anInfo.Name)
				{
				case "RemoveResponsibility":
					{
						AlfaRefArray aRefs = anObject.GetSelection ();
						aRefs.RemoveEmpty ();
						if (aRefs.Count == 0)
							return;

						for (int i = 0; i < aRefs.Count; i++)
						{
							// The row references are role instances, so this deletes the roles and
							// leaves the referenced objects in place.
							Cntx.DeleteInstance (aRefs [i]);
						}
						return;
					}
				case "RemoveAllResponsibilities":
					{
						AlfaDataSet aDataSet = ((AlfaPresentationDataSet)anObject).DataSet;
						if (aDataSet == null || aDataSet.Count == 0)
							return;

						// Works on all rows of the loaded data set, regardless of the current
						// selection.
						AlfaRefArray aRefs = aDataSet.GetRowsReferences ();
						if (aRefs.Count == 0)
							return;

						for (int i = 0; i < aRefs.Count; i++)
						{
							Cntx.DeleteInstance (aRefs [i]);
						}
						return;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set (ex, AppError.Error);
			}
		}
	}
}
