using System;
using System.Collections.Generic;
using System.Drawing;

using QuanoLix;

using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

/// <summary>
/// 					This is the main class for handling Domain Objects.
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class DOM_DomainObjects : ObjectRelationDataSet
{
	
	/// <summary>
	/// 					Defines the DomainManager object.
	/// </summary>
	private DomainManager mngr;

	/// <summary>
	/// 					Initializes a new instance of the DOM_DomainObjects class.
	/// </summary>
	public DOM_DomainObjects()
	{
	}

	/// <summary>
	/// 					This event occurs for PresentationObjectHandler object when the
	/// 					PresentationObject object of the object type PresentationObjectHandler is created.
	/// </summary>
	/// <param name="anObject">
	/// 					A PresentationObject object of the object
	/// 					type PresentationObjectHandler which is created.
	/// </param>
	[AlfaMethod("PresentationObjectHandler", "OnGetData")]
	public override void OnGetData(AlfaPresentationDataSet anObject)
	{
		try
		{
			// The manager is created on first use and then reused for later calls on this handler
			// instance.
			if (mngr == null)
			{
				mngr = new DomainManager(Cntx);
			}

			ReadDefinition(anObject);
			// The grid is emptied first, so if any later step throws, the caller sees no data set
			// rather than the previous domain's rows alongside the error.
			anObject.DataSet = null;

			ArtifactStereotype aSt = mngr.GetObjectStereotype(anObject.BaseReference);
			EnableButtons(anObject, aSt);

			string cls = vx.ClassName;

			AlfaStrArray showProperties = new AlfaStrArray(vx.GetClassShowProps(cls), ',');
			AlfaStrArray sortProperties = new AlfaStrArray(vx.GetClassSortProps(cls), ',');
			showProperties.AddPrefix(cls + ".");
			showProperties.Add("Domain.Name");

			// Add 'Version' columns for relevant object types
			AlfaStrArray versionProps = GetVersionProps(cls);
			showProperties.AddRange(versionProps);

			sortProperties.AddPrefix(cls + ".");

			AlfaSql sql = new AlfaSql(cls, showProperties.ToCommaString(), sortProperties.ToCommaString());
			sql.Join = "INNERJOIN Domain ON " + cls + ".Domain = Domain.REFSTR";
			sql.Where = cls + ".Domain CONTAINS '" + anObject.BaseReference + "'";
			AlfaDataSet primaryDataSet = Cntx.GetDataSet(sql);
			primaryDataSet.IsTree = true;
			if (primaryDataSet.Count > 0)
			{
				string assignedTitle = SolTr.Translate("Assigned");
				// The 'Assigned' header row is only built when the domain allows associations.
				// Otherwise the assigned objects stay a flat list with no group row.
				if (aSt != null && aSt.GetBoolProperty("AllowAssociatedObjects"))
				{
					RescanDataSet(primaryDataSet, assignedTitle, "Primary", cls, 1);
				}
			}

			// Look for associated objects
			if (aSt != null && aSt.GetBoolProperty("AllowAssociatedObjects"))
			{
				AlfaRefArray refs = mngr.GetAssociatedObjectsByClass(anObject.BaseReference, cls);
				// With no associated references the second query is skipped entirely, so the OR
				// clause below never ends up with no terms.
				if (refs.Count != 0)
				{
					sql = new AlfaSql(cls, showProperties.ToCommaString(), sortProperties.ToCommaString());
					// This is a left join, unlike the inner join of the first query, so an
					// associated object is still listed when its own domain does not resolve.
					sql.Join = "LEFTJOIN Domain ON " + cls + ".Domain = Domain.REFSTR";
					sql.Where = "(OR";
					for (int i = 0; i < refs.Count; i++)
					{
						// This adds one equality term per associated reference. For example, two
						// references give "(OR X.REFSTR = 'a' X.REFSTR = 'b')".
						sql.Where += " " + cls + ".REFSTR = '" + refs[i] + "'";
					}
					sql.Where += ")";

					AlfaDataSet secondaryDataSet = Cntx.GetDataSet(sql);
					if (secondaryDataSet.Count > 0)
					{
						string associatedTitle = SolTr.Translate("Associated");
						RescanDataSet(secondaryDataSet, associatedTitle, "Associated", cls, 2);
						// The second group is appended after the first, so 'Assigned' always comes
						// before 'Associated' in the tree.
						primaryDataSet.AddDataSet(secondaryDataSet, false);
						// The header font of the second group was created by the secondary data
						// set. It is handed over here so it stays with the merged set that is
						// actually shown.
						primaryDataSet.MoveDisposableFonts(secondaryDataSet);
					}
				}
			}

			// The sort columns are cleared here and rebuilt in the column loop below, using only
			// properties that are marked sortable.
			primaryDataSet.SortColumns.Clear();
			primaryDataSet.TreeInfoType = AlfaCore.DSTreeInfoType.RowId;

			// Join the columns for ClassName.Version with ClassName.Name
			if (primaryDataSet.Columns.Contains(cls + ".Version"))
			{
				// This merges the version into the name column. For example, Name "Billing" with
				// Version "2" shows as "Billing v.2".
				primaryDataSet.JoinColumns(cls + ".Name" + "," + cls + ".Version", cls + ".Name", " v.");
			}

			// Join the columns for ClassName.Version with ClassName.Name
			if (primaryDataSet.Columns.Contains(cls + ".Version"))
			{
				primaryDataSet.JoinColumns(cls + ".Name" + "," + cls + ".Version", cls + ".Name", " v.");
			}

			// Remove the column ClassName.LevelIDNum
			if (primaryDataSet.Columns.Contains(cls + ".LevelIDNum"))
			{
				// The numeric level column is dropped before the LevelID join, so only the textual
				// level ends up in front of the name.
				primaryDataSet.RemoveColumn(cls + ".LevelIDNum");
			}

			// Join the columns for ClassName.LevelID with ClassName.Name
			if (primaryDataSet.Columns.Contains(cls + ".LevelID"))
			{
				// This puts the level in front of the name. For example, LevelID "1.2" with Name
				// "Billing" shows as "1.2 Billing".
				primaryDataSet.JoinColumns(cls + ".LevelID" + "," + cls + ".Name", cls + ".Name", " ");
			}

			primaryDataSet.Info = new AlfaDataSetInfo();
			primaryDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
			primaryDataSet.Info.ShowRowNumbers = false;
			primaryDataSet.Info.TreeLevel = 2;

			for (int i = 0; i < primaryDataSet.Columns.Count; i++)
			{
				// Skip the 'Version' columns from having 'Sortable' property in the grid
				if(versionProps.Contains(primaryDataSet.Columns[i]))
				{
					continue;
				}

				// Column names have the form "Class.Property". For example, "Domain.Name" is split
				// into the class Domain and the property Name, so columns from the joined class
				// are resolved against that class.
				AlfaStrArray nameparts = new AlfaStrArray(primaryDataSet.Columns[i], '.');

				AlfaClass class_ = Cntx.FindClassByName(nameparts[0]);

				AlfaProperty prop = class_.GetProperty(nameparts[1]);

				if (prop != null)
				{
					if (prop.IsSortable)
					{
						primaryDataSet.SortColumns.Adjoin(primaryDataSet.Columns[i]);
					}

					String propertyCaption = Cntx.GetPropertyCaption(class_, prop, true);
					// Special case for the 'Domain.Name' column to be renamed to capture 'Primary Domain'.
					if(primaryDataSet.Columns[i] == "Domain.Name")
					{
						propertyCaption = SolTr.Translate("Primary Domain");
					}

					int propertyWidth = AlfaDataSet.GetDataSetColDefaultWidth(prop);
					primaryDataSet.Info.CreateColInfo(propertyCaption, i, propertyWidth);
				}
			}

			// Rows are expanded after the header rows were created with IsExpanded false, so both
			// groups open fully when shown.
			primaryDataSet.ExpandAllRows();
			CommonUtil.TranslateStereotype(Cntx, primaryDataSet, cls + ".Stereotype");
			
			ICTObjectVersionManager.SetCategoryForInterimOperations(primaryDataSet, cls);

			anObject.DataSet = primaryDataSet;
		}
		catch (Exception exc)
		{
			// Failures are reported through ErrorState instead of being thrown to the framework.
			// The same pattern is used in every handler in this class.
			anObject.ErrorState.Set(exc);
		}
	}
	
	/// <summary>
	/// 					Returns combination of class-name with 'Version' string, used for
	/// 					columns used in the grid view.
	/// </summary>
	/// <param name="aClassName">
	/// 					A String containing the name of the class to be queried under class 'Domain'.
	/// </param>
	private AlfaStrArray GetVersionProps(String aClassName)
	{
		AlfaStrArray props = new AlfaStrArray();
		// Only these three classes carry previous and next version links. Any other class gets an
		// empty list, so no extra columns are added.
		if(aClassName == "Application" || aClassName == "Component" || aClassName == "StandardPlatform")
		{
			props.Add(aClassName + ".PreviousVersion");
			props.Add(aClassName + ".NextVersion");
		}
		return props;
	}

	/// <summary>
	/// 					This method is used to rescan the AlfaDataSet object (ds) in order
	/// 					to show the separation of primary and associated objects.
	/// </summary>
	/// <remarks>
	/// 					It represents the help method for the methods OnGetData.
	/// </remarks>
	/// <param name="ds">
	/// 					A AlfaDataSet object which contains all the required information.
	/// </param>
	/// <param name="aRowCapt">
	/// 					A String object which represents the name of the
	/// 					row in the DataSet (i.e. caption of that same row).
	/// </param>
	/// <param name="aCategory">
	/// 					A String object which contains category of the primary and associated objects.
	/// </param>
	/// <param name="aClassName">
	/// 					A String object which represents the name of the class.
	/// </param>
	/// <param name="anId">
	/// 					An Integer object which represents the Id of the row
	/// 					(i.e. row which contains primary or associated objects).
	/// </param>
	private void RescanDataSet(AlfaDataSet ds, String aRowCapt, String aCategory, String aClassName, int anId)
	{
		AlfaDataSetRowArray rows = new AlfaDataSetRowArray(ds.Count);
		for (int i = 0; i < ds.Count; i++)
		{
			ds[i].Category = aCategory;
			rows.Add(ds[i]);
		}

		// Every row was copied into 'rows' before this clear. After the clear, the header becomes
		// row 0 and the original rows are put back as its children.
		ds.Rows.Clear();
		// Special case to handle a virtual data-row for the distinctive categories: 'Primary'
		// and 'Associated'.
		AlfaDataSetRow row = ds.AddEmptyRow();
		// The header row needs a reference that cannot match a real instance. It uses class id
		// 9999 and a negative id: -1 for the 'Primary' group and -2 for the 'Associated' group, so
		// the two headers also differ from each other.
		row.Reference = new AlfaReference(9999, -anId);
		row.RowInfo = new AlfaDataSetRowInfo(Color.Black);
		TextAttributes app = Cntx.ModelSource.GuiScheme.AppFont;
		row.RowInfo.Font = ds.GetFont(app.Name, app.Size, System.Drawing.FontStyle.Bold);
		row.IsExpanded = false;
		// Row 0 is the header that was just added, so the caption goes into its Name column. It is
		// the only row at the top level at this point.
		ds.PutValue(0, aClassName + ".Name", aRowCapt);
		row.AddRows(rows); // This adds the rows as children to the special row.
	}

	/// <summary>
	/// 					This event occurs for PresentationObjectHandler object when
	/// 					creating a new instance.
	/// </summary>
	/// <param name="anObject">
	/// 					A AlfaPresentationDataSet object which is data set for the action.
	/// </param>
	/// <param name="anInfo">
	/// 					A AlfaActionInfo object which represents the action that was executed.
	/// </param>
	[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
	public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{
		try
		{
			Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
		}
		catch (Exception exc)
		{
			anObject.ErrorState.Set(exc);
		}
	}

	/// <summary>
	/// 					This event occurs for PresentationObjectHandler object when
	/// 					duplicating instance.
	/// </summary>
	/// <param name="anObject">
	/// 					A AlfaPresentationDataSet object which is data set for the action.
	/// </param>
	/// <param name="anInfo">
	/// 					An AlfaActionInfo object which represents the action that was executed.
	/// </param>
	/// <param name="aSrcRef">
	/// 					An AlfaReference object which represents Object's method (action) reference.
	/// </param>
	[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
	public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
	{
		try
		{
			switch (anInfo.Name)
			{
				case "CreateVersion":
					// Each class check is independent. A class other than these three performs no
					// action, and no domain relation is added for it.
					if (anInfo.Instance.Class.Name.Equals("Application"))
					{
						ApplicationManager mngr_ = new ApplicationManager(Cntx);
						mngr_.CreateNewVersion(aSrcRef, anInfo.Reference);
						// The new version is created first and only then assigned to the viewed
						// domain. It therefore ends up in this domain even if its source belongs
						// to another.
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}

					if (anInfo.Instance.Class.Name.Equals("Component"))
					{
						ComponentManager mngr_ = new ComponentManager(Cntx);
						mngr_.CreateNewVersion(aSrcRef, anInfo.Reference);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}

					if (anInfo.Instance.Class.Name.Equals("StandardPlatform"))
					{
						StandardPlatformManager.CreateNewVersion(Cntx, aSrcRef, anInfo.Reference);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}
					break;

				case "CreateVariant":
					if (anInfo.Instance.Class.Name.Equals("Application"))
					{
						ApplicationManager mngr_ = new ApplicationManager(Cntx);
						// " Var" is passed as the suffix used for the variant.
						mngr_.CreateNewVariant(aSrcRef, anInfo.Reference, " Var");
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}
					break;

				case "CreateFromTechnopedia":
				case "CreateFromTechnopedia_HW":
					{
						AlfaInstance originalTechnopediaProduct = Cntx.GetInstance(aSrcRef);

						if (originalTechnopediaProduct == null)
						{
							// The copy needs the source product, so the action stops here if that
							// product no longer exists.
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						}

						ComponentManager mngr_ = new ComponentManager(Cntx);
						mngr_.CopyComponentFromVendorProduct(Cntx, anInfo.Instance, originalTechnopediaProduct);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}
					break;

				case "CreateNewVersionPredecessor":
					if (anInfo.Instance.Class.Name.Equals("Application"))
					{
						ApplicationManager mngr_ = new ApplicationManager(Cntx);
						mngr_.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}

					if (anInfo.Instance.Class.Name.Equals("Component"))
					{
						ComponentManager mngr_ = new ComponentManager(Cntx);
						mngr_.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}

					if (anInfo.Instance.Class.Name.Equals("StandardPlatform"))
					{
						StandardPlatformManager mngr_ = new StandardPlatformManager(Cntx);
						mngr_.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}
					break;

				case "CreateNewVersionSuccessor":
					if (anInfo.Instance.Class.Name.Equals("Application"))
					{
						ApplicationManager mngr_ = new ApplicationManager(Cntx);
						mngr_.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}

					if (anInfo.Instance.Class.Name.Equals("Component"))
					{
						ComponentManager mngr_ = new ComponentManager(Cntx);
						mngr_.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}

					if (anInfo.Instance.Class.Name.Equals("StandardPlatform"))
					{
						StandardPlatformManager mngr_ = new StandardPlatformManager(Cntx);
						mngr_.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}
					break;
			}
		}
		catch (Exception exc)
		{
			anObject.ErrorState.Set(exc);
		}
	}

	/// <summary>
	/// 					This event occurs for PresentationObjectHandler object when
	/// 					adding instance.
	/// </summary>
	/// <param name="anObject">
	/// 					A AlfaPresentationDataSet object which is data set for the action.
	/// </param>
	/// <param name="anInfo">
	/// 					An AlfaActionInfo object which represents the action that was executed.
	/// </param>
	[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
	public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{
		ArtifactStereotype aSt = mngr.GetObjectStereotype(anObject.BaseReference);

		// 'Add' with EnableAction set is only a check before the action runs. It either raises a
		// confirmation message or returns without changing any relation.
		if (anInfo.EnableAction && anInfo.Name == "Add")
		{
			AlfaClass cls = Cntx.FindClassByName(vx.ClassName);
			AlfaStrArray props = new AlfaStrArray(cls.Name + ".Name");
			if (cls.HasProperty("Version"))
			{
				props.Add(cls.Name + ".Version");
			}
			props.Add("Domain.Name");
			AlfaSql sql = new AlfaSql(cls.Name, props.ToCommaString(), props.ToCommaString());
			sql.Join = "INNERJOIN Domain ON " + cls.Name + ".Domain = Domain.REFSTR";
			// This selects the chosen objects whose domain is a different one. Objects that are
			// already in this domain never trigger the warning.
			sql.Where = "(AND Domain.REFSTR NOT LIKE '" + anObject.BaseReference + "' ";
			sql.Where += "(OR";
			for (int i = 0; i < anInfo.RefBlock.Count; i++)
			{
				sql.Where += " " + cls.Name + ".REFSTR = '" + anInfo.RefBlock[i] + "'";
			}
			sql.Where += "))";

			AlfaDataSet dataset = Cntx.GetDataSet(sql);
			if(dataset.Count > 0)
			{
				// Render the info in the warning message (3'rd pop-up) - while moving existing
				// object (instance)  from one domain to the other. The warning message lists out
				// the full names in the expected format of "'ClassName' 'Artifact' 'Version'"
				// e.g; Component Optical Line Termination 4 1.
				String formattedInstances = "";
				for(int i=0; i<dataset.Count; i++)
				{
					// Each line holds one object's reference image with its parts separated by
					// spaces, as in the example above.
					formattedInstances += dataset.GetRefImage(i, " ") + "\r\n";
				}
				String caption1 = SolTr.Translate("The following objects have already been assigned to other domains:");
				String caption2 = SolTr.Translate("Would you like to change the domain that they are assigned to?");
				// ActionEnableException carries the question to the user; it is not caught by the
				// try block further down.
				throw new ActionEnableException(caption1 + "\r\n" + formattedInstances + "\r\n" + caption2);
			}

			return;
		}

		try
		{
			switch (anInfo.Name)
			{
				case "MergeComponent":
				case "MergeVendorProduct":
					{
						AlfaRefArray selectedInstances = anObject.GetSelection();
						// Merging needs exactly one selected row. With none, or with several, the
						// action does nothing.
						if (selectedInstances.Count != 1)
						{
							return;
						}

						// The picked object is stored as the merge target, and the action's
						// reference is switched to the selected row.
						anObject.Globals["MergeWithObject"] = anInfo.Reference;
						anInfo.Reference = selectedInstances[0];
					}
					break;

				case "CreateVendorProductFromTechnopedia":
				case "CreateVendorProductFromTechnopedia_HW":
				case "CreateFromTechnopedia":
				case "CreateFromTechnopedia_HW":
					{
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}
					break;

				case "CreateNewVersionWithTechnopedia":
				case "CreateNewVersionWithTechnopedia_HW":
					{
						// This checks that the picked product still exists before a new version is
						// built from it.
						if (Cntx.GetInstance(anInfo.Reference) == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						}

						AlfaReference currComponent = ComponentManager.GetSelectedComponent(anObject);
						ComponentManager mngr_ = new ComponentManager(Cntx);
						AlfaInstance newInstance = mngr_.CreateNewVersionWithVendorProduct(currComponent, anInfo.Reference);
						// The action is redirected to the new version, so the domain relation and
						// any later handling apply to it rather than to the product.
						anInfo.Instance = newInstance;
						anInfo.Reference = newInstance.Reference;
						Cntx.AddRelation(anInfo.Reference, "Domain", anObject.BaseReference);
					}
					break;

				case "CreateAsCopy":
					{
						AlfaInstance originalArtifact = Cntx.GetInstance(anInfo.Reference);
						if (originalArtifact == null)
						{
							throw new AlfaSolutionException(SolTr.Translate("Selected object no longer exists."));
						}
						// Copying is refused when the domain stereotype does not permit the
						// source's class and stereotype.
						if (!aSt.IsArtifactAllowed(originalArtifact.ClassAndStereotypeName))
						{
							throw new AlfaSolutionException(string.Format(SolTr.Translate("The selected {0} cannot be copied due to the object class stereotype that it is based on."), AlfaCore.Tr.TranslateMM(originalArtifact.Class.Caption)));
						}

						AlfaInstance newInstance = null;
						switch (originalArtifact.Class.Name)
						{
							case "Application":
								newInstance = Cntx.CreateInstance("Application");
								ApplicationManager mngr_appl = new ApplicationManager(Cntx);
								mngr_appl.CreateApplicationAsCopy(originalArtifact, newInstance);
								break;

							case "Component":
								newInstance = Cntx.CreateInstance("Component");
								ComponentManager mngr_com = new ComponentManager(Cntx);
								mngr_com.CreateComponentAsCopy(originalArtifact, newInstance);
								break;

							case "StandardPlatform":
								newInstance = Cntx.CreateInstance("StandardPlatform");
								StandardPlatformManager.CreatePlatformAsCopy(Cntx, originalArtifact, newInstance);
								break;

							case "ICTObject":
								newInstance = Cntx.CreateInstance("ICTObject");
								ICTObjectManager.CreateICTObjectAsCopy(Cntx, originalArtifact, newInstance);
								break;
						}

						// A class outside the four handled above creates no instance, so the
						// action ends silently.
						if (newInstance == null)
						{
							return;
						}

						anInfo.Instance = newInstance;
						// The copy gets a "Copy of" name, version "1", an empty short name and the
						// viewed domain, whatever values it took from the source.
						newInstance.PutValue("Name", "Copy of " + Cntx.GetStrValue(originalArtifact, "Name"));
						newInstance.PutValue("Version", "1");
						newInstance.PutValue("ShortName", "");
						newInstance.PutValue("Domain", anObject.BaseReference);
					}
					break;

				case "Add":
				case "Associate":
					{
						string cls_name = vx.ClassName;
						AlfaSql sql = new AlfaSql(cls_name, "");
						sql.Join = "INNERJOIN Domain ON " + cls_name + ".Domain = Domain.REFSTR";
						sql.Where = cls_name + ".Domain CONTAINS '" + anObject.BaseReference + "'";
						AlfaDataSet priDs = Cntx.GetDataSet(sql);

						AlfaRefArray assocObjs = mngr.GetAssociatedObjectsByClass(anObject.BaseReference, "Application");
						AlfaInstRefArray instances = new AlfaInstRefArray(anInfo.RefBlock);
						Cntx.ModelSource.GetInstances(instances);
						instances.RemoveNullInstances();

						for (int i = 0; i < instances.Count; i++)
						{
							AlfaInstance inst = instances[i].Instance;

							// A single object that is not allowed aborts the whole loop. Objects
							// handled before it keep the relations already added.
							if (aSt != null && !aSt.IsArtifactAllowed(inst.ClassAndStereotypeName))
							{
								string message = string.Format(SolTr.Translate("Selected {0} cannot be assigned to the current domain."), AlfaCore.Tr.TranslateMM(inst.Class.Caption));
								if (anInfo.Name.Equals("Associate"))
								{
									message = string.Format(SolTr.Translate("Selected {0} cannot be associated with the current domain."), AlfaCore.Tr.TranslateMM(inst.Class.Caption));
								}
								throw new AlfaSolutionException(message);
							}

							AlfaReference instRef = inst.Reference;
							if (anInfo.Name == "Add")
							{
								// Objects that are already assigned to this domain are skipped, so
								// adding them again creates no duplicate relation.
								if (priDs.Rows.IndexOf(instRef) == -1)
								{
									// An association is removed before assigning, so the object
									// does not show in both groups.
									if (assocObjs.Contains(instRef))
									{
										Cntx.RemoveRelation(anObject.BaseReference, "AssociatedObjects", instRef);
									}
									Cntx.AddRelation(instRef, "Domain", anObject.BaseReference);
								}
							}
							else // anInfo.Name == "Associate"
							{
								// Already-assigned objects are not also associated, so an object
								// is never listed in both groups.
								if (priDs.Rows.IndexOf(instRef) == -1)
								{
									Cntx.AddRelation(anObject.BaseReference, "AssociatedObjects", instRef);
								}
							}
						}
					}
					break;
			}
		}
		catch (Exception exc)
		{
			anObject.ErrorState.Set(exc);
		}
	}

	/// <summary>
	/// 					This event occurs for PresentationObjectHandler object when detaching instance.
	/// </summary>
	/// <param name="anObject">
	/// 					A AlfaPresentationDataSet object which is data set for the action.
	/// </param>
	/// <param name="anInfo">
	/// 					An AlfaActionInfo object which represents the action that was executed.
	/// </param>
	[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
	public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{
		try
		{
			string cls_name = vx.ClassName;
			AlfaSql sql = new AlfaSql(cls_name, "");
			sql.Join = "INNERJOIN Domain ON " + cls_name + ".Domain = Domain.REFSTR";
			sql.Where = cls_name + ".Domain CONTAINS '" + anObject.BaseReference + "'";
			AlfaDataSet dataset = Cntx.GetDataSet(sql);

			// Detaching removes whichever link exists. It drops the domain assignment for an
			// assigned object and the association for any other object.
			if (dataset.Rows.IndexOf(anInfo.Reference) != -1)
			{
				Cntx.RemoveRelation(anInfo.Reference, "Domain", anObject.BaseReference);
			}
			else
			{
				Cntx.RemoveRelation(anObject.BaseReference, "AssociatedObjects", anInfo.Reference);
			}
		}
		catch (Exception exc)
		{
			anObject.ErrorState.Set(exc);
		}
	}

	/// <summary>
	/// 					This event occurs for PresentationObjectHandler object when executing action.
	/// </summary>
	/// <param name="anObject">
	/// 					A AlfaPresentationDataSet object which is data set for the action.
	/// </param>
	/// <param name="anInfo">
	/// 					A AlfaActionInfo object which represents the action that was executed.
	/// </param>
	[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
	public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{
		try
		{
		switch (anInfo.Name)
		{
			case "MoveToPrimary":
			{
				AlfaReference componentRef = anObject.BaseReference;

				string cls_name = vx.ClassName;
				AlfaSql sql = new AlfaSql(cls_name, cls_name + ".Name");
				sql.Join = "INNERJOIN Domain ON " + cls_name + ".Domain = Domain.REFSTR";
				sql.Where = cls_name + ".Domain CONTAINS '" + componentRef + "'"; 
				AlfaDataSet dataset = Cntx.GetDataSet(sql);
				AlfaRefArray assocObjs = mngr.GetAssociatedObjectsByClass(anObject.BaseReference, cls_name);
				AlfaRefArray selectedObjs = anObject.GetSelection();

				for (int i = 0; i < selectedObjs.Count; i++)
				{
					AlfaReference selectedObjRef = selectedObjs[i];
					// Only objects that are associated and not yet assigned are moved. Any other
					// selection is ignored without an error.
					if (dataset.Rows.IndexOf(selectedObjRef) == -1 && assocObjs.Contains(selectedObjRef))
					{
						// The assignment is added before the association is removed, so the object
						// is never linked to neither group.
						Cntx.AddRelation(selectedObjRef, "Domain", anObject.BaseReference);
						Cntx.RemoveRelation(componentRef, "AssociatedObjects", selectedObjRef);
					}
				}
				break;
			}
			case "MoveToSecondary":
			{
				AlfaReference componentRef = anObject.BaseReference;

				string cls_name = vx.ClassName;
				AlfaSql sql = new AlfaSql(cls_name, cls_name + ".Name");
				sql.Join = "INNERJOIN Domain ON " + cls_name + ".Domain = Domain.REFSTR";
				sql.Where = cls_name + ".Domain CONTAINS '" + componentRef + "'";
				AlfaDataSet dataset = Cntx.GetDataSet(sql);
				AlfaRefArray assocObjs = mngr.GetAssociatedObjectsByClass(anObject.BaseReference, cls_name);
				AlfaRefArray selectedObjs = anObject.GetSelection();

				for (int i = 0; i < selectedObjs.Count; i++)
				{
					AlfaReference selectedObjRef = selectedObjs[i];
					// Only objects that are assigned and not yet associated are moved. The
					// association is added before the assignment is dropped.
					if (dataset.Rows.IndexOf(selectedObjRef) != -1 && !assocObjs.Contains(selectedObjRef))
					{
						Cntx.AddRelation(anObject.BaseReference, "AssociatedObjects", selectedObjRef);
						Cntx.RemoveRelation(selectedObjRef, "Domain", anObject.BaseReference);
					}
				}
				break;
			}
			default:
				base.OnExecuteAction(anObject, anInfo);
				break;
		}
		}
		catch (Exception exc)
		{
			anObject.ErrorState.Set(exc);
		}
	}

	/// <summary>
	/// 					This event occurs for PresentationObjectHandler object when getting the selector.
	/// </summary>
	/// <param name="anObject">
	/// 					A AlfaPresentationDataSet object which is data set for the action.
	/// </param>
	/// <param name="anInfo">
	/// 					A AlfaActionInfo object which represents the action that was executed.
	/// </param>
	[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
	public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{
		try
		{
			AlfaButton termButton = anInfo.Button;

			switch (termButton.Name)
			{
				case "CreateNewVersionWithTechnopedia":
				case "CreateNewVersionWithTechnopedia_HW":
					{
						AlfaReference currComponent = ComponentManager.GetSelectedComponent(anObject);
						AlfaInstance instance = Cntx.GetInstance(currComponent);
						ComponentManager mngr_ = new ComponentManager(Cntx);
						// This checks the selected component's next version before the selector
						// opens.
						mngr_.CheckNextVersion(instance);
					}
					break;

				default:
					base.OnGetSelector(anObject, anInfo);
					break;
			}
		}
		catch (Exception exc)
		{
			anObject.ErrorState.Set(exc);
		}
	}
	
	/// <summary>
	/// 					Controls activation of various buttons.
	/// </summary>
	/// <param name="anObject">
	/// 					A AlfaPresentationObject object to gets the button to control.
	/// </param>
	/// <param name="aSt">
	/// 					An ArtifactStereotype object containing relevant properties.
	/// </param>
	protected virtual void EnableButtons(AlfaPresentationObject anObject, ArtifactStereotype aSt)
	{
		// Without a stereotype or a view definition the buttons keep their current captions and
		// visibility.
		if (aSt == null)
		{
			return;
		}

		if (vx == null)
		{
			return;
		}

		AlfaButton butt = null;

		bool allowAssocObjs = aSt.GetBoolProperty("AllowAssociatedObjects");
		bool canCreate = false;
		bool canDomainHoldClass = false;

		AlfaStrArray captToApply = new AlfaStrArray();
		AlfaStrArray captTranslated = new AlfaStrArray();

		// Domains like 'LAN' has been made non-creatable (from UI) - hence the following block is introduced
		// to diable the top menu buttons: New, Create New Version
		// (in line with what was implemented for subsystems/processes)
		if (aSt.GetStrArrayProperty("CreateClasses").Contains(vx.ClassName))
		{
			canDomainHoldClass = true;
		}

		for (int i = 0; i < aSt.AllowedArifacts.Count; ++i)
		{
			// Entries have the form "Class" or "Class:Stereotype". Class names that cannot be
			// found are skipped.
			AlfaStrArray words = new AlfaStrArray(aSt.AllowedArifacts[i], ':');
			AlfaClass allowedClass = Cntx.FindClassByName(words[0]);
			if (allowedClass == null)
			{
				continue;
			}
			if (allowedClass.Name.Equals(vx.ClassName))
			{
				canCreate = true;
				if (words.Count == 2)
				{
					// A stereotype is applied to buttons only when the class has one by that name.
					// A class without stereotypes falls back to the class caption.
					if (allowedClass.HasStereotypes)
					{
						AlfaStereotype stereotype = allowedClass.Stereotypes.Find(words[1]);
						if (stereotype != null)
						{
							captToApply.Adjoin(words[1]);
							captTranslated.Adjoin(AlfaCore.Tr.TranslateMM(stereotype.Caption));
						}
					}
					else
					{
						captTranslated.Adjoin(AlfaCore.Tr.TranslateMM(allowedClass.Caption));
					}
				}
				else
				{
					captTranslated.Adjoin(AlfaCore.Tr.TranslateMM(allowedClass.Caption));
				}
			}
		}

		// button 'Create/hide' from context.
		ComponentManager.CheckTechnopediaButtons(Cntx, anObject, (canDomainHoldClass && canCreate));

		TechnopediaManager manager = null;
		AlfaButton hostButton = null;
		hostButton = anObject.FindButtonByName("CreateVendorProductFromTechnopedia");
		// The manager is created only when one of the two buttons exists, and it is then shared by
		// both.
		if (hostButton != null)
		{
			if (manager == null)
			{
				manager = new TechnopediaManager(Cntx);
			}
			// This can only hide a button that is currently visible. It never reveals a button
			// that was hidden before.
			if (hostButton.Visible)
			{
				hostButton.Visible = manager.IsActive && (canDomainHoldClass && canCreate);
			}
		}

		hostButton = anObject.FindButtonByName("CreateVendorProductFromTechnopedia_HW");
		if (hostButton != null)
		{
			if (manager == null)
			{
				manager = new TechnopediaManager(Cntx);
			}
			if (hostButton.Visible)
			{
				hostButton.Visible = manager.IsActive && (canDomainHoldClass && canCreate);
			}
		}

		// This button 'Create <Object name>'
		// is for system-/process- views of 'Application(s)', 'Component(s)'.
		butt = anObject.FindButtonByName("CreateObject");
		if (butt != null)
		{
			// Captions join all allowed types with "/". For example, two stereotypes give "Create
			// New A/B...".
			butt.Caption = string.Format(SolTr.Translate("Create New {0}..."), captTranslated.ToString("/"));
			butt.Visible = canDomainHoldClass && canCreate;
			butt.Stereotypes.Set(captToApply);
		}

		// This button should be accessed from the top -menu "New -> Create New Version"
		// Context Menu of 'Applications(s)'/'Component(s)'
		butt = anObject.FindButtonByName("CreateVersion");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Create New Version of Selected {0}..."), captTranslated.ToString("/"));
			butt.Visible = canDomainHoldClass && canCreate;
		}

		// This button should be accessed from the top -menu "New -> Create an Interim Version -> with Predecessor"
		// Context Menu of 'Applications(s)'/'Component(s)'
		butt = anObject.FindButtonByName("CreateNewVersionPredecessor");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Create an Interim Version with Predecessor {0}..."), captTranslated.ToString("/"));
			butt.Visible = canDomainHoldClass && canCreate;
		}

		// This button should be accessed from the top -menu "New -> Create an Interim Version -> with Successor"
		// Context Menu of 'Applications(s)'/'Component(s)'
		butt = anObject.FindButtonByName("CreateNewVersionSuccessor");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Create an Interim Version with Successor {0}..."), captTranslated.ToString("/"));
			butt.Visible = canDomainHoldClass && canCreate;
		}

		// This button should be accessed from the top -menu "New -> Create New Variant"
		// Context Menu of 'Applications(s)'/'Component(s)'
		butt = anObject.FindButtonByName("CreateVariant");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Create New Variant of {0}..."), captTranslated.ToString("/"));
			butt.Visible = canDomainHoldClass && canCreate;
		}

		// Context Menu of all artifac views
		butt = anObject.FindButtonByName("CreateAsCopy");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Create New {0} as Copy of..."), captTranslated.ToString("/"));
			butt.Visible = canDomainHoldClass && canCreate;
		}

		// Hide 'Delete' from UI Context for class-domains like LAN which are non-creatable
		butt = anObject.FindButtonByName("Delete");
		if (butt != null)
		{
			butt.Visible = canDomainHoldClass && canCreate;
		}

		// Hide 'Edit' from UI Context for class-domains like LAN which are non-creatable
		// Edit is hence disabled only for this type of domains..
		butt = anObject.FindButtonByName("Edit");
		if (butt != null)
		{
			butt.Visible = canDomainHoldClass && canCreate;
		}

		// Button from Context 'Domain View' - it is shown while expanding the node say 'Application'
		// Context Menu of artifac views.
		butt = anObject.FindButtonByName("Add");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Add Existing {0} to {1}..."), captTranslated.ToString("/"), AlfaCore.Tr.TranslateMM(aSt.Caption));
			butt.Stereotypes.Set(captToApply);
			// 'Add' depends only on the class being allowed, not on CreateClasses, so existing
			// objects can still be added to domains that cannot create them.
			butt.Visible = canCreate;
		}

		// Button from Context 'Domain View' - it is shown while expanding the node say 'Application'
		// Context Menu of artifac views.
		butt = anObject.FindButtonByName("Associate");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Associate Existing {0} with {1}..."), captTranslated.ToString("/"), AlfaCore.Tr.TranslateMM(aSt.Caption));
			butt.Stereotypes.Set(captToApply);
			// Association buttons also require AllowAssociatedObjects on the domain stereotype.
			butt.Visible = canCreate && allowAssocObjs;
		}

		// Button from Context 'Domain View' - it is shown while expanding the node say 'Application'
		// Context Menu of artifac views.
		butt = anObject.FindButtonByName("MoveToPrimary");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Move Selected {0} to Primary Objects"), captTranslated.ToString("/"));
			butt.Visible = canCreate && allowAssocObjs;
		}

		// Button from Context 'Domain View' - it is shown while expanding the node say 'Application'
		// Context Menu of artifac views.
		butt = anObject.FindButtonByName("MoveToSecondary");
		if (butt != null)
		{
			butt.Caption = string.Format(SolTr.Translate("Move Selected {0} to Associated Objects"), captTranslated.ToString("/"));
			butt.Visible = canCreate && allowAssocObjs;
		}

		// Top menu 'New' button
		butt = anObject.FindButtonByName("&New");
		if (butt != null)
		{
			bool hasItems = false;
			for (int i = 0; i < butt.MenuItems.Count; i++)
			{
				// Separators, whose caption is "-", do not count as items. A menu that holds only
				// separators is hidden.
				if (butt.MenuItems[i].Visible && !butt.MenuItems[i].Caption.Equals("-"))
				{
					hasItems = true;
					break;
				}
			}
			// Make 'New' menu go for domains like 'Lan' that have the property: 'Creatable=""'
			// Means disable 'New' menu if no children items are present
			butt.Visible = hasItems;
		}
	}
}
