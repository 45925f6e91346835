/*
 * Builds and edits a matrix view of a "Domain" admin desktop. ReadDesktopXObjects loads the
 * desktop's domains into xObjects, one per column, and loads their stereotype names into
 * xStereotypes at the same indexes. OnGetPresentationData fills row 0 with those domains and rows
 * 1 and 2 with their Primary and Associated elements from GetDesktopElements, using a layout
 * picked by the current dimension. OnMoveItem turns a drag of one item into changes of the
 * "Domain", "AssociatedObjects" or "ConsistsOf" relations. MoveObjects does the same for every
 * element of a column. Both rely on the iStartCol value left by the latest OnGetPresentationData
 * to map matrix columns back to xObjects.
 */
using System.Collections;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	//##############################################################################
	[AlfaClass("ViewHandler")]
	public class DOM_AdminDesktop_ViewHandler : BaseAdminDesktop_ViewHandler
	{
		/// <summary>
		/// Stereotype name of each desktop domain, kept index-aligned with xObjects because both
		/// are appended together in ReadDesktopXObjects and read with the same loop index.
		/// </summary>
		private AlfaStrArray xStereotypes = new AlfaStrArray();

		/// <summary>
		/// Count of leading label columns: 1 in the default layout, 0 for FunctionalModule and
		/// DomainStructure. OnMoveItem subtracts it from a matrix column to index xObjects; with
		/// iStartCol 1, column 3 maps to xObjects[2].
		/// </summary>
		private int iStartCol = 1;

		//##########################################################################
		//## Constructor
		//##########################################################################
		
		public DOM_AdminDesktop_ViewHandler()
			: base()
		{
			// Used in the WHERE clause of ReadDesktopXObjects so that only rows of this desktop
			// type are read.
			desktopType = "Domain";
		}


		#region Events

		//## Accessible events #####################################################
		
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public override void OnGetPresentationData(AlfaMatrix anObject)
		{
			try
			{
				// The "AddObjects" button gets its selectors from the selector definition, but
				// only when the button exists and the definition is not empty.
				AlfaButton mobBtn = anObject.FindButtonByName("AddObjects");
				if (mobBtn != null)
				{
					string mstrObjectSelector = GetSelectorDefName();
					if (mstrObjectSelector != "")
					{
						// A definition "X:Y" keeps the whole string as ObjectSelector and builds
						// "SlimStandardSelector:Y" as InplaceSelector. A definition with no colon
						// uses the same string for both. Any other part count leaves the button
						// unchanged.
						var mobDefArray2 = new AlfaStrArray(mstrObjectSelector, ':');
						if (mobDefArray2.Count == 2)
						{
							string mstrSelector = "SlimStandardSelector:" + mobDefArray2[1];
							mobBtn.ObjectSelector = mstrObjectSelector;
							mobBtn.InplaceSelector = mstrSelector;
						}
						else if (mobDefArray2.Count == 1)
						{
							mobBtn.ObjectSelector = mstrObjectSelector;
							mobBtn.InplaceSelector = mstrObjectSelector;
						}
					}
				}

				// The instance is read before the domains. When no desktop is defined, the matrix
				// is returned with no size or items set.
				ReadDesktopInstance();
				ReadDesktopXObjects();
				if (IsDesktopDefined() == false) return;

				var mobManager = new DomainManager(Cntx);
				AlfaMatrixItem mobActiveItem = null;
				// The default layout reserves column 0 for the "Primary" and "Associated" captions
				// in rows 1 and 2. The two structural dimensions have no caption column. With 4
				// domains the default layout is 5 wide and the others are 4 wide, both 3 high.
				switch (dimension)
				{
					case "FunctionalModule":
					case "DomainStructure":
						iStartCol = 0;
						anObject.MatrixSize = new Size(xObjects.Count + iStartCol, 3);
						bUseViewSettings = false;
						break;
					default:
						iStartCol = 1;
						bUseViewSettings = true;
						anObject.MatrixSize = new Size(xObjects.Count + iStartCol, 3);
						mobActiveItem = anObject.CreateItem(1, 0, SolTr.Translate("Primary"));
						mobActiveItem = anObject.CreateItem(2, 0, SolTr.Translate("Associated"));
						break;
				}

				// One table is shared by every SetItemAttributes call in this pass.
				var mobElementComments = new Hashtable();
				for (int i = 0; i < xObjects.Count; i++)
				{
					AlfaRefImage mobXObj = xObjects[i];
					string mstrStereotype = xStereotypes[i];
					// If any stereotype name cannot be found, the build stops with an error
					// caption. Columns already filled stay, and the fixed columns, buttons and
					// view settings are not applied.
					var mobStereotype = mobManager.Stereotypes.Find(mstrStereotype, true);
					if (mobStereotype == null)
					{
						anObject.CaptionBarString = SolTr.Translate("The domain stereotype does not exist.");
						anObject.CaptionBarType = CaptionBarType.Error;
						return;
					}
					mobActiveItem = anObject.CreateItem(0, i + iStartCol, mobXObj);
					mobActiveItem.Category = "TopObject";
					SetItemAttributes(mobActiveItem, mobElementComments);

					// The stereotype's AllowAssociatedObjects flag is passed on, so the element
					// query can include or leave out associated objects.
					AlfaDataSet mobElement2DL = GetDesktopElements(mobXObj.Reference, dimension, mobStereotype.GetBoolProperty("AllowAssociatedObjects"));
					switch (dimension)
					{
						case "FunctionalModule":
						case "DomainStructure":
							// In these dimensions every element goes into row 2, whatever its
							// category. Column i equals i + iStartCol here because iStartCol is 0.
							if (AlfaDataSet.IsNullOrEmpty(mobElement2DL) == false)
								for (int j = 0; j < mobElement2DL.Count; j++)
								{
									var mobRefImage = mobElement2DL.GetRefImage(j, "");
									mobActiveItem = anObject.CreateItem(2, i, mobRefImage);
									mobActiveItem.CanDrag = true;
									SetItemAttributes(mobActiveItem, mobElementComments);
								}
							break;
						default:
							// A domain whose stereotype forbids associated objects gets a
							// non-draggable "Not available" placeholder in row 2, marked
							// "DropNotAvailable". IsDropAvailable later reads this mark to refuse
							// drops on that cell.
							if (mobStereotype.GetBoolProperty("AllowAssociatedObjects") == false)
							{
								mobActiveItem = anObject.CreateItem(2, i + iStartCol, SolTr.Translate("Not available"));
								mobActiveItem.Picture = "Warning";
								mobActiveItem.Category = "DropNotAvailable";
								mobActiveItem.BColor = Color.LightGray;
								mobActiveItem.BorderColor = Color.Silver;
								mobActiveItem.CanDrag = false;
							}

							if (AlfaDataSet.IsNullOrEmpty(mobElement2DL) == false)
							{
								for (int j = 0; j < mobElement2DL.Count; j++)
								{
									string mstrCategory = mobElement2DL[j].Category;
									var mobRefImage = mobElement2DL.GetRefImage(j, " ");
									int miStackOrder = 1;
									// Elements are stacked by category: "Primary" goes to row 1
									// and anything else to row 2. Non-primary elements are skipped
									// when associated objects are disallowed, so the placeholder
									// stays the only item in that cell.
									if (mstrCategory != "Primary")
									{
										miStackOrder = 2;
										if (mobStereotype.GetBoolProperty("AllowAssociatedObjects") == false) continue;
									}
									mobActiveItem = anObject.CreateItem(miStackOrder, i + iStartCol, mobRefImage);
									mobActiveItem.CanDrag = true;
									// Sets a picture only when the dataset has an "Icon" column.
									if (mobElement2DL.GetColIndex("Icon") != -1) mobActiveItem.Picture = mobElement2DL.GetString(j, "Icon");
									SetItemAttributes(mobActiveItem, mobElementComments);
								}
							}
							break;
					}
				}
				// Freezes exactly the caption column in the default layout, and no column
				// otherwise.
				anObject.FixedColCount = iStartCol;
				SetButtons(anObject);

				// Stored view settings are applied only in the default layout.
				if (bUseViewSettings) ApplyViewSettings(anObject);
				SetObjectViewMode(anObject);

			}
			catch (System.Exception mobEx)
			{
				// Failures are recorded in the matrix error state instead of being thrown to the
				// caller.
				anObject.ErrorState.Set(mobEx, AppError.Error);
			}
		}

		/// <summary>
		/// anInfo gives the dragged item's cell and Reference, and the drop info gives the target
		/// cell. miPrimaryColumn holds the source row and miSecondaryColumn the target row.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
		public override void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				var mobDropInfo = (AlfaActionDropInfo)anInfo.Argument;
				int miPrimaryColumn = anInfo.Row;
				int miSecondaryColumn = mobDropInfo.Row;
				// Row 0 holds the domain headers themselves, so dragging from it is refused.
				if (miPrimaryColumn == 0) 
					throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
				// A drop back onto the same cell is refused.
				if((mobDropInfo.Column == anInfo.Column && mobDropInfo.Row == anInfo.Row)) 
					throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));

				var manager = new DomainManager(Cntx);

				int miSrcColumn = anInfo.Column;
				int miTargetColumn = mobDropInfo.Column;

				// Both columns are mapped to their domains through iStartCol.
				AlfaReference mobSrcObj = xObjects[miSrcColumn - iStartCol].Reference;
				AlfaReference mobTargetObj = xObjects[miTargetColumn - iStartCol].Reference;
				switch (dimension)
				{
					// In FunctionalModule the item's Domain relation moves from the source domain
					// to the target domain, whatever the rows.
					case "FunctionalModule":
						Cntx.RemoveRelation(anInfo.Reference,"Domain", mobSrcObj);
						Cntx.AddRelation(anInfo.Reference, "Domain", mobTargetObj);
						return;
					case "DomainStructure":
						// Refuses the drop when the dragged domain is reached from the target by
						// following BelongsTo recursively. Adding it would make the hierarchy
						// cyclic.
						var mobLoop = Cntx.GetAllObjectsRecursive(mobTargetObj, "BelongsTo");
						if (mobLoop.Contains(anInfo.Reference))
							throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the domain model hierarchy. Please select a subordinate domain."));

						// With stereotypes in use, the target's stereotype must list the dragged
						// domain's stereotype among its sub-stereotypes.
						if (manager.HasStereotypes)
						{
							var mobTargetStereotype = Cntx.GetStrValue(mobTargetObj, "Stereotype");
							var mobInsertStereotype = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
							var mobSubStereotypeNames = manager.GetSubStereotypeNames(mobTargetStereotype);
							if (mobSubStereotypeNames.Contains(mobInsertStereotype) == false)
								throw new AlfaSolutionException(SolTr.Translate("A domain of this stereotype cannot be added to the selected domain."));
						}
						// Object can have relationship ConsistsOf with more than once Object
						Cntx.AddRelation(mobTargetObj, "ConsistsOf", anInfo.Reference);
						return;
					default:
						// A drop onto a cell that holds only the "Not available" placeholder is
						// refused.
						if (!IsDropAvailable(anObject, miSecondaryColumn, miTargetColumn))
							throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
						break;
				}

				string mstrElementRelation = "AssociatedObjects";
				// Within the same column the item only switches between Primary (row 1) and
				// Associated (row 2), and the Copy flag is ignored. Since a drop on the same cell
				// was refused earlier, only the 1→2 and 2→1 cases reach this point.
				if (mobTargetObj.Equals(mobSrcObj))
				{
					if (miPrimaryColumn == 1 && miSecondaryColumn == 2)
					{
						Cntx.RemoveRelation(anInfo.Reference, "Domain", mobTargetObj);
						Cntx.AddRelation(mobTargetObj, mstrElementRelation, anInfo.Reference);
					}
					if (miPrimaryColumn == 2 && miSecondaryColumn == 1)
					{
						Cntx.RemoveRelation(mobTargetObj, mstrElementRelation, anInfo.Reference);
						Cntx.AddRelation(anInfo.Reference, "Domain", mobTargetObj);
					}

					return;
				}

				{
					// Duplicates are checked against the items now shown in the target column's
					// rows 1 and 2, not against a new query.
					var mobTargetObjects = GetCellObjects(anObject, 1, miTargetColumn);
					var mobTargetObjects2 = GetCellObjects(anObject, 2, miTargetColumn);
					if (mobTargetObjects.Contains(anInfo.Reference))
						throw new AlfaSolutionException(SolTr.Translate("The object has already been included as a primary object in the target domain."));
					if (mobTargetObjects2.Contains(anInfo.Reference))
						throw new AlfaSolutionException(SolTr.Translate("The object has already been included as an associated object in the target domain."));
				}
				
				// Across columns the source relation is removed unless Copy is set, except for
				// 1→1, which always moves. For example, a Primary item copied into another
				// column's Associated row keeps its Domain relation and also gains
				// AssociatedObjects from the target.
				if (miPrimaryColumn == 1 && miSecondaryColumn == 1)
				{
					Cntx.RemoveRelation(anInfo.Reference,"Domain", mobSrcObj);
					Cntx.AddRelation(anInfo.Reference,"Domain", mobTargetObj);
				}
				if (miPrimaryColumn == 1 && miSecondaryColumn == 2)
				{
					if (mobDropInfo.Copy == false) Cntx.RemoveRelation(anInfo.Reference,"Domain", mobSrcObj);
					Cntx.AddRelation(mobTargetObj, mstrElementRelation, anInfo.Reference);
				}
				if (miPrimaryColumn == 2 && miSecondaryColumn == 1)
				{
					if (mobDropInfo.Copy == false) Cntx.RemoveRelation(mobSrcObj, mstrElementRelation, anInfo.Reference);
					Cntx.AddRelation(anInfo.Reference,"Domain", mobTargetObj);
				}
				if (miPrimaryColumn == 2 && miSecondaryColumn == 2)
				{
					if (mobDropInfo.Copy == false) Cntx.RemoveRelation(mobSrcObj, mstrElementRelation, anInfo.Reference);
					Cntx.AddRelation(mobTargetObj, mstrElementRelation, anInfo.Reference);
				}
			
			}
			catch (System.Exception mobEx)
			{
				anObject.ErrorState.Set(mobEx, AppError.Error);
			}
		}
		#endregion

		#region Support
		/// <summary>
		/// Returns false only when the cell holds exactly one item and that item's category is
		/// "DropNotAvailable".
		/// </summary>
		private bool IsDropAvailable(AlfaMatrix anObject, int iObjRow, int iObjCol)
		{
			var mobCell = anObject[iObjRow, iObjCol];
			if (mobCell.Items.Count == 1)
				if (mobCell.Items[0].Category == "DropNotAvailable") return false;
			return true;
		}

		/// <summary>
		/// Collects the references of a cell's items and skips items whose Reference is empty.
		/// </summary>
		private AlfaRefArray GetCellObjects(AlfaMatrix anObject, int iObjRow, int iObjCol)
		{
			var mobObjects = new AlfaRefArray();
			var mobCell = anObject[iObjRow, iObjCol];
			for (int i = 0; i < mobCell.Items.Count; i++)
			{
				var mobRef = mobCell.Items[i].Reference;
				if (mobRef.IsEmpty == false) mobObjects.Add(mobRef);
			}
			return mobObjects;
		}
		/// <summary>
		/// Loads only while xObjects is empty, so repeated calls keep the first result.
		/// xStereotypes is cleared only on that loading path, which keeps it aligned with xObjects.
		/// </summary>
		protected override void ReadDesktopXObjects()
		{
			if (xObjects.Count > 0) return;

			xStereotypes.Clear();

			// Domains are ordered by LevelIDNum and then by Name, which fixes the column order of
			// the matrix.
			var mobCommand = new AlfaSelectSql("AdminDesktop", desktopRef,
				"Domain.REFSTR,Domain.Name,Domain.Stereotype,Domain.LevelID,Domain.LevelIDNum", "Domain.LevelIDNum,Domain.Name");
			mobCommand.Join = "LEFTJOIN Domain ON AdminDesktop.XObjects = Domain.REFSTR";
			mobCommand.Where = "AdminDesktop.Type = '" + desktopType + "'";

			var mobXDataset = Cntx.GetDataSet(mobCommand);
			for (int i = 0; i < mobXDataset.Count; i++)
			{
				var mobXRef = mobXDataset.GetReference(i, "Domain.REFSTR");
				// The LEFTJOIN can yield rows with no matching domain. Those rows are skipped in
				// both lists, so the indexes stay aligned.
				if (!mobXRef.IsEmpty)
				{
					// The caption is LevelID and Name joined with a space.
					string mstrXName = mobXDataset.GetCombinedString(i, "Domain.LevelID,Domain.Name", " ", true);

					var mobXObject = new AlfaRefImage(mobXRef, mstrXName);
					xObjects.Add(mobXObject);

					string mstrStereotype = mobXDataset.GetString(i, "Domain.Stereotype");
					xStereotypes.Add(mstrStereotype);
				}
			}
		}

		/// <summary>
		/// Lists one dimension for each DomainManager object type that has a class, captioned with
		/// the translated class caption, and then DomainStructure last. Object types without a
		/// class are skipped.
		/// </summary>
		protected override AlfaDataSet GetDesktopDimensions()
		{
			var mobManager = new DomainManager(Cntx);
			var mobDimensions = Cntx.CreateDataSet();
			mobDimensions.AddColumn("Name", AlfaValueType.String, true);

			var mobInternalNames = new AlfaStrArray();
			var mobTranslatedNames = new AlfaStrArray();
			for (int i = 0; i < mobManager.ObjectTypes.Count; i++)
			{
				string mstrObjectType = mobManager.ObjectTypes[i];
				var mobClass = Cntx.FindClassByName(mstrObjectType);
				if (mobClass == null) continue;

				string mstrTranslatedName = Tr.TranslateMM(mobClass.Caption);

				mobInternalNames.Add(mstrObjectType);
				mobTranslatedNames.Add(mstrTranslatedName);
			}

			mobInternalNames.Add("DomainStructure");
			mobTranslatedNames.Add(SolTr.Translate("Domain Structure"));
			
			for (int i = 0; i < mobInternalNames.Count; i++)
			{
				mobDimensions.AddEmptyRow();
				mobDimensions.PutValue(mobDimensions.Count - 1, "Name", mobInternalNames[i]);
				// The internal name is stored in "Name" and the translated name is stored as
				// TranslatedDatum of column 0, so lookups keep the internal name.
				mobDimensions[mobDimensions.Count - 1][0].TranslatedDatum = mobTranslatedNames[i];
			}
			
			return mobDimensions;
		}

		/// <summary>
		/// For DomainStructure this returns the domains whose BelongsTo contains the object, with a
		/// single Name column made of LevelID and Name. Any other dimension is answered by
		/// DomainManager, with any "Domain.Name" column removed. OnGetPresentationData and
		/// MoveObjects read the "Primary" category from these rows.
		/// </summary>
		protected AlfaDataSet GetDesktopElements(AlfaReference aXObject, string aDimension, bool bAllowAssociatedObjects)
		{
			AlfaDataSet mobElementDataSet = null;

			var mobManager = new DomainManager(Cntx);
			switch (aDimension)
			{
				case "DomainStructure":
					var mobSql = new AlfaSql("Domain", "LevelIDNum,LevelID,Name", "LevelIDNum,Name");
					mobSql.Where = "BelongsTo Contains '" + aXObject + "'";
					mobElementDataSet = Cntx.GetDataSet(mobSql);
					
					// Retain the order when joining columns - some in front
					mobElementDataSet.JoinColumns("LevelID,Name", "Name", " ");
					// LevelIDNum is needed only for ordering and is removed so that it does not
					// show.
					mobElementDataSet.RemoveColumn("LevelIDNum");
					break;

				default:
					mobElementDataSet = mobManager.GetDomainObjectsDataSet(
						aXObject, aDimension, bAllowAssociatedObjects);
					if (mobElementDataSet.GetColIndex("Domain.Name") != -1)
						mobElementDataSet.RemoveColumn("Domain.Name");
					break;
			}
			return mobElementDataSet;
		}

		/// <summary>
		/// Unlike OnGetPresentationData, an unknown stereotype here throws instead of setting a
		/// caption.
		/// </summary>
		private bool GetStereotypeAllowAssociatedObjects(DomainManager dm, int iObject)
		{
			string mstrStereotype = xStereotypes[iObject];
			var mobElementStereotype = dm.Stereotypes.Find(mstrStereotype, true);
			if (mobElementStereotype == null)
				throw new AlfaSolutionException(SolTr.Translate("Unknown stereotype: ") + mstrStereotype);
			return mobElementStereotype.GetBoolProperty("AllowAssociatedObjects");
		}

		protected override void MoveObjects(AlfaReference aSrcObj, AlfaReference aTargetObj, AlfaReference anObjRef)
		{
			// Acts only on whole-column moves. A call naming a single object returns without any
			// change.
			if (anObjRef.IsEmpty == false) return;
			
			var manager = new DomainManager(Cntx);
			int iSrc = xObjects.IndexOf(aSrcObj);
			int iTarget = xObjects.IndexOf(aTargetObj);
			if (iSrc == -1 || iTarget == -1)
				throw new AlfaSolutionException(SolTr.Translate("Unknown object"));

			bool bSrcEOEnabled = GetStereotypeAllowAssociatedObjects(manager, iSrc);
			bool bTargetEOEnabled = GetStereotypeAllowAssociatedObjects(manager, iTarget);

			// Retrieve the linked objects of the visual objects
			var mobSrcObjects = GetDesktopElements(aSrcObj, dimension, bSrcEOEnabled);
			var mobTargetObjects = GetDesktopElements(aTargetObj, dimension, bTargetEOEnabled);

			switch (dimension)
			{
				case "DomainStructure":
					// ConsistsOf
					//========
					string mstrTargetStereotype = Cntx.GetStrValue(aTargetObj, "Stereotype");
					var mobSubStereotypeNames = manager.GetSubStereotypeNames(mstrTargetStereotype);

					// Source sub-domains already reached from the target through BelongsTo are
					// skipped, and the others gain ConsistsOf from the target. The source links
					// are not removed. A stereotype mismatch throws partway, leaving earlier
					// additions in place.
					var mobTargetElements = Cntx.GetAllObjectsRecursive(aTargetObj, "BelongsTo");
					for (int i = 0; i < mobSrcObjects.Count; i++)
					{
						var mobSrcRef = mobSrcObjects[i].Reference;
						if (mobTargetElements.Contains(mobSrcRef) == false)
						{
							if (manager.HasStereotypes)
							{
								string mstrStereotype = Cntx.GetStrValue(mobSrcRef, "Stereotype");
								if (mobSubStereotypeNames.Contains(mstrStereotype) == false)
									throw new AlfaSolutionException(SolTr.Translate("A domain of this stereotype cannot be added to the selected domain."));
							}

							Cntx.AddRelation(aTargetObj, "ConsistsOf", mobSrcRef);
						}
					}
					break;
				case "FunctionalModule":
					//========
					// Domain
					for (int i = 0; i < mobSrcObjects.Count; i++)
					{
						var mobSrcRef = mobSrcObjects[i].Reference;
						// Each source element's Domain relation is moved to the target domain.
						Cntx.RemoveRelation(mobSrcRef, "Domain", aSrcObj);
						Cntx.AddRelation(mobSrcRef, "Domain", aTargetObj);
					}
					break;
				default:
					//========
					// Domain, EO in Domain (category Associated)
					// Extract associated objects if available

					var mobPrimaryElements = new AlfaRefArray();
					var mobAssociatedElements = new AlfaRefArray();
					for (int i = 0; i < mobTargetObjects.Count; i++)
					{
						var mobElemRef = mobTargetObjects[i].Reference;
						// Target elements are split by category so that source elements can be
						// checked against both sets.
						if (mobTargetObjects[i].Category == "Primary")
							mobPrimaryElements.Adjoin(mobElemRef);
						else
							mobAssociatedElements.Adjoin(mobElemRef);
					}
				
					// Relation with Domain remains with primary element, associated ones are moved unless already present or not allowed in the target
					for (int i = 0; i < mobSrcObjects.Count; i++)
					{
						var mobElemRef = mobSrcObjects[i].Reference;
						if (mobSrcObjects[i].Category == "Primary")
						{
							Cntx.RemoveRelation(mobElemRef, "Domain", aSrcObj);
							// A primary element that the target already has as associated loses
							// that association, so it does not appear in both target rows.
							if (mobAssociatedElements.Contains(mobElemRef))
								Cntx.RemoveRelation(aTargetObj, "AssociatedObjects", mobElemRef);
							Cntx.AddRelation(mobElemRef, "Domain", aTargetObj);
						}
						else
						{
							// When the target forbids associated objects, they stay with the
							// source domain untouched.
							if (bTargetEOEnabled == false) continue;
							Cntx.RemoveRelation(aSrcObj, "AssociatedObjects", mobElemRef);
							if (mobAssociatedElements.Contains(mobElemRef) == false && mobPrimaryElements.Contains(mobElemRef) == false)
								Cntx.AddRelation(aTargetObj, "AssociatedObjects", mobElemRef);
						}
					}

					break;
			}
		}
		#endregion
	}
}
