/*
 * Drives a matrix view of a platform's components. Its rows are platform layers and its columns
 * are tiers, with row 0 and column 0 holding headers. OnGetData resolves the platform and its
 * owning object and loads own, embedded and, when enabled, proposed components. It places each one
 * whose layer and tier are on the axes, adding colours, categories and compliance marks, then
 * builds the legend. It also fills platRef, layerRefs, tierRefs, selfElDict, lcrDict, stereotype
 * and the unassigned data sets, which the later drop, add, delete, detach, move, selector and
 * button handlers read, so OnGetData has to have run first. Those handlers subtract one from a
 * cell position, so Row indexes layerRefs and Column indexes tierRefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Registered through AlfaClass as a presentation object handler; each public handler below
	/// catches its exceptions and reports them through the object's ErrorState, except the
	/// confirmation exception in OnAddInstance.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class PLATCOM_Matrix : PlatformMatrixBase
	{
		#region Implementation part

		/// <summary>
		/// Holds unassigned ProposedLocalComponent rows; it is filled in OnGetData only while
		/// proposed-object handling is on, and it feeds both the &amp;PLC_Add button state and the
		/// &amp;PLC_Add selector.
		/// </summary>
		AlfaDataSet dsUnassignedPLC;
		/// <summary>
		/// Re-read from the solution options on every OnGetData call.
		/// </summary>
		bool bProposedEnabled;
		/// <summary>
		/// Maps a ReplacedObject reference to the ProposedLocalComponent references that name it;
		/// it is rebuilt by PrepareProposedComponents and stays null until that runs, which is why
		/// OnGetData tests it for null.
		/// </summary>
		Dictionary<AlfaReference, AlfaRefArray> lcrDict;
		/// <summary>
		/// An empty value means PrepareProposedComponents adds no stereotype filter to its query.
		/// </summary>
		string stereotype = "";

		public PLATCOM_Matrix()
		{
		}

		/// <summary>
		/// Builds the whole matrix content for one refresh: axes and headers, one item per placed
		/// component, categories used by menus and drag rules, platform colours, compliance and
		/// mandatory decorations, and the legend.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaMatrix anObject)
		{
			try
			{
				Cntx.FindClassByName("LocalComponent");
				// Fetched first because the unassigned-component queries below and the create
				// handlers later stamp this stereotype.
				stereotype = ComponentManager.GetLocalComponentTechStereotype(Cntx);

				// retrieve validate and search criteria from Component Compliance
				AlfaReference catalogRef = Cntx.GetRefValue(anObject.ContextReference, "CatalogRef");
				// A search date equal to DateTime.MinValue disables compliance validation further
				// down.
				DateTime searchDate = Cntx.GetDateTimeValue(anObject.ContextReference, "SearchDate");
				string searchStatus = Cntx.GetStrValue(anObject.ContextReference, "Status", false);

				// Called before any of the view flags are read further down this method.
				ReadViewOptions(anObject);
				bProposedEnabled = AlfaCore.SolutionOptionsManager.GetOptions(this.Cntx).EnableProposedObjectHandling;

				if (!bProposedEnabled)
					COM_LocalComponentsDataSet.HidePLC_Buttons(anObject);

				// If the base is a Platform, platRef is the base and baseObjectRef becomes its
				// Object; otherwise the base is the owning object and platRef is taken from its
				// Platform value, so both always point to the same pair.
				platRef = anObject.BaseReference;
				AlfaReference baseObjectRef = anObject.BaseReference;

				if (Cntx.GetClassName(platRef) != "Platform")
					platRef = Cntx.GetRefValue(platRef, "Platform");
				else
					baseObjectRef = Cntx.GetRefValue(anObject.BaseReference, "Object");

				// These own components decide, through selfElDict, which items are draggable and
				// which can be deleted or detached.
				selfElements = ApplicationManager.GetPlatformComponents(Cntx, baseObjectRef);

				PlatformManager.PlatformView platformView = PlatformManager.GetPlatformView(Cntx, platRef, false);
				dsUnassignedLocal = PlatformManager.GetUnassignedLocalComponents(Cntx, baseObjectRef, "LocalComponent", stereotype, platformView);

				if (bProposedEnabled)
				{
					// Proposed components are added to the own elements so they show up and behave
					// as the base object's items.
					AlfaRefArray props = PrepareProposedComponents(baseObjectRef);
					selfElements.Add(props);

					// populate additional dataset for proposed local components
					dsUnassignedPLC = PlatformManager.GetUnassignedLocalComponents(Cntx, baseObjectRef, "ProposedLocalComponent", stereotype, platformView);
				}

				// Runs after dsUnassignedPLC is set because the &PLC_Add button state is taken
				// from it.
				UpdateButtons(anObject);

				// prepare local dictionary of self elements
				selfElDict.Clear();

				// The dictionary is cleared and refilled on each call so the delete and detach
				// checks match the data just loaded.
				foreach (AlfaReference el in selfElements)
					selfElDict[el] = el;

				// get platform instances
				AlfaRefArray rfarPlatformElements = PlatformManager.FillEmbeddedPlatformDictionary(Cntx, platRef, topSPLDict);

				// leave only real standard components
				rfarPlatformElements = StandardPlatformManager.GetPlatformElements(Cntx, rfarPlatformElements);
				// Own elements are merged into the embedded platform elements so one data set
				// query covers every item in the matrix; topSPLDict was passed in above to be
				// filled and is later read for SUBSPL and DetachSPL.
				rfarPlatformElements.Adjoin(selfElements);

				// The column list has to contain every column read in the placement loop below.
				AlfaDataSet ds = Cntx.GetDataSetEx(rfarPlatformElements, "Name,Version,Layer,Tier,Component,IsMandatory,StandardPlatform,Owner,Icon", "");
				int localCompClassId = Cntx.GetClassId("LocalComponent");
				int splClassId = Cntx.GetClassId("StandardPlatform");

				// prepare colors for the standard platforms
				Hashtable htOwners = new Hashtable();
				AlfaDataSet dsSplOwners = null;
				ObjectColorMap ocm = null;

				// Platform colours and their legend are prepared only when standard platforms are
				// to be shown.
				if (this.ShowStandardPlatform)
				{
					// determine all standard platforms
					AlfaRefArray rfarSplOwners = ds.GetColumnRefArray("StandardPlatform");
					// Empty references are dropped so only real derived-from platforms enter the
					// set.
					rfarSplOwners.RemoveEmpty();
					RefHashArray rfhOwners = new RefHashArray();
					rfhOwners.Adjoin(rfarSplOwners);

					// Owners also count, but only those of the StandardPlatform class, which marks
					// elements embedded from a standard platform.
					rfarSplOwners = ds.GetColumnRefArray("Owner");
					rfarSplOwners = rfarSplOwners.GetArrayIfClass(splClassId, true);
					rfhOwners.Adjoin(rfarSplOwners);

					// if standard platforms exist
					if (rfhOwners.Count > 0)
					{
						// retrieve names, collect color and prepare indicies
						AlfaSql sql = new AlfaSelectSql("StandardPlatform", rfhOwners.RefArray, "Name,Version", "Name,Version");
						dsSplOwners = Cntx.GetDataSet(sql);
						// Joins Name and Version into Name with the separator " v.", and the
						// legend later shows that joined text.
						dsSplOwners.JoinColumns("Name,Version", "Name", " v.");

						ocm = Cntx.ModelSource.Solution.ObjectColorMap;
						ocm.LoadColors(rfhOwners.RefArray);

						// Asks the colour map once for each platform before any item or legend
						// entry requests its colour.
						for (int ii = 0; ii < dsSplOwners.Count; ii++)
						{
							AlfaReference rfBase = dsSplOwners[ii].Reference;

							// get color for standard platform and add entry in index table
							ocm.GetObjectColor(rfBase);

							// htOwners is later only tested for presence, so the stored row index
							// matters only as a non-null value.
							htOwners.Add(rfBase, ii);
						}
					}
				}

				AlfaDataSet layerDS = platformView.Layers;
				AlfaDataSet tierDS = platformView.Tiers;

				layerRefs = layerDS.GetRowsReferences();
				tierRefs = tierDS.GetRowsReferences();

				// One extra column and row hold the headers; for example 3 tiers and 4 layers give
				// a size of 4 by 5.
				anObject.MatrixSize = new Size(tierRefs.Count + 1, layerRefs.Count + 1);

				string strImage = anObject.GetDefaultImage(baseObjectRef);
				// The corner cell shows the platform reference with the base object's image, and
				// its icon falls back to the default icon when the instance has none.
				AlfaMatrixItem item = anObject.CreateItem(0, 0, new AlfaRefImage(platRef, strImage));
				item.Picture = Cntx.ModelSource.GetInstanceIcon(baseObjectRef, "");

				if (string.IsNullOrEmpty(item.Picture))
					item.Picture = anObject.GetDefaultIcon(baseObjectRef);

				// create layer headers
				for (int ii = 0; ii < layerDS.Count; ii++)
				{
					// Layer headers fill column 0 from row 1 down, matching the Row - 1 index into
					// layerRefs that the handlers use.
					item = anObject.CreateItem(ii + 1, 0, layerDS.GetRefImage(ii, "Name", " "));
					item.Picture = layerDS.GetString(ii, "Icon");
				}

				// create tier headers
				for (int ii = 0; ii < tierDS.Count; ii++)
				{
					// Tier headers fill row 0 from column 1 across, matching the Column - 1 index
					// into tierRefs.
					item = anObject.CreateItem(0, ii + 1, tierDS.GetRefImage(ii, "Name", " "));
					item.Picture = tierDS.GetString(ii, "Icon");
				}

				// create matrix
				for (int ii = 0; ii < layerDS.Count; ii++)
					for (int jj = 0; jj < tierDS.Count; jj++)
					{
						// Every body cell is tagged PlatformCell; header cells are not.
						AlfaMatrixCell cell = anObject.GetCell(ii + 1, jj + 1);
						cell.Categories.Add("PlatformCell");
					}

				// Duplicates are removed so each component is validated once even if several items
				// share it.
				AlfaRefArray rfaComponents = ds.GetColumnRefArray("Component");
				rfaComponents.RemoveDuplications();

				// validate
				AlfaDataSet dsCC = null;
				AlfaDataSet dsC = null;

				// Validation runs only when there are components and a search date; the
				// catalog-based check additionally needs a catalog reference.
				if (rfaComponents.Count > 0 && searchDate != DateTime.MinValue)
				{
					// search compliance
					dsC = ComponentManager.ValidateComponents(Cntx, searchStatus, searchDate, rfaComponents);

					// validate
					if (!catalogRef.IsEmpty)
						dsCC = CCManager.ValidateComponents(Cntx, catalogRef, searchStatus, searchDate, rfaComponents);
				}

				for (int ii = 0; ii < ds.Count; ii++)
				{
					AlfaReference rfBase = ds.GetReference(ii, "StandardPlatform");
					AlfaReference rfLayer = ds.GetReference(ii, "Layer");
					AlfaReference rfTier = ds.GetReference(ii, "Tier");

					// A row whose layer or tier is not among the view's axes gets an index of -1
					// and is skipped, so it never appears.
					int layerIdx = layerRefs.IndexOf(rfLayer);
					int tierIdx = tierRefs.IndexOf(rfTier);

					if (layerIdx >= 0 && tierIdx >= 0)
					{
						// The caption combines name and version with " v." between them.
						item = anObject.CreateItem(layerIdx + 1, tierIdx + 1, new AlfaRefImage(ds[ii].Reference, ds.GetCombinedString(ii, "Name,Version", " v.", true)));

						// get icon
						string iconName = ds.GetString(ii, "Icon", false);

						if (iconName != "")
							item.Picture = iconName;

						// Items not owned by the base object come from embedded platforms, so they
						// are greyed and get no drag categories; own items get CANDRAG, plus
						// DERIVED when they have a StandardPlatform value.
						if (!selfElDict.ContainsKey(ds[ii].Reference))
							item.BColor = Color.LightGray;
						else
						{
							item.CanDrag = true;
							item.Categories.Add("CANDRAG");

							if (!rfBase.IsEmpty)
								item.Categories.Add("DERIVED");

							if (ds[ii].Reference.ClassId == localCompClassId)
							{
								// SELFLCEMP marks own local components with no proposed
								// replacement recorded; with proposed handling off lcrDict is
								// never built and null here, so no item gets it.
								if (lcrDict != null && !lcrDict.ContainsKey(ds[ii].Reference))
									item.Categories.Add("SELFLCEMP");

								item.Categories.Add("SELFLC");
							}
						}

						if (!ds.GetReference(ii, "Component").IsEmpty)
							item.Categories.Add("WITHBASE");

						AlfaReference rfOwner = ds.GetReference(ii, "Owner");

						// The owner counts as an embedded standard platform only when it is of the
						// StandardPlatform class.
						AlfaReference rfEmbSpl = rfOwner.ClassId == splClassId ? rfOwner : AlfaReference.Empty;

						if (!rfBase.IsEmpty || !rfEmbSpl.IsEmpty)
							item.Categories.Add("BASESPL");

						if (topSPLDict.TryGetValue(rfOwner, out _))
							item.Categories.Add("SUBSPL");

						// change color
						if (this.ShowStandardPlatform)
						{
							AlfaReference rfPlat = AlfaReference.Empty;

							// The base option picks the StandardPlatform value, falling back to
							// the embedded owner, and the embedded option then overrides when an
							// embedded owner exists; for example with both flags on, base A and
							// embedded owner B give B.
							if (bShowBasePlatform)
								rfPlat = !rfBase.IsEmpty ? rfBase : rfEmbSpl;

							if (bShowEmbeddedPlatform && !rfEmbSpl.IsEmpty)
								rfPlat = rfEmbSpl;

							// Only platforms collected into htOwners get a colour; otherwise the
							// item keeps its earlier colour, such as light grey.
							if (!rfPlat.IsEmpty && htOwners[rfPlat] != null)
							{
								Color color = ocm.GetObjectColor(rfPlat);

								item.BColor = color;
							}
						}

						// create mandatory decoration
						CreateMandatoryDecoration(item, ds.GetBool(ii, "IsMandatory"));

						AlfaReference rfComponent = ds.GetReference(ii, "Component");

						// write compliance decoration
						if (!AlfaDataSet.IsNullOrEmpty(dsCC))
						{
							// The catalog-based result wins over the plain component result.
							int nInd = dsCC.Rows.IndexOf(rfComponent);

							if (nInd != -1)
							{
								bool isComplient = dsCC.GetBool(nInd, "Complient");
								CreateComplientDecoration(item, isComplient);

								// Skipping to the next row here keeps an item from getting a
								// second compliance mark from dsC.
								continue;
							}
						}

						// write success decoration
						if (!AlfaDataSet.IsNullOrEmpty(dsC))
						{
							int nInd = dsC.Rows.IndexOf(rfComponent);

							if (nInd != -1)
							{
								bool isComplient = dsC.GetBool(nInd, "Complient");
								CreateComplientDecoration(item, isComplient);
							}
						}
					}
				}

				// Sorting runs once, after every item has been placed.
				anObject.SortCellItemsByImage();
				anObject.DecorationFont = new Font("Tahoma", 6f);

				// create Compliance legend
				AlfaPOLegend legend = anObject.CreateLegend();
				AlfaPOLegendGroup legGroup = null;

				// The compliance legend appears only when component validation returned rows; dsC
				// stays null when no search date was given.
				if (!AlfaDataSet.IsNullOrEmpty(dsC))
				{
					legGroup = legend.CreateGroup();
					legGroup.Text = SolTr.Translate("Component Compliance");
					legGroup.ColumnCount = 2;

					legGroup.CreateRectangle(SolTr.Translate("Compliant"), Color.Green);
					legGroup.CreateRectangle(SolTr.Translate("Not Compliant"), Color.Red);
				}

				// create mandatory legend
				legGroup = legend.CreateGroup();
				// The mandatory legend group is added on every refresh, whether or not any item is
				// mandatory.
				legGroup.Text = SolTr.Translate("Mandatory Components");
				legGroup.ColumnCount = 1;
				AlfaPOLegendItem li = legGroup.CreateRectangleWithCaption(SolTr.Translate("Mandatory"), "!", true);
				li.BackgroundColor = Color.Yellow;
				li.ForeColor = Color.Red;

				// The platform legend needs dsSplOwners, which stays null when no standard
				// platform was found.
				if (this.ShowStandardPlatform && dsSplOwners != null)
				{
					// create standard platform legend
					legGroup = legend.CreateGroup();
					legGroup.Text = SolTr.Translate("Base Standard Platforms");
					legGroup.ColumnCount = 1;

					// Legend entries use the joined name and the same colour map as the items, so
					// colours match.
					for (int ii = 0; ii < dsSplOwners.Count; ii++)
					{
						AlfaReference rfBase = dsSplOwners[ii].Reference;
						string sBaseName = dsSplOwners.GetString(ii, "Name");

						Color color = ocm.GetObjectColor(rfBase);
						legGroup.CreateRectangleWithCaption(sBaseName, "", color, Color.Black, new Size(32, 16));
					}
				}
			}
			catch (Exception e)
			{
				// Any failure leaves a partially built matrix and records the exception on the
				// object instead of throwing.
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Refuses drops onto header cells, that is row 0 or column 0.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCanDropItem")]
		public virtual void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// For example Row 0 with Column 3 is a tier header and is rejected.
				if ((anInfo.Row == 0) || (anInfo.Column == 0))
					anObject.ErrorState.SetError("The operation is not allowed.");
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Places a newly created component in the dropped cell. It relies on layerRefs and
		/// tierRefs from OnGetData, sets the stereotype and makes the owning object its Owner, then
		/// attaches it to the platform at that layer and tier.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// With no axes no cell can be valid, so the user gets a specific message first.
				if (tierRefs.Count == 0 || layerRefs.Count == 0)
					throw new AlfaSolutionException(SolTr.Translate("No platform tiers/platform layers have been defined."));

				// For example with 2 layers, Row 3 gives index 2, which is past the end and
				// rejected.
				if (anInfo.Row < 1 || ((anInfo.Row - 1) >= layerRefs.Count) || anInfo.Column < 1 || ((anInfo.Column - 1) >= tierRefs.Count))
					throw new AlfaSolutionException(SolTr.Translate("Cell where you drop object is invalid."));

				if ((anInfo.Row >= 1 && (anInfo.Row - 1) < layerRefs.Count) && (anInfo.Column >= 1 && (anInfo.Column - 1) < tierRefs.Count))
				{
					AlfaReference tierRef = tierRefs[anInfo.Column - 1];
					AlfaReference layerRef = layerRefs[anInfo.Row - 1];

					AlfaReference rfBase = anObject.BaseReference;

					// Same Platform-to-Object resolution as OnGetData, so Owner is the application
					// or component rather than the platform.
					if (Cntx.GetClassName(anObject.BaseReference) == "Platform")
						rfBase = Cntx.GetRefValue(anObject.BaseReference, "Object");

					anInfo.Instance.SetStereotypeAndID(stereotype);
					anInfo.Instance.PutValue("Owner", rfBase);

					PlatformManager.AttachLocalComponent(Cntx, platRef, anInfo.Reference, tierRef, layerRef);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Dispatches on the action name. Two actions create replacement components, either copied
		/// from a source or made fresh. Any other action attaches the existing source component at
		/// the cell, after refusing the platform's own object and cells off the axes.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				string actionName = anInfo.Name;

				// create new local component
				if (actionName == "PLC_CreateFromStandardComponentToReplace")
				{
					// An out-of-range cell or an empty selection leaves the new instance without
					// cell data and reports nothing.
					if (anInfo.Row >= 1 && (anInfo.Row - 1) < layerRefs.Count && anInfo.Column >= 1 && (anInfo.Column - 1) < tierRefs.Count)
					{
						AlfaReference tierRef = tierRefs[anInfo.Column - 1];
						AlfaReference layerRef = layerRefs[anInfo.Row - 1];

						AlfaRefArray rfarSels = anObject.GetSelection();

						if (rfarSels.Count == 0)
							return;

						ComponentManager cmpMgr = SolutionFactory.CreateComponentManager(this.Cntx);

						// copy local component
						cmpMgr.CreateLocalComponentAsCopy(aSrcRef, anInfo.Instance);

						// preset defaults
						anInfo.Instance.PutValue("Owner", anObject.BaseReference);
						anInfo.Instance.PutValue("Visible", true);

						anInfo.Instance.SetStereotypeAndID(stereotype);

						// set cell related data
						anInfo.Instance.PutValue("Tier", tierRef);
						anInfo.Instance.PutValue("Layer", layerRef);
						// The first selected item becomes the component this copy replaces.
						anInfo.Instance.PutValue("ReplacedObject", rfarSels[0]);
					}
				}
				// or create LocalComponent to replace existing LocalComponent
				else if (actionName == "PLC_CreateToReplace")
				{
					// Reuses the normal create path for placement, then records the source as the
					// replaced component.
					OnCreateInstance(anObject, anInfo);
					anInfo.Instance.PutValue("ReplacedObject", aSrcRef);
				}
				else if (Cntx.GetRefValue(platRef, "Object").Equals(aSrcRef))
					throw new AlfaSolutionException(SolTr.Translate("You have selected the component you are currently working with.") + SolTr.Translate("A component cannot be added to itself. Please select a different component to add."));
				// or attach component
				else if (anInfo.Row >= 1 && (anInfo.Row - 1) < layerRefs.Count && anInfo.Column >= 1 && (anInfo.Column - 1) < tierRefs.Count)
				{
					AlfaReference tierRef = tierRefs[anInfo.Column - 1];
					AlfaReference layerRef = layerRefs[anInfo.Row - 1];

					// The source component is attached, and the new reference is linked to it at
					// the cell's tier and layer.
					PlatformManager.AttachComponent(Cntx, platRef, aSrcRef, anInfo.Reference, tierRef, layerRef);
					anInfo.Instance.SetStereotypeAndID(stereotype);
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
		/// Handles menu and cell additions by action name. A request only asking whether the action
		/// is enabled throws a confirmation question outside the try block, so it reaches the
		/// caller instead of ErrorState.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			if( anInfo.EnableAction)
			{
				throw new ActionEnableException(SolTr.Translate("Would you like to replace the selected local component?"));
			}

			try
			{
				string actionName = anInfo.Name;

				// include standard platform
				if (actionName == "AddPlatformFromMenu")
				{
					// checking if requested spl embedded more then once
					AlfaRefArray rfarEl = Cntx.GetAllObjectsRecursive(platRef, "ConsistsOf");

					// Rejects a standard platform that is already reachable anywhere through
					// ConsistsOf, not just at the top level.
					if (rfarEl.Contains(anInfo.Reference))
						throw new AlfaSolutionException(SolTr.Translate("A standard platform has already been embedded."));

					Cntx.AddRelation(platRef, "ConsistsOf", anInfo.Reference);
				}
				// or copy standard platform from menu
				else if (actionName == "CopyPlatformFromMenu")
					PlatformManager.AddStandardPlatform(Cntx, platRef, anInfo.Reference, AlfaReference.Empty);
				// or replace existing LocalComponent
				else if (actionName == "PLC_Replace")
				{
					// PLC_Replace keeps the selected component's identity. It clears its content,
					// copies the chosen source into it, restores its ID, sets Owner and then
					// deletes the source.
					AlfaRefArray rfarSels = anObject.GetSelection();

					if (rfarSels.Count == 0)
						return;

					ComponentManager cmpMgr = SolutionFactory.CreateComponentManager(this.Cntx);

					AlfaReference rfTarget = rfarSels[0];
					AlfaInstance targInst = Cntx.GetInstanceForUpdate(rfTarget);

					// The ID is read before clearing and written back after the copy, so the
					// target ends with its original ID.
					string sID = Cntx.GetStrValue(targInst, "ID");
					cmpMgr.ClearLocalComponent(rfTarget);

					AlfaInstance targSource = Cntx.GetInstance(anInfo.Reference);

					Hashtable hshCopyMap = new Hashtable();
					cmpMgr.CopyLocalComponent(targSource, targInst, hshCopyMap);
					targInst.PutValue("ID", sID);
					Cntx.AddRelation(targInst.Reference, "Owner", anObject.BaseReference);

					// delete the component with its children
					Cntx.DeleteInstance(anInfo.Reference);
				}
				else
				{
					// Without axes the cell actions quietly do nothing here, unlike
					// OnCreateInstance which reports an error.
					if (tierRefs.Count == 0 || layerRefs.Count == 0)
						return;

					if (anInfo.Row < 1 || ((anInfo.Row - 1) >= layerRefs.Count) || anInfo.Column < 1 || ((anInfo.Column - 1) >= tierRefs.Count))
						throw new AlfaSolutionException(SolTr.Translate("Cell where you drop object is invalid."));

					actionName = anInfo.Name;

					// Both actions attach the chosen existing local component at the cell's tier
					// and layer.
					if (actionName == "&PLC_Add" || actionName == "&AddLocalComponent")
					{
						AlfaReference tierRef = tierRefs[anInfo.Column - 1];
						AlfaReference layerRef = layerRefs[anInfo.Row - 1];

						PlatformManager.AttachLocalComponent(Cntx, platRef, anInfo.Reference, tierRef, layerRef);
					}
					else if (actionName == "&AddPlatform")
					{
						AlfaReference tierRef = AlfaReference.Empty;
						AlfaReference layerRef = AlfaReference.Empty;

						if (anInfo.Column - 1 < tierRefs.Count)
							tierRef = tierRefs[anInfo.Column - 1];

						if (anInfo.Row - 1 < layerRefs.Count)
							layerRef = layerRefs[anInfo.Row - 1];

						// The validation above already guarantees both indices are in range, so
						// the Empty defaults are not used on this path.
						PlatformManager.InsertPlatformAsCopy(Cntx, platRef, anInfo.Reference, tierRef, layerRef, AlfaReference.Empty);
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// DeleteDerived removes the components tied to the item's standard platform. For other
		/// deletions this handler only refuses items that belong to embedded platforms and deletes
		/// nothing itself.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// delete standard platform element and associated local components
				if (anInfo.Name == "DeleteDerived")
				{
					// An item without a StandardPlatform value makes DeleteDerived do nothing.
					AlfaReference rfBase = Cntx.GetRefValue(anInfo.Reference, "StandardPlatform");

					if (!rfBase.IsEmpty)
						PlatformManager.DeleteAssociatedComponents(Cntx, anObject.BaseReference, rfBase);
				}
				else
				{
					AlfaReference rfRef = anInfo.Reference;

					if (!selfElDict.ContainsKey(rfRef))
						throw new AlfaSolutionException(SolTr.Translate("The component belongs to an embedded platform and cannot be deleted."));
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// DetachSPL unlinks a whole embedded standard platform; other detaches apply only to the
		/// base object's own components.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// detach standard platform
				if (anInfo.Name == "DetachSPL")
				{
					AlfaReference rfBase = Cntx.GetRefValue(anInfo.Reference, "Owner");

					// The owner's entry in topSPLDict lists what is removed from the platform's
					// ConsistsOf relation; an owner not in the dictionary leaves everything
					// unchanged.
					if (!rfBase.IsEmpty && topSPLDict.TryGetValue(rfBase, out AlfaRefArray rfar))
					{
						foreach (AlfaReference rf in rfar)
							Cntx.RemoveRelation(platRef, "ConsistsOf", rf);
					}
				}
				else
				{
					AlfaReference rfRef = anInfo.Reference;

					if (!selfElDict.ContainsKey(rfRef))
						throw new AlfaSolutionException(SolTr.Translate("The component belongs to an embedded platform and cannot be removed. "));

					// Reached only for own elements, because the check above throws for embedded
					// ones.
					PlatformManager.DetachComponent(Cntx, platRef, anInfo.Reference);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Rewrites the navigation target before navigation happens; other action names pass
		/// through unchanged.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string actionName = anInfo.Name;

				// redirect to the base object rather then to the platform
				if (actionName == "Navigate")
				{
					// The corner cell holds platRef, so navigating from it opens the base object
					// instead of the platform.
					if (anInfo.Reference.Equals(platRef))
						anInfo.Reference = anObject.BaseReference;
				}
				else if (actionName == "NavigateToBase")
					anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
				else if (actionName == "NavigateToSPL")
				{
					// Prefers the platform the item was derived from and falls back to its owner,
					// which covers embedded items.
					AlfaReference rfPlt = Cntx.GetRefValue(anInfo.Reference, "StandardPlatform");

					if (rfPlt.IsEmpty)
						rfPlt = Cntx.GetRefValue(anInfo.Reference, "Owner");

					anInfo.Reference = rfPlt;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Moves an item to another body cell by rewriting its Tier and Layer; copy drops and drops
		/// outside the body cells change nothing here.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
		public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The drop target position comes from the argument, not from anInfo's own Row and
				// Column.
				AlfaActionDropInfo actDropInfo = (AlfaActionDropInfo)anInfo.Argument;

				if (actDropInfo.Row >= 1 && (actDropInfo.Row - 1) < layerRefs.Count && actDropInfo.Column >= 1 && (actDropInfo.Column - 1) < tierRefs.Count)
				{
					AlfaReference tierRef = tierRefs[actDropInfo.Column - 1];
					AlfaReference layerRef = layerRefs[actDropInfo.Row - 1];

					Cntx.GetRefValue(anInfo.Reference, "Owner");
					Cntx.GetRefValue(anInfo.Reference, "Component");

					// if not copy
					if (!actDropInfo.Copy)
					{
						// just replace tier and layer
						Cntx.AddRelation(anInfo.Reference, "Tier", tierRef);
						// Layer is set after Tier; both come from the same Row - 1 and Column - 1
						// mapping as the other handlers.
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
		/// Supplies the picker data for add and replace actions, using the data sets OnGetData
		/// prepared.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string actionName = anInfo.Name;

				if (actionName == "&AddLocalComponent")
				{
					// Both add actions require the platform to be linked to an object before
					// offering anything.
					AlfaReference rf = Cntx.GetRefValue(platRef, "Object");

					if (rf.IsEmpty)
						throw new AlfaSolutionException(SolTr.Translate("The application/component has not been assigned a platform."));

					if (AlfaDataSet.IsNullOrEmpty(dsUnassignedLocal))
						throw new AlfaSolutionException(SolTr.Translate("There are no local components to add to the platform."));

					anInfo.SelectorInfo.DataSet = dsUnassignedLocal;
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
					anInfo.SelectorInfo.Caption = "Select local compontent";
				}
				else if (actionName == "&PLC_Add")
				{
					AlfaReference rf = Cntx.GetRefValue(platRef, "Object");
					if (!rf.IsEmpty)
					{
						if (AlfaDataSet.IsNullOrEmpty(dsUnassignedPLC))
							throw new AlfaSolutionException(SolTr.Translate("There are no proposed local components to add to the platform."));

						anInfo.SelectorInfo.DataSet = dsUnassignedPLC;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.Caption = "Select proposed local compontent";
					}
					else
						throw new AlfaSolutionException(SolTr.Translate("The application/component has not been assigned a platform."));
				}
				else if (actionName == "PLC_Replace")
				{
					AlfaRefArray rfarSels = anObject.GetSelection();

					if (rfarSels.Count == 0)
						return;

					// When the selected item already has a recorded proposal, the first one is
					// returned directly and no picker opens.
					if (lcrDict.TryGetValue(rfarSels[0], out AlfaRefArray child_rfar))
					{
						AlfaRefArray rfResult = new AlfaRefArray(child_rfar[0]);

						anInfo.ForcedResult = rfResult;
					}
					else
					{
						AlfaStrArray.FromCommaString("ID,Name,Version");
						// Otherwise all ProposedLocalComponent objects of the base with the
						// current stereotype are offered, with multi-select enabled.
						AlfaDataSet propDS = ApplicationManager.GetClassLocalComponentsDataSet(Cntx, anObject.BaseReference, "ProposedLocalComponent", stereotype);

						if (!AlfaDataSet.IsNullOrEmpty(propDS))
						{
							anInfo.SelectorInfo.DataSet = propDS;
							anInfo.SelectorInfo.MultiSelect = true;
							anInfo.SelectorInfo.Caption = "Select Proposed Local Component To Add";
							anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						}
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Runs the base handling first, then handles PLC_Include. That action turns a proposed
		/// component into a new LocalComponent by copying it, setting Owner to the base object and
		/// deleting the proposal.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnExecuteAction(anObject, anInfo);

				string actionName = anInfo.Name;

				if (actionName == "PLC_Include")
				{
					// create new local component from Proposed
					AlfaInstance newInst = Cntx.CreateInstance("LocalComponent");

					// copy propertie from Proposed
					AlfaInstance instSrc = Cntx.GetInstance(anInfo.Reference);
					Hashtable hshCopyMap = new Hashtable();

					SolutionFactory.CreateComponentManager(this.Cntx).CopyLocalComponent(instSrc, newInst, hshCopyMap);
					Cntx.AddRelation(newInst.Reference, "Owner", anObject.BaseReference);

					// The proposal is deleted only after the copy and the Owner link succeed; a
					// failure earlier leaves it in place.
					Cntx.DeleteInstance(anInfo.Reference);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// AxesQuickEdit redirects the edit to the platform view instance, which holds the layers
		/// and tiers shown as axes.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaMatrix anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "AxesQuickEdit")
				{
					AlfaInstance pv = PlatformManager.GetPlatformViewInstance(Cntx, platRef, true);
					anInfo.Reference = pv.Reference;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Enables the four add buttons only while the current cell is a body cell, with the same
		/// bounds as the drop handlers.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnSelectionCommited")]
		public void OnSelectionCommited(AlfaMatrix anObject)
		{
			try
			{
				if (anObject.CurrentCell != null)
				{
					AlfaMatrixCell currentCell = anObject.CurrentCell;

					// For example cell row 0, column 2 is a tier header, so the add buttons are
					// disabled.
					bool isCellValid = currentCell.Row >= 1 && (currentCell.Row - 1) < layerRefs.Count && currentCell.Column >= 1 && (currentCell.Column - 1) < tierRefs.Count;

					AlfaButton btn = anObject.FindButtonByName("&AddLocalComponent");

					if (btn != null)
						btn.Enabled = isCellValid;

					btn = anObject.FindButtonByName("&AddComponent");

					if (btn != null)
						btn.Enabled = isCellValid;

					btn = anObject.FindButtonByName("&AddPlatform");

					if (btn != null)
						btn.Enabled = isCellValid;

					btn = anObject.FindButtonByName("&PLC_Add");

					if (btn != null)
						btn.Enabled = isCellValid;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		/// <summary>
		/// Draws the image in form of X depenting on the value in the bComplient. 
		/// If the value is TRUE the image color is GREEN else if the value is FALSE the image color is RED
		/// </summary>
		/// <param name="anItem"></param>
		/// <param name="bComplient"></param>
		private void CreateComplientDecoration(AlfaMatrixItem anItem, bool bComplient)
		{
			// Placed at the bottom right so it does not overlap the mandatory mark at the bottom
			// left; fore and back colours are set equal.
			MatrixTextItem textItem = new MatrixTextItem(Cntx.ModelSource.GuiScheme, "X", MatrixTextItemType.BottomRight);

			if (bComplient)
			{
				textItem.BColor = Color.Green;
				textItem.FColor = Color.Green;
			}
			else
			{
				textItem.BColor = Color.Red;
				textItem.FColor = Color.Red;
			}

			anItem.TextItems.Add(textItem);
		}

		/// <summary>
		/// Draws an image in the form of "!" which implies that the Compnent is compulsory
		/// </summary>
		/// <param name="anItem"></param>
		/// <param name="bMandatory"></param>
		private void CreateMandatoryDecoration(AlfaMatrixItem anItem, bool bMandatory)
		{
			if (!bMandatory) return;

			// Nothing is drawn for non-mandatory items, so only mandatory items carry this mark.
			MatrixTextItem textItem = new MatrixTextItem(Cntx.ModelSource.GuiScheme, "!", MatrixTextItemType.BottomLeft);
			textItem.BColor = Color.Yellow;
			textItem.BorderColor = Color.Red;

			anItem.TextItems.Add(textItem);
		}

		/// <summary>
		/// Adjoints associated proposed local components to the self element
		/// </summary>
		private AlfaRefArray PrepareProposedComponents(AlfaReference aBaseRef)
		{
			// adjoin proposed local components
			AlfaSql sql = new AlfaSql("ProposedLocalComponent", "ReplacedObject", "");
			// Returns every ProposedLocalComponent owned by the base and rebuilds lcrDict as a
			// side effect. For example P1 and P2 replacing L1 give lcrDict[L1] = [P1, P2]; P3
			// without ReplacedObject is returned but not mapped.
			sql.Where = "Owner Contains '" + aBaseRef + "'";

			// A non-empty stereotype wraps the owner condition in an AND with a stereotype match.
			if (stereotype != "")
				sql.Where = "(AND Stereotype = '" + stereotype + "' " + sql.Where + ")";

			// The dictionary is created before the query, so with no results it is empty rather
			// than null.
			lcrDict = new Dictionary<AlfaReference, AlfaRefArray>();

			// to avoid duplicated in map!
			AlfaDataSet propDS = Cntx.GetDataSet(sql);

			if (AlfaDataSet.IsNullOrEmpty(propDS))
				return new AlfaRefArray();

			for (int ii = 0; ii < propDS.Count; ii++)
			{
				AlfaReference lccRef = propDS[ii].Reference;
				AlfaReference isReplyRef = propDS.GetReference(ii, "ReplacedObject");

				// Only proposals naming a replaced object are recorded, and several proposals for
				// one object share a list.
				if (!isReplyRef.IsEmpty)
				{
					if (!lcrDict.TryGetValue(isReplyRef, out AlfaRefArray l_rfar))
					{
						l_rfar = new AlfaRefArray();
						lcrDict.Add(isReplyRef, l_rfar);
					}

					l_rfar.Add(lccRef);
				}
			}

			return propDS.GetRowsReferences();
		}

		/// <summary>
		///  After executing an action, Enabled/Disabled status of all buttons gets reset.
		/// UpdateButtons() called to maintain Enable/Disabled behavior of the buttons.
		/// </summary> 
		protected override void UpdateButtons(AlfaMatrix anObject)
		{
			// Base state is applied first, then &PLC_Add is enabled only when there are unassigned
			// rows to offer.
			base.UpdateButtons(anObject);

			AlfaButton btn = anObject.FindButtonByName("&PLC_Add");

			if (btn != null)
				btn.Enabled = !AlfaDataSet.IsNullOrEmpty(dsUnassignedPLC);
		}
		#endregion
	}
}
