/*
 * Builds and handles a matrix view of one platform, with layers as rows and tiers as columns.
 * OnGetData loads the elements of the platform and of its embedded platforms and puts each one in
 * the cell of its layer and tier. It marks each item with category tags, a background color,
 * mandatory and compliance marks, and adds a legend. The layer and tier lists, the dictionary of
 * the platform's own elements and the unassigned-element data set are filled there and reused by
 * the later handlers, so those handlers rely on OnGetData having run first. Row 0 and column 0
 * hold headers, so a body cell (row, column) maps to layerRefs[row-1] and tierRefs[column-1]. Each
 * handler with a body catches its exceptions and records them in the object's ErrorState instead
 * of letting them propagate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;
using ObdaLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Registered as a presentation-object handler; each public method below is bound by its
	/// AlfaMethod attribute to the matrix event of the same name.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class SPL_SOL_Matrix : PlatformMatrixBase
	{
		/// <summary>
		/// Platform view read in OnGetData. Its Layers and Tiers give the row and column axes, and
		/// UpdateButtons calls Defined() on it, so UpdateButtons must only run after this is
		/// assigned.
		/// </summary>
		PlatformManager.PlatformView platView;

		public SPL_SOL_Matrix()
		{
		}

		// Methods:
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaMatrix anObject)
		{
			// Every failure while building the matrix ends in the catch below and is stored in
			// ErrorState.
			try
			{

				// Kept so the base-platform legend at the end can skip the platform being shown.
				platRef = anObject.BaseReference;

				AlfaReference catalogRef = Cntx.GetRefValue(anObject.ContextReference, "CatalogRef");
				// DateTime.MinValue here means no search date was given, which turns off all
				// compliance checks below.
				DateTime searchDate = Cntx.GetDateTimeValue(anObject.ContextReference, "SearchDate");
				string status = Cntx.GetStrValue(anObject.ContextReference, "Status", false);

				ReadViewOptions(anObject);

				anObject.SetBaseReference(anObject.BaseReference);
				// Only the platform's own elements go into selfElDict. The isLocal test and the
				// delete and edit guards use it to tell own elements from those of embedded
				// platforms. It is cleared first so entries from an earlier load do not remain.
				selfElements = StandardPlatformManager.GetPlatformElements(Cntx, anObject.BaseReference);
				selfElDict.Clear();
				foreach (AlfaReference reference in selfElements)
				{
					selfElDict[reference] = reference;
				}

				AlfaReference platTemplateRef = Cntx.GetRefValue(anObject.BaseReference, "PlatformTemplate");
				platView = PlatformManager.GetPlatformView(Cntx, anObject.BaseReference, false);

				// Cached for OnGetSelector, which offers these unassigned elements for the
				// &AddPlatformElement button.
				dsUnassignedLocal = StandardPlatformManager.GetUnassignedPlatformElements(Cntx, anObject.BaseReference, "", platView);

				// Fills topSPLDict with the embedded platforms. The returned array, plus the base
				// reference added next, is the set of owners whose elements are queried, so
				// rootSPL is never empty.
				AlfaRefArray rootSPL = PlatformManager.FillEmbeddedPlatformDictionary(Cntx, anObject.BaseReference, topSPLDict);
				rootSPL.Adjoin(anObject.BaseReference);

				AlfaSql sqlElements = null;
				AlfaDataSet dsElements = GetElements(rootSPL);

				// Distinct component references of all elements, used as the input of the
				// compliance validation.
				AlfaRefArray compRefArr = dsElements.GetColumnRefArray("Component.REFSTR");
				compRefArr.RemoveDuplications();

				AlfaDataSet dsCC = null;
				AlfaDataSet dsComp = null;

				// Compliance needs at least one component and a search date. The catalog check
				// also needs a catalog. Otherwise dsComp and dsCC stay null and the decoration
				// steps per item are skipped.
				if (compRefArr.Count > 0 && searchDate != DateTime.MinValue)
				{
					dsComp = ComponentManager.ValidateComponents(Cntx, status, searchDate, compRefArr);
					if (!catalogRef.IsEmpty)
					{
						dsCC = CCManager.ValidateComponents(Cntx, catalogRef, status, searchDate, compRefArr);
					}
				}

				// Called after platView is set, because UpdateButtons reads platView.Defined().
				UpdateButtons(anObject);

				int nSPLClassID = Cntx.GetClassId("StandardPlatform");
				Hashtable htIndex = new Hashtable();
				AlfaDataSet dsStdPlat = null;
				ObjectColorMap objColorMap = null;
				// Loads the standard platforms that elements derive from, together with the root
				// platforms, so their colors can tint cells and fill the legend.
				if (ShowStandardPlatform)
				{
					AlfaRefArray splInstances = dsElements.GetColumnRefArray("PlatformElement.StandardPlatform");
					splInstances.RemoveEmpty();
					RefHashArray refsall = new RefHashArray();
					refsall.Adjoin(splInstances);
					refsall.Adjoin(rootSPL);

					if (refsall.Count > 0)
					{
						sqlElements = new AlfaSelectSql("StandardPlatform", refsall.RefArray, "Name,Version", "Name,Version");
						dsStdPlat = Cntx.GetDataSet(sqlElements);
						// Merges Name and Version into the Name column with " v." between them;
						// the legend uses this merged name.
						dsStdPlat.JoinColumns("Name,Version", "Name", " v.");

						objColorMap = Cntx.ModelSource.Solution.ObjectColorMap;
						objColorMap.Clear();
						// The shared color map is cleared and reloaded with just these platforms,
						// so the colors stay the same between cells and legend.
						objColorMap.LoadColors(refsall.RefArray);

						for (int i = 0; i < dsStdPlat.Count; i++)
						{
							AlfaReference objRef = dsStdPlat[i].Reference;
							Color bColor = objColorMap.GetObjectColor(objRef);
							// htIndex maps each loaded platform reference to its row. It is only
							// used as a membership test before a base color is applied.
							htIndex.Add(objRef,i);
						}
					}
				}

				AlfaDataSet dsLayers = platView.Layers;
				AlfaDataSet dsTiers = platView.Tiers;
				layerRefs = dsLayers.GetRowsReferences();
				tierRefs = dsTiers.GetRowsReferences();

				// One extra row and column for the headers. For example, 3 layers and 4 tiers give
				// Size(5, 4): 5 columns and 4 rows.
				int nColCount = tierRefs.Count + 1;
				int nRowCount = layerRefs.Count + 1;
				anObject.MatrixSize = new Size(nColCount,nRowCount);

				// Cell (0,0) shows the platform itself with its icon.
				AlfaMatrixItem matrixItem = anObject.CreateItem(0, 0, anObject.BaseReference);
				matrixItem.Picture = Cntx.ModelSource.GetInstanceIcon(anObject.BaseReference, "");

				layerRefs = dsLayers.GetRowsReferences();
				tierRefs = dsTiers.GetRowsReferences();

				// Layer headers go down column 0 from row 1, and tier headers go across row 0 from
				// column 1; CreateItem takes the row first.
				for (int i = 0; i < dsLayers.Count; i++)
				{
					matrixItem = anObject.CreateItem(i+1, 0, dsLayers.GetRefImage(i,"Name"," "));
					matrixItem.Picture = dsLayers.GetString(i, "Icon");
				}
				for (int j = 0; j < dsTiers.Count; j++)
				{
					matrixItem = anObject.CreateItem(0, j+1, dsTiers.GetRefImage(j, "Name", " "));
					matrixItem.Picture = dsTiers.GetString(j, "Icon");
				}

				for (int i = 0; i < dsElements.Count; i++)
				{
					AlfaReference splRef = dsElements.GetReference(i, "PlatformElement.StandardPlatform");
					AlfaReference layerRef = dsElements.GetReference(i, "PlatformElement.Layer");
					AlfaReference tierRef = dsElements.GetReference(i, "PlatformElement.Tier");

					int nIndexL = -1;
					int nIndexT = -1;
					// An element without a layer or tier, or whose layer or tier is not on the
					// view's axes, gets no cell at all.
					if (!layerRef.IsEmpty && !tierRef.IsEmpty)
					{
						nIndexL = layerRefs.IndexOf(layerRef);
						nIndexT = tierRefs.IndexOf(tierRef);
						if (nIndexL != -1 && nIndexT != -1)
						{
							// Shifts past the header row and column, so layerRefs index 0 lands in
							// row 1.
							nIndexL++;
							nIndexT++;
							// The label prefers the component's name and version and falls back to
							// the element's own name and version when the component gives nothing.
							string name = dsElements.GetCombinedString(i, "Component.Name,Component.Version", " v.", true);
							if (String.IsNullOrEmpty(name))
							{
								name = dsElements.GetCombinedString(i, "PlatformElement.Name,PlatformElement.Version", " v.", true);
							}
							matrixItem = anObject.CreateItem(nIndexL, nIndexT, new AlfaRefImage(dsElements[i].Reference, name));
							matrixItem.Categories.Add("WITHBASE");
							// Icon:
							string icon = dsElements.GetString(i,"PlatformElement.Icon",false);
							if (icon != "")
							{
								matrixItem.Picture = icon;
							}
							// CanDrag:
							bool isLocal = selfElDict.ContainsKey(dsElements[i].Reference);
							// Elements from embedded platforms are greyed and cannot be dragged.
							// The grey may still be replaced below by a base-platform color.
							if (!isLocal)
							{
								matrixItem.BColor = Color.LightGray;
							}
							// Only own elements are draggable, and those derived from a standard
							// platform are also tagged DERIVED.
							if (isLocal)
							{
								matrixItem.CanDrag = true;
								matrixItem.Categories.Add("CANDRAG");
								if (!splRef.IsEmpty)
								{
									matrixItem.Categories.Add("DERIVED");
								}
							}
							// Mandatory:
							CreateMandatoryDecoration(matrixItem, dsElements.GetBool(i, "PlatformElement.IsMandatory"));
							// Complience:
							AlfaReference compRef = dsElements.GetReference(i, "Component.REFSTR");
							AlfaReference owner = dsElements.GetReference(i, "PlatformElement.Owner");
							// BASESPL marks an element that comes from a standard platform or that
							// belongs to another owner.
							if (!splRef.IsEmpty || (!isLocal && !owner.IsEmpty))
							{
								matrixItem.Categories.Add("BASESPL");
							}
							AlfaRefArray dummy;
							// SUBSPL marks an element whose owner is one of the embedded platforms
							// recorded in topSPLDict.
							if (topSPLDict.TryGetValue(owner, out dummy))
							{
								matrixItem.Categories.Add("SUBSPL");
							}
							if (ShowStandardPlatform)
							{
								// Picks the platform whose color tints the cell. With base display
								// on, a derived element uses its standard platform and a foreign
								// element uses its owner. Embedded display then sets the owner for
								// any foreign owned element, so with both on such an element takes
								// its owner's color.
								AlfaReference baseSPLRef = AlfaReference.Empty;
								if (bShowBasePlatform)
								{
									baseSPLRef = !splRef.IsEmpty ? splRef : !isLocal ? owner : AlfaReference.Empty;
								}
								if (bShowEmbeddedPlatform && !owner.IsEmpty && !isLocal)
								{
									baseSPLRef = owner;
								}

								// The htIndex check also ensures objColorMap was loaded, since
								// htIndex is only filled together with it.
								if (!baseSPLRef.IsEmpty && htIndex[baseSPLRef] != null)
								{
									Color baseColor = objColorMap.GetObjectColor(baseSPLRef);
									matrixItem.BColor = baseColor;
								}
							}
							// A catalog-specific result wins. The continue skips the general
							// dsComp check, so an item gets at most one compliance mark.
							if (dsCC != null)
							{
								int rowIndex = dsCC.Rows.IndexOf(compRef);
								if (rowIndex != -1)
								{
									bool complient = dsCC.GetBool(rowIndex, "Complient");
									CreateComplientDecoration(matrixItem, complient);
									continue;
								}
							}
							if (dsComp != null)
							{
								int rowIndex = dsComp.Rows.IndexOf(compRef);
								if (rowIndex != -1)
								{
									bool complient = dsComp.GetBool(rowIndex, "Complient");
									CreateComplientDecoration(matrixItem, complient);
								}
							}
						}
					}
				}

				// Sorted once, after all items exist.
				anObject.SortCellItemsByImage();
				// Ajustamos el tamaño de la fuente de las decoraciones:
				anObject.DecorationFont = new Font("Tahoma", 3);

				AlfaPOLegend legend = anObject.CreateLegend();
				AlfaPOLegendGroup legendGroup = null;
				// The compliance legend appears only when the general validation returned rows.
				// dsCC can only exist when dsComp was also built.
				if(!AlfaDataSet.IsNullOrEmpty(dsComp))
				{
					legendGroup = legend.CreateGroup();
					legendGroup.Text = SolTr.Translate("Component Compliance");
					legendGroup.ColumnCount = 2;
					legendGroup.CreateRectangle(SolTr.Translate("Compliant"), Color.Green);
					legendGroup.CreateRectangle(SolTr.Translate("Not Compliant"), Color.Red);
				}
				// The mandatory legend is always added; its "!" swatch matches
				// CreateMandatoryDecoration.
				legendGroup = legend.CreateGroup();
				legendGroup.Text = SolTr.Translate("Mandatory Components");
				legendGroup.ColumnCount = 1;
				AlfaPOLegendItem mandatoryItem = legendGroup.CreateRectangleWithCaption(SolTr.Translate("Mandatory"), "!", true);
				// Ajustamos los colores con respecto a la original:
				mandatoryItem.BackgroundColor = Color.Yellow;
				mandatoryItem.ForeColor = Color.Red;

				// One swatch per loaded standard platform other than the shown platform, using the
				// same map colors as the cells.
				if (ShowStandardPlatform && dsStdPlat != null)
				{
					legendGroup = legend.CreateGroup();
					legendGroup.Text = SolTr.Translate("Base Standard Platforms");
					legendGroup.ColumnCount = 1;
					for (int i = 0; i < dsStdPlat.Count; i++)
					{
						AlfaReference objRef = dsStdPlat[i].Reference;
						if (!objRef.Equals(platRef))
						{
							string name = dsStdPlat.GetString(i, "Name");
							Color bColor = objColorMap.GetObjectColor(objRef);
							legendGroup.CreateRectangleWithCaption(name, "", bColor, Color.Black, new Size(32, 16));
						}
					}
				}

			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}

		}

		[AlfaMethod("PresentationObjectHandler", "OnCanDropItem")]
		public virtual void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{

			try
			{
				// Refuses drops onto the header row or column; body cells are accepted.
				if(anInfo.Row == 0 || anInfo.Column == 0)
				{
					anObject.ErrorState.SetError(@"The operation is not allowed.");
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}

		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Header cells cannot receive components.
				if(anInfo.Row < 1 || anInfo.Column < 1)
				{
					throw new AlfaSolutionException(SolTr.Translate("The target cell is not valid. Components may not be placed in the selected target cell."));
				}
				string btnName = anInfo.Name;
				// Only the two component buttons attach anything; any other button name leaves the
				// platform unchanged.
				if (btnName == "&AddSolutionComponent" || btnName == "&AddComponent")
				{
					AlfaReference tierRef = AlfaReference.Empty;
					AlfaReference layerRef = AlfaReference.Empty;
					// A column or row past the axes leaves the tier or layer empty instead of
					// failing.
					if(anInfo.Column - 1 < tierRefs.Count)
					{
						tierRef = tierRefs[anInfo.Column-1];
					}
					if(anInfo.Row - 1 < layerRefs.Count)
					{
						layerRef = layerRefs[anInfo.Row-1];
					}

					// Attaches the source component to this platform, placed at the cell's tier
					// and layer.
					StandardPlatformManager.AttachElement(Cntx, anObject.BaseReference, aSrcRef, anInfo.Instance, tierRef, layerRef);

				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if(anInfo.Row < 1 || anInfo.Column < 1)
				{
					throw new AlfaSolutionException(SolTr.Translate("The target cell is not valid. Components may not be placed in the selected target cell."));
				}
				string btnName = anInfo.Name;
				switch (btnName)
				{
					case "&AddPlatformElement":
						// Moves the chosen existing element to the cell's tier and layer. If no
						// updatable instance comes back, nothing is written.
						AlfaReference tierRef = tierRefs[anInfo.Column-1];
						AlfaReference layerRef = layerRefs[anInfo.Row-1];
						// Get our instance (in the method we dont create a new version)
						AlfaInstance inst = Cntx.GetInstanceForUpdate(anInfo.Reference);
						if (inst != null)
						{
							inst.PutValue("Tier",tierRef);
							inst.PutValue("Layer",layerRef);
						}
						break;
					// Both platform buttons insert a copy of the chosen platform at the cell. A
					// position outside the axes gives an empty tier or layer.
					case "&AddSolutionPlatform":
					case "&AddPlatform":
						AlfaReference tRef = AlfaReference.Empty;
						AlfaReference lRef = AlfaReference.Empty;
						if(anInfo.Column - 1 < tierRefs.Count)
						{
							tRef = tierRefs[anInfo.Column-1];
						}
						if(anInfo.Row - 1 < layerRefs.Count)
						{
							lRef = layerRefs[anInfo.Row-1];
						}
						StandardPlatformManager.InsertPlatformAsCopy(Cntx, anObject.BaseReference, anInfo.Reference, tRef, lRef);
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string btnName = anInfo.Name;
				// DeleteDerived removes every element this platform received from the selected
				// element's standard platform. It does nothing when the element has none.
				if (btnName == "DeleteDerived")
				{
					AlfaReference dSPLRef = Cntx.GetRefValue(anInfo.Reference, "StandardPlatform");
					if(!dSPLRef.IsEmpty)
					{
						StandardPlatformManager.DeleteAssociatedPlatformElements(Cntx, anObject.BaseReference, dSPLRef);
					}
				}
				else
				{
					AlfaReference objRef = anInfo.Reference;
					// Any other delete is refused for elements of embedded platforms; the
					// exception is caught and recorded in ErrorState.
					if (!selfElDict.ContainsKey(objRef))
					{
						throw new AlfaSolutionException(SolTr.Translate("The component belongs to an embedded platform and cannot be deleted."));
					}
				}
			
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{

			try
			{
				string btnName = anInfo.Name;

				// Detaches by removing the ConsistsOf relation to each platform listed under the
				// selected element's owner in topSPLDict.
				if (btnName == "DetachSPL")
				{
					AlfaReference owner = Cntx.GetRefValue(anInfo.Reference, "Owner");
					AlfaRefArray spl;
					if(!owner.IsEmpty && topSPLDict.TryGetValue(owner, out spl))
					{
						foreach (AlfaReference splRef in spl)
						{
							Cntx.RemoveRelation(anObject.BaseReference,"ConsistsOf",splRef);
						}
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}

		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string btnName = anInfo.Name;
				switch (btnName)
				{
					// Sends navigation to the element's component instead of to the element.
					case "NavigateToBase":
						anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
						break;
					case "NavigateToSPL":
						// Sends navigation to the standard platform the element derives from, or
						// to its owner when there is none.
						AlfaReference splRef = Cntx.GetRefValue(anInfo.Reference, "StandardPlatform");
						if(splRef.IsEmpty)
						{
							splRef = Cntx.GetRefValue(anInfo.Reference, "Owner");
						}
						anInfo.Reference = splRef;
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{

				string btnName = anInfo.Name;

				switch (btnName)
				{
					case "&AddPlatformElement":
						// Uses the unassigned elements cached by OnGetData and fails with a
						// message when there are none.
						if (AlfaDataSet.IsNullOrEmpty(dsUnassignedLocal))
						{
							throw new AlfaSolutionException(SolTr.Translate("There are no local components to add to the platform."));
						}
						anInfo.SelectorInfo.SelectableClasses.Add("SolutionPlatformElement");
						anInfo.SelectorInfo.DataSet = dsUnassignedLocal;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.Caption = "Select existing platform element";
						break;
					case "&AddSolutionComponent":
						AlfaReference srcProjRef = Cntx.GetRefValue(anObject.BaseReference,"Project");
						// Offers components of the same project that are neither marked deleted
						// nor marked updating, with null counting as not set.
						AlfaSql sqlSolutionComponents = new AlfaSql("SolutionComponent","Name,Version");
						sqlSolutionComponents.Where =  "(AND Project Contains '" + srcProjRef + "' (OR Deleted IS NULL Deleted = 0) (OR Updating IS NULL Updating = 0) )";
						AlfaDataSet dsSelComponents = Cntx.GetDataSet(sqlSolutionComponents);
						anInfo.SelectorInfo.SelectableClasses.Clear();
						anInfo.SelectorInfo.DataSet = dsSelComponents;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.Caption = SolTr.Translate("Select Solution Component");
						anInfo.SelectorInfo.SelectableClasses.Add("SolutionComponent");
						anInfo.SelectorInfo.StartClass = "SolutionComponent";
						break;
					case "&AddSolutionPlatform":
						AlfaReference srcProjectRef = Cntx.GetRefValue(anObject.BaseReference,"Project");
						AlfaSql sqlSolutionPlatforms = new AlfaSql("SolutionStandardPlatform","Name,Version");
						// Same filter for platforms, but the platform being edited is excluded so
						// it cannot be inserted into itself.
						sqlSolutionPlatforms.Where =  "(AND Project Contains '" + srcProjectRef + "' (OR Deleted IS NULL Deleted = 0) (OR Updating IS NULL Updating = 0) REFSTR <> '" + anObject.BaseReference + "' )";
						AlfaDataSet dsSelPlatforms = Cntx.GetDataSet(sqlSolutionPlatforms);
						anInfo.SelectorInfo.SelectableClasses.Clear();
						anInfo.SelectorInfo.DataSet = dsSelPlatforms;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.Caption = SolTr.Translate("Select Solution Standard Platform");
						anInfo.SelectorInfo.SelectableClasses.Add("SolutionStandardPlatform");
						anInfo.SelectorInfo.StartClass = "SolutionStandardPlatform";
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
		public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The argument of a move action is expected to be drop information; a cast failure
				// ends up in ErrorState.
				AlfaActionDropInfo dropInfo = (AlfaActionDropInfo) anInfo.Argument;
				// A drop onto a header does nothing.
				if(dropInfo.Row >= 1 && dropInfo.Column >= 1)
				{
					AlfaReference tierRef = AlfaReference.Empty;
					AlfaReference layerRef = AlfaReference.Empty;

					if(dropInfo.Row - 1 < layerRefs.Count)
					{
						layerRef =layerRefs[dropInfo.Row-1];
					}
					if(dropInfo.Column - 1 < tierRefs.Count)
					{
						tierRef = tierRefs[dropInfo.Column-1];
					}

					AlfaReference platRef = Cntx.GetRefValue(anInfo.Reference,"Platform");
					AlfaReference refComponentAux = Cntx.GetRefValue(anInfo.Reference,"Component");

					// Only a move changes the element. A copy drop changes nothing here. An axis
					// position outside the view clears that value instead of setting it.
					if(!dropInfo.Copy)
					{
						AlfaInstance inst = Cntx.GetInstanceForUpdate(anInfo.Reference);
						if(tierRef.IsEmpty)
						{
							inst.ClearValue("Tier",false);
						}
						else
						{
							inst.PutValue("Tier",tierRef);
						}
						if(layerRef.IsEmpty)
						{
							inst.ClearValue("Layer",false);
						}
						else
						{
							inst.PutValue("Layer",layerRef);
						}
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string btnName = anInfo.Name;
				if(btnName == "AxesQuickEdit")
				{
					// Axis quick edit is redirected to the platform view instance, so that
					// instance is opened instead of the selected item.
					AlfaInstance dim = PlatformManager.GetPlatformViewInstance(Cntx, anObject.BaseReference, true);
					anInfo.Reference = dim.Reference;
				}
				else
				{
					AlfaReference objRef = anInfo.Reference;
					string className = Cntx.GetClassName(objRef);
					// Only items of class PlatformElement that are not this platform's own
					// elements are refused.
					if(className == "PlatformElement" && !selfElDict.ContainsKey(objRef))
					{
						throw new AlfaSolutionException(SolTr.Translate("The component belongs to an included platform and cannot be edited."));
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnSelectionCommited")]
		public void OnSelectionCommited(AlfaMatrix anObject)
		{
			try
			{
				if(anObject.CurrentCell != null)
				{
					AlfaMatrixCell matrixCell = anObject.CurrentCell;

					// True only for body cells inside both axes. For example, with 3 layers and 2
					// tiers, cell (2,3) is refused because 3 - 1 is not below 2.
					bool bCellOk = (matrixCell.Row >= 1 && matrixCell.Row - 1 < layerRefs.Count
							&& matrixCell.Column >= 1 && matrixCell.Column - 1 < tierRefs.Count);

					// Each add button follows the same cell test, and a button missing from the
					// matrix is skipped.
					AlfaButton btn = anObject.FindButtonByName("&AddPlatformElement");
					if(btn != null)
					{
						btn.Enabled = bCellOk;
					}
					btn = anObject.FindButtonByName("&AddComponent");
					if(btn != null)
					{
						btn.Enabled = bCellOk;
					}
					btn = anObject.FindButtonByName("&AddPlatform");
					if(btn != null)
					{
						btn.Enabled = bCellOk;
					}
					btn = anObject.FindButtonByName("&AddSolutionComponent");
					if(btn != null)
					{
						btn.Enabled = bCellOk;
					}
					btn = anObject.FindButtonByName("&AddSolutionPlatform");
					if(btn != null)
					{
						btn.Enabled = bCellOk;
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		protected AlfaDataSet GetElements(AlfaRefArray splRefs)
		{
			// Both queries read the same element and component fields, so the two result sets can
			// share columns once their prefixes are made the same.
			string[] elementFields = "Name,Version,Tier,Layer,IsMandatory,Owner,StandardPlatform,Icon".Split(',');
			string[] compFields = "Name,Version,REFSTR".Split(',');
			AlfaStrArray platformFields = null;
			AlfaStrArray componentFields = null;

			AlfaSql sqlElements = null;
			AlfaDataSet dsElements = null;

			int splCID = Cntx.GetClassId("StandardPlatform");
			// Standard platforms keep their elements as PlatformElement rows, queried with a left
			// join to Component so elements without a component still appear.
			AlfaRefArray tmpAR = splRefs.GetArrayIfClass(splCID, true);

			if (tmpAR.Count > 0)
			{
				platformFields = new AlfaStrArray(elementFields);
				componentFields = new AlfaStrArray(compFields);
				platformFields.AddPrefix("PlatformElement.");
				componentFields.AddPrefix("Component.");
				platformFields.Add(componentFields);
				sqlElements = new AlfaSql("PlatformElement",platformFields.ToCommaString());

				sqlElements.Join = "LEFTJOIN Component ON Component.REFSTR = PlatformElement.Component";
                sqlElements.Where = "PlatformElement.Owner CONTAINSOR '" + tmpAR.ToCommaString() + "'";

				dsElements = Cntx.GetDataSet(sqlElements);
			}

			// Other owners keep SolutionPlatformElement rows, whose component may be a Component
			// or a SolutionComponent, so both are left joined.
			tmpAR = splRefs.GetArrayIfClass(splCID, false);
			if (tmpAR.Count > 0)
			{
				platformFields = new AlfaStrArray(elementFields);
				componentFields = new AlfaStrArray(compFields);

				platformFields.AddPrefix("SolutionPlatformElement.");
				componentFields.AddPrefix("Component.");
				platformFields.Add(componentFields);
				componentFields = new AlfaStrArray(compFields);
				componentFields.AddPrefix("SolutionComponent.");
				platformFields.Add(componentFields);

                sqlElements = new AlfaSql("SolutionPlatformElement",platformFields.ToCommaString());

                sqlElements.Join = "LEFTJOIN Component ON Component.REFSTR = SolutionPlatformElement.Component\r\nLEFTJOIN SolutionComponent ON SolutionComponent.REFSTR = SolutionPlatformElement.Component";
                sqlElements.Where = "SolutionPlatformElement.Owner CONTAINSOR '" + tmpAR.ToCommaString() + "'";

				AlfaDataSet dsElements2 = Cntx.GetDataSet(sqlElements);

				// For each field the two component columns are merged into the Component column
				// with no separator. For example, Component.Name and SolutionComponent.Name become
				// Component.Name.
				for (int i = 0; i < compFields.Length; i++)
				{
					string field = compFields[i];
					dsElements2.JoinColumns("Component." + field + ",SolutionComponent." + field,"Component." + field,"");
				}

				if (dsElements == null)
				{
					dsElements = dsElements2;
				}
				else
				{
					dsElements.AddDataSet(dsElements2,false);
				}

			}
            // Renames the prefixes so callers read every row through PlatformElement.* and
            // Component.* names.
            for (int i = 0; i < dsElements.Columns.Count; i++)
            {
                dsElements.Columns[i] = dsElements.Columns[i].Replace("SolutionPlatformElement.", "PlatformElement.");
                dsElements.Columns[i] = dsElements.Columns[i].Replace("SolutionComponent.", "Component.");
            }
			return dsElements;
		}

		private void CreateComplientDecoration(AlfaMatrixItem anItem, bool bComplient)
		{
			// Bottom-right "X" in green when compliant and red when not, matching the compliance
			// legend.
			MatrixTextItem txtItem = new MatrixTextItem(Cntx.ModelSource.GuiScheme, "X", MatrixTextItemType.BottomRight);
			if(bComplient)
			{
				txtItem.BColor = Color.Green;
				txtItem.FColor = Color.Green;
			}
			else
			{
				txtItem.BColor = Color.Red;
				txtItem.FColor = Color.Red;
			}
			anItem.TextItems.Add(txtItem);
		}
		private void CreateMandatoryDecoration(AlfaMatrixItem anItem, bool bMandatory)
		{
			// Only mandatory elements get the top-left "!" mark, yellow with a red border as in
			// the legend.
			if(bMandatory)
			{
				MatrixTextItem txtItem = new MatrixTextItem(Cntx.ModelSource.GuiScheme, "!", MatrixTextItemType.TopLeft);
				txtItem.BColor = Color.Yellow;
				txtItem.BorderColor = Color.Red;
				anItem.TextItems.Add(txtItem);
			}
		}

		protected override void UpdateButtons(AlfaMatrix anObject)
		{
			// Keeps the base rules, then also disables adding components and platforms while the
			// platform view has no definition, since there are no axes to place them on.
			base.UpdateButtons (anObject);

			if (!platView.Defined())
			{
				anObject.EnableButton("&AddComponent", false);
				anObject.EnableButton("&AddPlatform", false);

			}
		}
	}
}
