/*
 * Builds and edits a platform matrix whose rows are layers and whose columns are tiers, with one
 * cell item per component placed on the platform. OnGetData resolves the platform and its owning
 * application or component from the base reference. It then loads the axes and component rows and
 * stores platRef, prjRef, layerRefs, tierRefs, selfElDict and topSPLDict in fields. The drop,
 * create, duplicate, add, delete, detach, move, selector and selection handlers read those fields,
 * so they depend on OnGetData having filled the same matrix first. Every handler catches any
 * exception and records it in the presentation object's ErrorState rather than letting it
 * propagate.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PLAT_SOL_Matrix : PlatformMatrixBase
	{
		/// <summary>
		/// Project of the base object, captured by OnGetData and later written onto instances that
		/// are created, duplicated or inserted as platform copies; it stays Empty until OnGetData
		/// has run.
		/// </summary>
		AlfaReference prjRef = AlfaReference.Empty;

		#region Methods

		public PLAT_SOL_Matrix()
		{ }

		/// <summary>
		/// Fills the matrix in three steps: header cells from the platform view, a PlatformCell
		/// category on every body cell, and then one item per component row. Each item gets
		/// categories, a background colour and an optional compliance mark, and the method finishes
		/// by adding legends.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaMatrix anObject)
		{
			try
			{
				prjRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
				AlfaReference catRef = Cntx.GetRefValue(anObject.ContextReference, "CatalogRef");
				// A SearchDate equal to DateTime.MinValue turns off the compliance validation
				// further down.
				DateTime searchDate = Cntx.GetDateTimeValue(anObject.ContextReference, "SearchDate");
				string status = Cntx.GetStrValue(anObject.ContextReference, "Status", false);

				// Called before the view-option flags ShowStandardPlatform, bShowBasePlatform and
				// bShowEmbeddedPlatform are consulted.
				ReadViewOptions(anObject);
				AlfaReference instRef = anObject.BaseReference;
				platRef = anObject.BaseReference;
				// A SolutionPlatform base is itself the platform and its Object is the instance;
				// any other base is the instance, and its Platform reference gives the platform.
				if (Cntx.GetClassName(platRef) != "SolutionPlatform")
					platRef = Cntx.GetRefValue(platRef, "Platform");
				else
					instRef = Cntx.GetRefValue(platRef, "Object");

				// If there is no platform, or the platform reads back no row, the matrix is left
				// unfilled and no error is set.
				if (platRef.IsEmpty)
					return;
				if (Cntx.GetDataSet(platRef, "Name,PlatformTemplate", "").Count == 0)
					return;

				selfElements = ApplicationManager.GetPlatformComponents(Cntx, instRef);
				// Cleared and rebuilt on each call, so it holds only this instance's own platform
				// components; the delete and detach handlers use it to tell own items from
				// embedded ones.
				selfElDict.Clear();
				foreach (AlfaReference objRef in selfElements)
					selfElDict[objRef] = objRef;

				PlatformManager.PlatformView view = PlatformManager.GetPlatformView(Cntx, platRef, false);
				dsUnassignedLocal = PlatformManager.GetUnassignedLocalComponents(Cntx, instRef, "SolutionLocalComponent", "", view);
				UpdateButtons(anObject);

				// Collects the embedded platforms and records them in topSPLDict, expands them to
				// their elements, then adds the own components, so resDs covers both kinds of
				// item.
				AlfaRefArray refList = PlatformManager.FillEmbeddedPlatformDictionary(Cntx, platRef, topSPLDict);
				refList = StandardPlatformManager.GetPlatformElements(Cntx, refList);
				refList.Adjoin(selfElements);

				AlfaDataSet resDs = Cntx.GetDataSet(refList, "Name,Version,Layer,Tier,Component,StandardPlatform," +
					"Owner,Icon", "");
				int splClassId = Cntx.GetClassId("StandardPlatform");
				Hashtable dsIndexes = new Hashtable();
				AlfaDataSet resSplDs = null;
				ObjectColorMap colorMap = null;

				// Builds resSplDs with one row per standard platform referenced either by a row's
				// StandardPlatform or by an Owner of the StandardPlatform class. dsIndexes maps
				// each of these platforms to its row and later serves as a membership test before
				// colouring.
				if (ShowStandardPlatform)
				{
					AlfaRefArray splRefs = resDs.GetColumnRefArray("StandardPlatform");
					splRefs.RemoveEmpty();
					RefHashArray cplRefHash = new RefHashArray();
					cplRefHash.Adjoin(splRefs);
					splRefs = resDs.GetColumnRefArray("Owner");
					splRefs = splRefs.GetArrayIfClass(splClassId, true);
					cplRefHash.Adjoin(splRefs);
					if (cplRefHash.Count > 0)
					{
						AlfaSql splSql = new AlfaSelectSql("StandardPlatform", cplRefHash.RefArray, "Name,Version", "Name,Version");
						resSplDs = Cntx.GetDataSet(splSql);
						resSplDs.JoinColumns("Name,Version", "Name", " v.");
						colorMap = Cntx.ModelSource.Solution.ObjectColorMap;
						// Colours are loaded for the whole set before any GetObjectColor call,
						// both here and in the item loop.
						colorMap.LoadColors(cplRefHash.RefArray);
						for (int i = 0; i < resSplDs.Count; i++)
						{
							AlfaReference splRef = resSplDs[i].Reference;
							Color splColor = colorMap.GetObjectColor(splRef);
							dsIndexes.Add(splRef, i);
						}
					}
				}

				AlfaDataSet ds = view.Layers;
				AlfaDataSet ts = view.Tiers;

				layerRefs = ds.GetRowsReferences();
				tierRefs = ts.GetRowsReferences();
				// Width counts the tiers plus one header column and height counts the layers plus
				// one header row. With 3 tiers and 4 layers the matrix is 4 by 5, and cell (0,0)
				// holds the platform itself.
				anObject.MatrixSize = new Size(tierRefs.Count + 1, layerRefs.Count + 1);
				string defImage = anObject.GetDefaultImage(instRef);
				AlfaMatrixItem mitem = anObject.CreateItem(0, 0, new AlfaRefImage(platRef, defImage));
				
				mitem.Picture = Cntx.ModelSource.GetInstanceIcon(instRef, "");
				// Falls back to the default icon when the model has no instance icon.
				if (string.IsNullOrEmpty(mitem.Picture))
					mitem.Picture = anObject.GetDefaultIcon(instRef);
				// Row headers are the layers, placed at (i+1, 0); column headers are the tiers,
				// placed at (0, i+1).
				for (int i = 0; i < ds.Count; i++)
				{
					mitem = anObject.CreateItem(i + 1, 0, ds.GetRefImage(i, "Name", " "));
					mitem.Picture = ds.GetString(i, "Icon");
				}
				for (int i = 0; i < ts.Count; i++)
				{
					mitem = anObject.CreateItem(0, i + 1, ts.GetRefImage(i, "Name", " "));
					mitem.Picture = ts.GetString(i, "Icon");
				}

				// Every body cell is tagged, including empty ones, so cell-level behaviour does
				// not depend on the cell having items.
				for (int l = 0; l < ds.Count; l++)
					for (int t = 0; t < ts.Count; t++)
						anObject.GetCell(l + 1, t + 1).Categories.Add("PlatformCell");

				AlfaRefArray cRefs = resDs.GetColumnRefArray("Component");
				cRefs.RemoveDuplications();
				AlfaDataSet ccResDs = null;
				AlfaDataSet cResDs = null;
				// Validation runs only when there is at least one base component and a search
				// date; the catalog check is added only when a catalog is set.
				if (cRefs.Count > 0 && searchDate != DateTime.MinValue)
				{
					cResDs = ComponentManager.ValidateComponents(Cntx, status, searchDate, cRefs);
					if (!catRef.IsEmpty)
						ccResDs = CCManager.ValidateComponents(Cntx, catRef, status, searchDate, cRefs);
				}

				for (int i = 0; i < resDs.Count; i++)
				{
					AlfaReference splRef = resDs.GetReference(i, "StandardPlatform");
					AlfaReference layRef = resDs.GetReference(i, "Layer");
					AlfaReference tierRef = resDs.GetReference(i, "Tier");
					int layInd = layerRefs.IndexOf(layRef);
					int tierInd = tierRefs.IndexOf(tierRef);
					// Rows whose layer or tier is not among the view's axes get no item.
					if (layInd < 0 || tierInd < 0)
						continue;

					mitem = anObject.CreateItem(layInd + 1, tierInd + 1, new AlfaRefImage(resDs[i].Reference,
						resDs.GetCombinedString(i, "Name,Version", " ", true)));
					string icon = resDs.GetString(i, "Icon", false);
					if (icon != "")
						mitem.Picture = icon;
					// Items that are not own components are shown grey and cannot be dragged. Own
					// items can be dragged and are marked DERIVED when they carry a standard
					// platform.
					if (!selfElDict.ContainsKey(resDs[i].Reference))
						mitem.BColor = Color.LightGray;
					else
					{
						mitem.CanDrag = true;
						mitem.Categories.Add("CANDRAG");
						if (!splRef.IsEmpty)
							mitem.Categories.Add("DERIVED");
					}
					AlfaReference ownerRef = resDs.GetReference(i, "Owner");
					AlfaReference ownerSplRef = ownerRef.ClassId == splClassId ? ownerRef : AlfaReference.Empty;
					if (!splRef.IsEmpty || !ownerSplRef.IsEmpty)
						mitem.Categories.Add("BASESPL");
					// SUBSPL marks items whose owner is one of the embedded platforms recorded in
					// topSPLDict.
					if (topSPLDict.TryGetValue(ownerRef, out _))
						mitem.Categories.Add("SUBSPL");
					if (ShowStandardPlatform)
					{
						AlfaReference sRef = AlfaReference.Empty;
						// The base option prefers the row's own StandardPlatform over the owner;
						// the embedded option then overrides with the owner. For example, with
						// both options set and both references filled, the owner's colour wins.
						if (bShowBasePlatform)
							sRef = !splRef.IsEmpty ? splRef : ownerSplRef;
						if (bShowEmbeddedPlatform && !ownerSplRef.IsEmpty)
							sRef = ownerSplRef;
						// Colours only come from platforms loaded into dsIndexes, so a reference
						// outside that set keeps the grey or default background.
						if (!sRef.IsEmpty && dsIndexes[sRef] != null)
						{
							Color splColor = colorMap.GetObjectColor(sRef);
							mitem.BColor = splColor;
						}
					}

					AlfaReference compRef = resDs.GetReference(i, "Component");
					if (!compRef.IsEmpty)
					{
						mitem.Categories.Add("WITHBASE");
					}
					// The catalog result takes precedence; continue skips the component-level
					// check, so an item gets at most one compliance mark.
					if (ccResDs != null)
					{
						int ind = ccResDs.Rows.IndexOf(compRef);
						if (ind != -1)
						{
							bool complient = ccResDs.GetBool(ind, "Complient");
							CreateComplientDecoration(mitem, complient);
							continue;
						}
					}
					if (cResDs != null)
					{
						int ind = cResDs.Rows.IndexOf(compRef);
						if (ind != -1)
						{
							bool complient = cResDs.GetBool(ind, "Complient");
							CreateComplientDecoration(mitem, complient);
						}
					}
				}

				anObject.SortCellItemsByImage();
				anObject.DecorationFont = new Font("Tahoma", 3);

				AlfaPOLegend legend = anObject.CreateLegend();
				AlfaPOLegendGroup lg = null;
				// The compliance legend appears only when component validation ran; the platform
				// legend lists each loaded standard platform with its colour.
				if (cResDs != null)
				{
					lg = legend.CreateGroup();
					lg.Text = SolTr.Translate("Component Compliance");
					lg.ColumnCount = 2;
					lg.CreateRectangle(SolTr.Translate("Compliant"), Color.Green);
					lg.CreateRectangle(SolTr.Translate("Not Compliant"), Color.Red);
				}
				if (ShowStandardPlatform && resSplDs != null)
				{
					lg = legend.CreateGroup();
					lg.Text = SolTr.Translate("Base Standard Platforms");
					lg.ColumnCount = 1;
					for (int i = 0; i < resSplDs.Count; i++)
					{
						AlfaReference splRef = resSplDs[i].Reference;
						string splName = resSplDs.GetString(i, "Name");
						Color splColor = colorMap.GetObjectColor(splRef);
						lg.CreateRectangleWithCaption(splName, "", splColor, Color.Black, new Size(32, 16));
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Adds an "X" text item at the bottom left of the item, green when compliant and red
		/// otherwise, matching the legend colours.
		/// </summary>
		private void CreateComplientDecoration(AlfaMatrixItem anItem, bool bComplient)
		{
			MatrixTextItem ti = new MatrixTextItem(Cntx.ModelSource.GuiScheme, "X", MatrixTextItemType.BottomLeft);
			if (bComplient)
			{
				ti.BColor = Color.Green;
				ti.FColor = Color.Green;
			}
			else
			{
				ti.BColor = Color.Red;
				ti.FColor = Color.Red;
			}
			anItem.TextItems.Add(ti);
		}

		/// <summary>
		/// Refuses drops on header row 0 or header column 0; any other cell passes this check.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCanDropItem")]
		public virtual void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Row == 0 || anInfo.Column == 0)
					anObject.ErrorState.SetError("The operation is not allowed.");
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Row maps to layerRefs[Row-1] and Column to tierRefs[Column-1], so a drop at row 2,
		/// column 1 uses the second layer and the first tier. The new instance gets its owner,
		/// visibility and project before it is attached as a local component.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// With no tiers or layers defined, every drop target is rejected with a specific
				// message before the cell check.
				if (tierRefs.Count == 0 || layerRefs.Count == 0)
					throw new AlfaSolutionException(SolTr.Translate("No platform tiers/platform layers have been defined."));

				if (anInfo.Row < 1 || anInfo.Row - 1 >= layerRefs.Count || anInfo.Column < 1 || anInfo.Column - 1 >= tierRefs.Count)
					throw new AlfaSolutionException(SolTr.Translate("Cell where you drop object is invalid."));

				if (anInfo.Row >= 1 && anInfo.Row - 1 < layerRefs.Count && anInfo.Column >= 1 && anInfo.Column - 1 < tierRefs.Count)
				{
					AlfaReference tierRef = (AlfaReference)tierRefs[anInfo.Column - 1];
					AlfaReference layerRef = (AlfaReference)layerRefs[anInfo.Row - 1];
					AlfaReference instRef = anObject.BaseReference;
					// Owner is resolved the same way as in OnGetData: a SolutionPlatform base
					// yields its Object.
					if (Cntx.GetClassName(anObject.BaseReference) == "SolutionPlatform")
						instRef = Cntx.GetRefValue(anObject.BaseReference, "Object");
					anInfo.Instance.PutValue("Owner", instRef);
					Cntx.PutValue(anInfo.Instance, "Visible", true);
					anInfo.Instance.PutValue("Project", prjRef);

					PlatformManager.AttachLocalComponent(Cntx, platRef, anInfo.Reference, tierRef, layerRef);
					// The Project relation comes from the platform's Project, whereas the Project
					// value set above comes from prjRef.
					AlfaReference projRef = Cntx.GetRefValue(platRef, "Project");
					Cntx.AddRelation(anInfo.Reference, "Project", projRef);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Attaches the copy at the target cell, linked to its source aSrcRef; header or
		/// out-of-range cells raise an error.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				if (anInfo.Row >= 1 && anInfo.Row - 1 < layerRefs.Count &&
						anInfo.Column >= 1 && anInfo.Column - 1 < tierRefs.Count)
				{
					AlfaReference tierRef = (AlfaReference)tierRefs[anInfo.Column - 1];
					AlfaReference layerRef = (AlfaReference)layerRefs[anInfo.Row - 1];

					PlatformManager.AttachComponent(Cntx, platRef, aSrcRef, anInfo.Reference, tierRef, layerRef);
					anInfo.Instance.PutValue("Project", prjRef);
				}
				else
					throw new AlfaSolutionException(SolTr.Translate("You cannot place the component in the selected cell."));
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Dispatches by action name; names not listed here do nothing.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "AddPlatformFromMenu":
						// Recursive collection rejects a platform that is already embedded at any
						// depth, not only as a direct child.
						AlfaRefArray arr = Cntx.GetAllObjectsRecursive(platRef, "ConsistsOf");
						if (arr.Contains(anInfo.Reference))
							throw new AlfaSolutionException(SolTr.Translate("A standard platform has already been embedded."));
						Cntx.AddRelation(platRef, "ConsistsOf", anInfo.Reference);
						break;
					case "CopyPlatformFromMenu":
						// Copies the standard platform into this platform instead of embedding it
						// by relation.
						PlatformManager.AddStandardPlatform(Cntx, platRef, anInfo.Reference, AlfaReference.Empty);
						break;
					case "&AddLocalComponent":
						if (anInfo.Row >= 1 && anInfo.Row - 1 < layerRefs.Count &&
							anInfo.Column >= 1 && anInfo.Column - 1 < tierRefs.Count)
						{
							AlfaReference tierRef = (AlfaReference)tierRefs[anInfo.Column - 1];
							AlfaReference layerRef = (AlfaReference)layerRefs[anInfo.Row - 1];

							PlatformManager.AttachLocalComponent(Cntx, platRef, anInfo.Reference, tierRef, layerRef);
						}
						else
							throw new AlfaSolutionException(SolTr.Translate("You cannot place the component in the selected cell."));
						break;
					// Inserts a copy of the platform at the chosen cell, tied to prjRef; the cell
					// must be a body cell.
					case "&AddPlatform":
						if (anInfo.Row >= 1 && anInfo.Row - 1 < layerRefs.Count &&
							anInfo.Column >= 1 && anInfo.Column - 1 < tierRefs.Count)
						{
							AlfaReference tierRef = AlfaReference.Empty;
							AlfaReference layerRef = AlfaReference.Empty;
							if (anInfo.Column - 1 < tierRefs.Count)
								tierRef = (AlfaReference)tierRefs[anInfo.Column - 1];
							if (anInfo.Row - 1 < layerRefs.Count)
								layerRef = (AlfaReference)layerRefs[anInfo.Row - 1];
							PlatformManager.InsertPlatformAsCopy(Cntx, platRef, anInfo.Reference, tierRef, layerRef, prjRef);
						}
						else
							throw new AlfaSolutionException(SolTr.Translate("You cannot place the platform in the selected cell."));
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// For DeleteDerived, removes the components associated with the item's standard platform
		/// from the base object. For any other action it raises an error when the item is not an
		/// own component and otherwise lets the delete proceed.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "DeleteDerived")
				{
					AlfaReference splRef = Cntx.GetRefValue(anInfo.Reference, "StandardPlatform");
					if (!splRef.IsEmpty)
						PlatformManager.DeleteAssociatedComponents(Cntx, anObject.BaseReference, splRef);
				}
				else
				{
					AlfaReference objRef = anInfo.Reference;
					if (!selfElDict.ContainsKey(objRef))
						throw new AlfaSolutionException(SolTr.Translate("The component belongs to an embedded platform and cannot be deleted."));
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// DetachSPL removes the ConsistsOf relation to every sub-platform that topSPLDict
				// lists under the item's owner; an owner missing from the dictionary does nothing.
				if (anInfo.Name == "DetachSPL")
				{
					AlfaReference ownerRef = Cntx.GetRefValue(anInfo.Reference, "Owner");
					if (!ownerRef.IsEmpty && topSPLDict.TryGetValue(ownerRef, out AlfaRefArray subplRefs))
					{
						foreach (AlfaReference subplRef in subplRefs)
							Cntx.RemoveRelation(platRef, "ConsistsOf", subplRef);
					}
				}
				else
				{
					AlfaReference objRef = anInfo.Reference;
					// Only own components can be detached; items from embedded platforms raise an
					// error.
					if (!selfElDict.ContainsKey(objRef))
						throw new AlfaSolutionException(SolTr.Translate("The component belongs to an embedded platform and cannot be removed. "));
					PlatformManager.DetachComponent(Cntx, platRef, anInfo.Reference);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				// Rewrites the navigation target before it is followed; other action names keep
				// the original reference.
				switch (anInfo.Name)
				{
					case "Navigate":
						// The platform header item at (0,0) navigates to the base object instead
						// of the platform.
						if (anInfo.Reference.Equals(platRef))
							anInfo.Reference = anObject.BaseReference;
						break;
					case "NavigateToBase":
						anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
						break;
					case "NavigateToSPL":
						AlfaReference splRef = Cntx.GetRefValue(anInfo.Reference, "StandardPlatform");
						// Falls back to the owner when the item has no StandardPlatform.
						if (splRef.IsEmpty)
							splRef = Cntx.GetRefValue(anInfo.Reference, "Owner");
						anInfo.Reference = splRef;
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// A move (not a copy) re-relates the item to the target cell's tier and layer; header or
		/// out-of-range targets are ignored without an error.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
		public void OnMoveItem(PrideRen.AlfaMatrix anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				AlfaActionDropInfo aInfo = (AlfaActionDropInfo)anInfo.Argument;
				if (aInfo.Row >= 1 && aInfo.Row - 1 < layerRefs.Count &&
					aInfo.Column >= 1 && aInfo.Column - 1 < tierRefs.Count)
				{
					AlfaReference tierRef = (AlfaReference)tierRefs[aInfo.Column - 1];
					AlfaReference layerRef = (AlfaReference)layerRefs[aInfo.Row - 1];
					AlfaReference compRef = Cntx.GetRefValue(anInfo.Reference, "Owner");
					AlfaReference bcmpRef = Cntx.GetRefValue(anInfo.Reference, "Component");
					if (!aInfo.Copy)
					{
						Cntx.AddRelation(anInfo.Reference, "Tier", tierRef);
						Cntx.AddRelation(anInfo.Reference, "Layer", layerRef);
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Prepares the selector data set for the add actions, or raises an error when there is
		/// nothing to select.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "&AddLocalComponent":
						AlfaReference insRef = Cntx.GetRefValue(platRef, "Object");
						if (insRef.IsEmpty)
							throw new AlfaSolutionException(SolTr.Translate("The application/component has not been assigned a platform."));
						AlfaRefArray lRefs = ApplicationManager.GetLocalComponents(Cntx, insRef);
						AlfaRefArray pRefs = ApplicationManager.GetPlatformComponents(Cntx, insRef);
						// Leaves only local components that are not yet on the platform; an empty
						// result raises an error.
						lRefs = lRefs.Difference(pRefs);
						if (lRefs.Count == 0)
							throw new AlfaSolutionException(SolTr.Translate("There are no local components to add to the platform."));

						AlfaDataSet dsLoc = Cntx.GetDataSet(lRefs, "Name,Version", "Name,Version");
						anInfo.SelectorInfo.SelectableClasses.Clear();
						anInfo.SelectorInfo.SelectableClasses.Add("SolutionLocalComponent");
						anInfo.SelectorInfo.DataSet = dsLoc;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.Caption = "Select local compontent";
						break;
					case "&AddSolutionComponent":
						// Falls back to the Project of the platform's Object when the platform has
						// none.
						AlfaReference pRef = Cntx.GetRefValue(platRef, "Project");
						if (pRef.IsEmpty)
							pRef = Cntx.GetRefValue(platRef, "Object.Project");
						// Lists the project's solution components, excluding those whose Deleted
						// or Updating flag is set; NULL and 0 both count as not set.
						AlfaSql sql = new AlfaSql("SolutionComponent", "Name,Version") {
							Where = "(AND Project Contains '" + pRef + "' (OR Deleted IS NULL Deleted = 0) " +
							"(OR Updating IS NULL Updating = 0) )"
						};
						AlfaDataSet dsSol = Cntx.GetDataSet(sql);
						anInfo.SelectorInfo.SelectableClasses.Clear();
						anInfo.SelectorInfo.SelectableClasses.Add("SolutionComponent");
						anInfo.SelectorInfo.DataSet = dsSol;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.Caption = SolTr.Translate("Select Solution Component");
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "ShowStandardPlatform":
						// Toggles the stored flag and refreshes the context instance so the view
						// picks up the new value.
						bool res = Cntx.GetBoolValue(anObject.ContextReference, "ShowStandardPlatform");
						Cntx.PutValue(anObject.ContextReference, "ShowStandardPlatform", !res);
						anObject.View.UpdateContextInstance();
						break;
					case "HideAxisElement":
						AlfaInstance pvInst = PlatformManager.GetPlatformViewInstance(Cntx, platRef, true);
						int tierClassId = Cntx.GetClassId("PlatformTier");
						// References of the PlatformTier class go to HiddenTiers; every other
						// reference is treated as a layer.
						if (anInfo.Reference.ClassId == tierClassId)
							Cntx.AddRelation(pvInst.Reference, "HiddenTiers", anInfo.Reference);
						else
							Cntx.AddRelation(pvInst.Reference, "HiddenLayers", anInfo.Reference);
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(PrideRen.AlfaMatrix anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				// Quick edit of the axes is redirected to the platform view instance, which holds
				// the hidden tiers and layers.
				if (anInfo.Name == "AxesQuickEdit")
				{
					AlfaInstance pvInst = PlatformManager.GetPlatformViewInstance(Cntx, platRef, true);
					anInfo.Reference = pvInst.Reference;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnSelectionCommited")]
		public void OnSelectionCommited(AlfaMatrix anObject)
		{
			try
			{
				if (anObject.CurrentCell != null)
				{
					AlfaMatrixCell cell = anObject.CurrentCell;
					// Uses the same range rule as the drop and add handlers: the add buttons are
					// enabled only on body cells and disabled on header cells.
					var enabled = cell.Row >= 1 && cell.Row - 1 < layerRefs.Count &&
						cell.Column >= 1 && cell.Column - 1 < tierRefs.Count;

					AlfaButton bt = anObject.FindButtonByName("&AddLocalComponent");
					if (bt != null)
						bt.Enabled = enabled;
					bt = anObject.FindButtonByName("&AddComponent");
					if (bt != null)
						bt.Enabled = enabled;
					bt = anObject.FindButtonByName("&AddSolutionComponent");
					if (bt != null)
						bt.Enabled = enabled;
					bt = anObject.FindButtonByName("&AddPlatform");
					if (bt != null)
						bt.Enabled = enabled;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}
		#endregion
	}
}
