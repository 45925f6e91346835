/*
 * Serves the list of baseline projects for one project, shown as a pageable grid. OnGetData clears
 * the bound data set and reads the view definition. It then selects the Project rows whose
 * BaselineOwner is the presentation's base reference, records Delete rights on each row, builds
 * column captions and widths, and binds the result. Actions either create a new baseline through
 * ProjectScenarioManager or go to the base handler. Deletions go to ProjectManager.DeleteProject,
 * and navigation from the list sets no view mode. Every handler catches its exceptions and records
 * them on the presentation object's error state instead of throwing.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ObdaLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for PRJ_Baselines.    
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_Baselines : ObjectRelationDataSet
    {
        public PRJ_Baselines() : base()
        {
            // Clears the clipboard flag inherited from ObjectRelationDataSet for this list.
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The data set is cleared before anything else. If the entry lookup returns early or
            // an exception is caught, no rows from an earlier call stay visible.
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                // ReadDefinition must run before vx is used below for the Project entry and the
                // fixed column count.
                ReadDefinition(anObject);

                // If the view definition has no Project entry, the method returns and the data set
                // stays null.
                AlfaClassEntry aBaseEntry = vx.Entries.Find("Project");
                if (aBaseEntry == null)
                {
                    return;
                }
                // ShowProps is a comma-separated list. It is split and rejoined to form the select
                // column list, and SortProps gives the ordering.
                AlfaStrArray aBaseShowProperties = new AlfaStrArray(aBaseEntry.ShowProps, ',');
                AlfaSql aBaseSql = new AlfaSql("Project", aBaseShowProperties.ToCommaString(), aBaseEntry.SortProps);
                // Only projects whose BaselineOwner equals the project shown in this presentation
                // are returned.
                aBaseSql.Where = string.Format("BaselineOwner = '{0}'", anObject.BaseReference);
                AlfaDataSet aDataSet = Cntx.GetDataSet(aBaseSql);

                // Remember delete rights on the base objects
                for (int i = 0; i < aDataSet.Count; i++)
                {
                    // Each returned row gets the Delete right in both the long-term and the
                    // short-term store. An empty result skips the loop.
                    Cntx.ModelSource.RightsManager.RememberLongTermRights(aDataSet[i].Reference, AccessRights.Delete);
                    Cntx.ModelSource.RightsManager.RememberShortTermRights(aDataSet[i].Reference, AccessRights.Delete);
                }

                // The Project class maps each returned column name to a property. Columns that
                // match no property get no column info.
                AlfaClass aClass = Cntx.ModelSource.FindClassByName("Project");
                // A new info object replaces whatever the query returned, with the frozen column
                // count taken from the view definition.
                aDataSet.Info = new AlfaDataSetInfo()
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };
                for (int i = 0; i < aDataSet.Columns.Count; i++)
                {
                    AlfaProperty aProperty = aClass.GetProperty(aDataSet.Columns[i]);
                    if (aProperty != null)
                    {
                        // The default width comes from the property, and only the caption differs
                        // between the two branches below.
                        int iWidth = AlfaDataSet.GetDataSetColDefaultWidth(aProperty);
                        // Handle CREATION_DATE here to present it with an explanatory name
                        if (aProperty.Name == "CREATION_DATE")
                        {
                            // The caption is a fixed translated text instead of the property
                            // caption.
                            aDataSet.Info.CreateColInfo(SolTr.Translate("Project Baseline Creation Date"), i, iWidth);
                        }
                        else
                        {
                            aDataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(aClass, aProperty, true), i, iWidth);
                        }
                    }
                }
                ((PageableDataSetBasedPO)anObject).DataSet = aDataSet;
            }
            catch (Exception anEx)
            {
                // DataSet is assigned only after every step succeeds, so after a failure the
                // presentation shows an error and no data.
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only CreateNewBaseline is handled here; any other action name goes to the base
                // handler.
                if (anInfo.Name == "CreateNewBaseline")
                {
                    // A base reference that resolves to no instance raises a translated exception,
                    // which the catch below records as an error.
                    AlfaInstance aProjectInstance = Cntx.GetInstance(anObject.BaseReference);
                    if (aProjectInstance == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The project cannot be found."));
                    }
                    ProjectScenarioManager aManager = new ProjectScenarioManager(Cntx);
                    aManager.CreateActionBaseline(aProjectInstance);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The instance chosen in the list is deleted through ProjectManager.DeleteProject,
                // not through the inherited delete.
                ProjectManager.DeleteProject(Cntx, anInfo.Reference);
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Every navigation started from this list is given ViewMode None.
                anInfo.ViewMode = AppViewMode.None;
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }
    }
}
