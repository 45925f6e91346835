/*
 * Drives an editable matrix view of an IT master plan. OnGetData builds an ITMasterMap from the
 * map instance in mapRef, pins several of its display settings, reads it, and fills the matrix
 * with items, colors, hints and a legend, or with a reduced notepad view. The map it leaves in the
 * inherited map field is used by the action hooks. Those hooks turn a clicked cell into X/Y
 * positions for new business support states, fill selector lists from the map's preferred objects,
 * and publish the map through the presentation object's Globals for later edit steps. The create,
 * add and edit hooks read map, so they depend on OnGetData having set it first; each hook with a
 * catch records failures in the object's ErrorState instead of throwing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Registered as a presentation object handler; Cntx, mapRef, map, lastMarker, bluePrintOffset
	/// and bsClassName are inherited from ITMap_Handler or its ancestors, and the constructor sets
	/// bsClassName to TacticalBusinessSupport.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class ITMPM_MatrixHandler : ITMap_Handler
	{
		public ITMPM_MatrixHandler()
			: base()
		{
            bsClassName = "TacticalBusinessSupport";
		}

		#region Property OnGetData

		/// <summary>
		/// Rebuilds the map and the whole matrix on every call, in a fixed order, because later
		/// steps work on what earlier ones have read or created.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaMatrix anObject)
		{
			try
			{
				Init(anObject);

                // The master plan is taken from the map instance itself and handed to the new
                // ITMasterMap together with mapRef.
                AlfaReference masterPlanRef = Cntx.GetRefValue(mapRef, "ITMasterPlan");
                map = new ITMasterMap(Cntx, mapRef, masterPlanRef);
				map.ReadSettings(anObject.ContextReference, null);
				// These assignments come after ReadSettings and override the stored settings, so
				// this view always uses level 0 on both axes, the XY axis, no aggregation, no
				// consolidation and no model filter, whatever the user configured.
				map.AggregateStates = false;
				map.XLevel = 0;
				map.YLevel = 0;
				map.Axis = "XY";
				map.AppConsolidation = false;
				map.ICTConsolidation = false;
				map.ModelFilterRef = AlfaReference.Empty;
                map.IgnoreAspectsForJoining = false;
				// Read runs after the overrides so they apply to the loaded data; SetButtons must
				// follow the assignment of map, because it does nothing while map is null.
				map.Read();
				SetButtons(anObject);

				map.ReadBluePrint();
				bluePrintOffset = map.BluePrintOffset;

                // Appraisal indicators are loaded only when the map shows business appraisals.
                if (map.ShowBusinessAppraisal)
					ReadBusinessAppraisalIndicators();

				SetMatrixSize(anObject);
				// Only a 0 by 0 matrix stops here, leaving it with no items, hints or legend; a
				// matrix with one dimension zero goes on.
				if (anObject.MatrixSize.Width == 0 && anObject.MatrixSize.Height == 0)
					return;

				// In notepad mode, items are created with moving and editing turned off and hints
				// are added. The method returns before layout, colors, time info, markers,
				// relationships and the legend.
				if (map.ShowNotepad)
				{
					CreateMapItems(anObject, anObject.ViewMode, false, false, false, false);
					CreateCellHints(anObject);
					anObject.CaptionBarString = SolTr.Translate("The notepad is activated.");
					return;
				}

				// Whether the X and Y objects can be dragged comes from the map, while editing on
				// double click and on relation set are always enabled in the normal view.
				bool isXObjectMoveable = map.IsXObjectMoveable();
				bool isYObjectMoveable = map.IsYObjectMoveable();

                bool editOnDblClick = true;
                bool editOnRelset = true;

				CreateMapItems(anObject, anObject.ViewMode, isXObjectMoveable, isYObjectMoveable, editOnDblClick, editOnRelset);

				MatrixUtil mu = new MatrixUtil();
				// Horizontal layout optimization is skipped when the map uses the condensed
				// layout.
				if (!map.CondensedLayout)
					mu.OptimizeLayoutHor(anObject, "UserData");

				// The custom color map is built from the base object first, because
				// SetItemsCustomColor applies it to the items just created.
				map.CrateCustomColorMap(anObject.BaseReference);
				SetItemsCustomColor(anObject);

				CreateTimeInfo(anObject);

				// A non-empty inherited lastMarker makes the rebuild mark matching items again.
				if (!string.IsNullOrEmpty(lastMarker))
					mu.MarkEqualItems(anObject, lastMarker);

				CreateCellHints(anObject);
				ShowDirecrRelationships(anObject);

				CreateLegend(anObject);
			}
			catch (System.Exception ex)
			{
				// Failures are stored as errors in ErrorState, leaving the matrix as far as it was
				// built.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		#endregion

		#region Property OnCreateInstance

        /// <summary>
        /// Prepares a new instance for the button named by anInfo.Button.Parameters; a parameter
        /// that matches no case leaves anInfo as it was.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Button.Parameters)
				{
					case "StateObject":
                        {
                            AlfaMatrix matrix = (AlfaMatrix)anObject;
                            // Turns the clicked cell into a map position by removing the fixed
                            // header rows and columns. For example, column 3 with one fixed column
                            // gives xpos 2, while a drop on a header cell gives a negative value
                            // and the drag-and-drop error.
                            int xpos = anInfo.Column - matrix.FixedColCount;
                            int ypos = anInfo.Row - matrix.FixedRowCount;
                            if (xpos < 0 || ypos < 0)
                                throw new AlfaSolutionException(SolTr.Translate("Add the object to the matrix via drag-and-drop."));

                            ITMasterMap objectMap = (ITMasterMap)map;
                            // The map creates the state at that position and the state is tied to
                            // the map's base plan. The map is then placed in Globals under ITMap,
                            // with ViewPoint set to ITMap, for the following edit steps.
                            anInfo.Instance = objectMap.CreateNewStateForVirtualObject(anInfo.Reference, xpos, ypos);
                            anInfo.Instance.PutValue("ITMasterPlan", objectMap.BasePlanRef);
                            anObject.Globals["ViewPoint"] = "ITMap";
                            anObject.Globals["ITMap"] = map;

                            break;
                        }
                    case "StateObject_Strategic":
						{
							AlfaMatrix matrix = (AlfaMatrix)anObject;
							int xpos = anInfo.Column - matrix.FixedColCount;
							int ypos = anInfo.Row - matrix.FixedRowCount;
							if (xpos < 0 || ypos < 0)
								throw new AlfaSolutionException(SolTr.Translate("Add the object to the matrix via drag-and-drop."));

							ITMasterMap objectMap = (ITMasterMap)map;
                            // A strategic business support needs a selected IT strategy; without
                            // one the error tells the user to pick a strategy and update the view.
                            if(objectMap.StrategyRef.IsEmpty)
                                throw new AlfaSolutionException(SolTr.Translate("An IT strategy has to be selected before creating a strategic business support.") + "\r\n" + 
                                                                SolTr.Translate("Select an IT strategy and update the view."));

							anInfo.Instance = objectMap.CreateNewStateForVirtualObject(anInfo.Reference, xpos, ypos);
                            // The strategic state is linked to the map's strategy instead of the
                            // master plan.
                            anInfo.Instance.PutValue("ITStrategy", map.StrategyRef);
							anObject.Globals["ViewPoint"] = "ITMap";
							anObject.Globals["ITMap"] = map;

							break;
						}

                    case "BusinessAppraisal":
                        {
                            // The appraisal is created by the map from the existing
                            // anInfo.Instance at the cell position; nothing is assigned back to
                            // anInfo.Instance and no Globals are set.
                            AlfaMatrix matrix = (AlfaMatrix)anObject;
                            int xpos = anInfo.Column - matrix.FixedColCount;
                            int ypos = anInfo.Row - matrix.FixedRowCount;
                            if (xpos < 0 || ypos < 0)
                                throw new AlfaSolutionException(SolTr.Translate("Add the object to the matrix via drag-and-drop."));

                            (map as ITMasterMap).CreateNewBusinessAppraisal(anInfo.Instance, xpos, ypos);
                            break;
                        }
				}
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

        #endregion

		#region Property OnAddInstance

		/// <summary>
		/// Adds through CreateNewState with anInfo.ClassName, or through CreateNewStrategicState,
		/// using the same cell check as OnCreateInstance but without setting Globals; other buttons
		/// go to the base handler.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Button.Parameters)
				{
					case "StateObject":
						{
							AlfaMatrix matrix = (AlfaMatrix)anObject;
							int xpos = anInfo.Column - matrix.FixedColCount;
							int ypos = anInfo.Row - matrix.FixedRowCount;
							if (xpos < 0 || ypos < 0)
								throw new AlfaSolutionException(SolTr.Translate("Add the object to the matrix via drag-and-drop."));

							ITMasterMap objectMap = (ITMasterMap)map;
							anInfo.Instance = objectMap.CreateNewState(anInfo.Reference, xpos, ypos, anInfo.ClassName);

							break;
						}

					case "StateObject_Strategic":
						{
							AlfaMatrix matrix = (AlfaMatrix)anObject;
							int xpos = anInfo.Column - matrix.FixedColCount;
							int ypos = anInfo.Row - matrix.FixedRowCount;
							if (xpos < 0 || ypos < 0)
								throw new AlfaSolutionException(SolTr.Translate("Add the object to the matrix via drag-and-drop."));

							ITMasterMap objectMap = (ITMasterMap)map;
                            // The same strategy check as in OnCreateInstance guards strategic
                            // additions.
                            if (objectMap.StrategyRef.IsEmpty)
                                throw new AlfaSolutionException(SolTr.Translate("An IT strategy has to be selected before creating a strategic business support.") + "\r\n" +
                                                                SolTr.Translate("Select an IT strategy and update the view."));

                            anInfo.Instance = objectMap.CreateNewStrategicState(anInfo.Reference, xpos, ypos);

							break;
						}

					default:
						base.OnAddInstance(anObject, anInfo);
						break;
				}
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		#endregion

        #region Property OnExecuteAction

        /// <summary>
        /// Adds nothing to the base action handling and, unlike the other hooks, has no catch of
        /// its own.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			base.OnExecuteAction(anObject, anInfo);
		}

		#endregion

		#region Property OnGetSelector

		/// <summary>
		/// Chooses the selector list by button name; the three groups differ only in the class id
		/// used to narrow the map's PreferedObjects, the columns shown and the caption.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string buttonName = anInfo.Button.Name;
				switch (buttonName)
				{
                    case "&SBS_ICTO":
					case "&TBS_ICTO":
						{
							// Narrows the PreferedObjects list using the ICTObject class id. When
							// nothing is left the case just breaks, so the base selector is not
							// used either.
							AlfaRefArray refarray = Cntx.GetRefArrayValue(mapRef, "PreferedObjects");
							refarray.RemoveIfClass(Cntx.GetClassId("ICTObject"), false);
							if (refarray.Count <= 0)
								break;

							AlfaDataSet dataSet = Cntx.GetDataSet(refarray, "ID,ShortName,Name", "Name,ShortName,ID");
							dataSet.Caption = SolTr.Translate("Preferred ICT Objects");
							anInfo.SelectorInfo.DataSet = dataSet;

							// The selectable classes are rebuilt from the classes of the listed
							// rows.
							anInfo.SelectorInfo.SelectableClasses.Clear();
							for (int i = 0; i < dataSet.Count; i++)
								anInfo.SelectorInfo.SelectableClasses.Adjoin(Cntx.GetClassName(dataSet[i].Reference));

							break;
						}

                    case "&TBS_APP":
                    case "&OBS_APP":
						{
							AlfaRefArray refarray = Cntx.GetRefArrayValue(mapRef, "PreferedObjects");
							refarray.RemoveIfClass(Cntx.GetClassId("Application"), false);
							if (refarray.Count <= 0)
								break;

							// Applications additionally bring their Version column.
							AlfaDataSet dataSet = Cntx.GetDataSet(refarray, "ID,ShortName,Name,Version", "Name,Version,ShortName,ID");
							dataSet.Caption = SolTr.Translate("Preferred Applications");
							anInfo.SelectorInfo.DataSet = dataSet;

							anInfo.SelectorInfo.SelectableClasses.Clear();
							for (int i = 0; i < dataSet.Count; i++)
								anInfo.SelectorInfo.SelectableClasses.Adjoin(Cntx.GetClassName(dataSet[i].Reference));

							break;
						}

                    case "&TBS_ORG":
                    case "&OBS_ORG":
                    case "&SBS_ORG":
						{
							AlfaRefArray refarray = Cntx.GetRefArrayValue(mapRef, "PreferedObjects");
							refarray.RemoveIfClass(Cntx.GetClassId("OrgaUnit"), false);
							if (refarray.Count <= 0)
								break;

							AlfaDataSet dataSet = Cntx.GetDataSet(refarray, "ID,ShortName,Name", "Name,ShortName,ID");
							dataSet.Caption = SolTr.Translate("Preferred Organizations");
							anInfo.SelectorInfo.DataSet = dataSet;

							anInfo.SelectorInfo.SelectableClasses.Clear();
							for (int i = 0; i < dataSet.Count; i++)
								anInfo.SelectorInfo.SelectableClasses.Adjoin(Cntx.GetClassName(dataSet[i].Reference));
							
							break;
						}

					default:
						base.OnGetSelector(anObject, anInfo);
						break;
				}				
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		#endregion

		#region Property OnBeforeNavigate

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public override void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string name = anInfo.Name;
				// Behaves like the base navigation except that errors are captured in ErrorState.
				base.OnBeforeNavigate(anObject, anInfo);
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		#endregion

        #region Property OnBeforeEdit

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "ChangeICTOVirtualName":
						// Redirects the edit to the object held in the Object property of the
						// clicked item.
						anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Object");
						break;

					case "CreateOperationalBusinessSupport":
						anObject.Globals["ViewPoint"] = "ITMap";
						// CanCreateOperationalBusinessSupport runs after ViewPoint is set but
						// before the map is published; if it throws, the error goes to ErrorState
						// and ITMap stays unset in Globals.
						map.CanCreateOperationalBusinessSupport(anInfo.Reference);
						anObject.Globals["ITMap"] = map;
						break;

					case "CreateTBSFromSBS":
						// Only publishes the map for the edit that follows.
						anObject.Globals["ITMap"] = map;
						break;

					default:
						base.OnBeforeEdit(anObject, anInfo);
						break;
				}
			}
			catch (System.Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		#endregion

        #region Partial Methods

        /// <summary>
        /// Sets button visibility from the map's flags; while map is null it returns without
        /// changes and without calling the base.
        /// </summary>
        protected override void SetButtons(AlfaPresentationObject anObject)
        {
            if(map == null)
                return;

            AlfaButton button = null;

            // In notepad mode the four creation buttons are hidden and only Notepad is shown;
            // outside it the reverse holds.
            button = anObject.FindButtonByName("StrategicBS");
            if (button != null)
                button.Visible = !map.ShowNotepad;

            button = anObject.FindButtonByName("TacticalBS");
            if(button != null)
                button.Visible = !map.ShowNotepad;

            button = anObject.FindButtonByName("OperationalBS");
            if (button != null)
                button.Visible = !map.ShowNotepad;

            button = anObject.FindButtonByName("&BusinessAppraisal");
            if (button != null)
                button.Visible = !map.ShowNotepad;

            button = anObject.FindButtonByName("Notepad");
			if (button != null)
				button.Visible = map.ShowNotepad;

			bool show = true;

            // Without a selected strategy, the strategic button is hidden again and both
            // conversions into strategic business support are disabled. The show flag is also
            // cleared, which hides the SBS buttons below.
            if (map.StrategyRef.IsEmpty)
            {
                button = anObject.FindButtonByName("StrategicBS");
                if (button != null)
                    button.Visible = false;

                anObject.EnableButton("CreateSBSFromOBS", false);
                anObject.EnableButton("CreateSBSFromTBS", false);
                show = false;
            }
            
            // The SBS selector buttons appear only with a strategy and outside notepad mode.
            AlfaStrArray sbsButtons = new AlfaStrArray("&SBS_ICTO,&SBS_ICTOV,&SBS_ORG,&SBS_SBB", ',');
            for (int i = 0; i < sbsButtons.Count; i++)
            {
                button = anObject.FindButtonByName(sbsButtons[i]);
                if (button != null)
                    button.Visible = show && !map.ShowNotepad;
            }

            // The checks from here on can only hide buttons: a flag that is turned off overrides
            // the visibility set above.
            if (!map.ShowTacticalBusinessSupport)
            {
                button = anObject.FindButtonByName("TacticalBS");
                if (button != null)
                    button.Visible = false;
            }

            if (!map.ShowOperationalBusinessSuport)
            {
                button = anObject.FindButtonByName("OperationalBS");
                if (button != null)
                    button.Visible = false;
            }

            if (!map.ShowBusinessAppraisal)
            {
                button = anObject.FindButtonByName("&BusinessAppraisal");
                if (button != null)
                    button.Visible = false;
            }

            // The base runs last, so anything it sets for a button overrides the choices made
            // here.
            base.SetButtons(anObject);
        }

        #endregion
    }
}
