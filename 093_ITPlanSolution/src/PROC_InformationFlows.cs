/*
 * Builds and edits the information-flow view of the base object. OnGetData runs two
 * "BPInformationFlow" queries: incoming flows, whose To contains the base reference, and outgoing
 * flows, whose From contains it. It then loads LevelID and Name for every endpoint in one fetch
 * and builds a five-column table with one row per flow whose two endpoints were both found.
 * Incoming rows fill the left side (Inputs, I, Object) and outgoing rows fill the right side
 * (Object, O, Outputs). OnAddInstance creates a new flow between the base object and a chosen
 * object, with the direction set by the pressed button. Both handlers catch exceptions and record
 * them in the presentation object's error state.
 */
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PROC_InformationFlows : AlfaExecutable
    {
        public PROC_InformationFlows()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaReference baseRef = anObject.BaseReference;

                // Predecessor flows: the base reference is inserted as quoted text into a Contains
                // filter on To.
                AlfaSql sql = new AlfaSql("BPInformationFlow", "Name,From,To");
                sql.Where = "To Contains '" + baseRef + "'";
                AlfaDataSet preds = Cntx.GetDataSet(sql);
                
                // The same query object is rebuilt rather than reused, so the successor filter on
                // From does not stack on the previous Where.
                sql = new AlfaSql("BPInformationFlow", "Name,From,To");
                sql.Where = "From Contains '" + baseRef + "'";
                AlfaDataSet succs = Cntx.GetDataSet(sql);

                // The From and To references of both result sets are gathered into one array, so a
                // single GetDataSet call below loads the level data for every endpoint.
                AlfaRefArray objRefs = preds.GetColumnRefArray("From");
                objRefs.Adjoin(preds.GetColumnRefArray("To"));
                objRefs.Adjoin(succs.GetColumnRefArray("From"));
                objRefs.Adjoin(succs.GetColumnRefArray("To"));
                
                AlfaDataSet bpData = Cntx.GetDataSet(objRefs, "LevelIDNum,LevelID,Name", "LevelIDNum");

                // The column order matters: the CreateColInfo calls below address these columns by
                // index 0 to 4.
                AlfaDataSet result = Cntx.CreateDataSet("", "");
                result.AddColumn("Inputs", AlfaValueType.StringArray, false);
                result.AddColumn("I", AlfaValueType.StringArray, false);
                result.AddColumn("Object", AlfaValueType.StringArray, false);
                result.AddColumn("O", AlfaValueType.StringArray, false);
                result.AddColumn("Outputs", AlfaValueType.StringArray, false);

                result.Info = new AlfaDataSetInfo();
                

                // A flow is skipped when either endpoint has no row in bpData (IndexOf returns
                // -1). Each added row is keyed by the flow's own reference.
                for (int i = 0; i < preds.Count; i++)
                {
                    AlfaReference fromRef = preds.GetReference(i, "From");
                    AlfaReference toRef = preds.GetReference(i, "To");
                    int fromIndex = bpData.Rows.IndexOf(fromRef);
                    int toIndex = bpData.Rows.IndexOf(toRef);
                    if (fromIndex != -1 && toIndex != -1)
                    {
                        // The label joins LevelID and Name with a space. For example, LevelID
                        // "1.2" and Name "Ordering" give "1.2 Ordering".
                        string fromL = bpData.GetCombinedString(fromIndex, "LevelID,Name", " ", true);
                        string toL = bpData.GetCombinedString(toIndex, "LevelID,Name", " ", true);
                        result.AddEmptyRow(preds[i].Reference);
                        // result.Count - 1 is the index of the row that AddEmptyRow just appended.
                        result.SetValue(result.Count - 1, "Inputs", fromL);
                        result.SetValue(result.Count - 1, "I", ">>");
                        result.SetValue(result.Count - 1, "Object", preds.GetString(i, "Name"));
                    }
                }

                for (int i = 0; i < succs.Count; i++)
                {
                    AlfaReference fromRef = succs.GetReference(i, "From");
                    AlfaReference toRef = succs.GetReference(i, "To");
                    int fromIndex = bpData.Rows.IndexOf(fromRef);
                    int toIndex = bpData.Rows.IndexOf(toRef);
                    if (fromIndex != -1 && toIndex != -1)
                    {
                        string fromL = bpData.GetCombinedString(fromIndex, "LevelID,Name", " ", true);
                        string toL = bpData.GetCombinedString(toIndex, "LevelID,Name", " ", true);
                        result.AddEmptyRow(succs[i].Reference);
                        result.SetValue(result.Count - 1, "Object", succs.GetString(i, "Name"));
                        result.SetValue(result.Count - 1, "O", ">>");
                        result.SetValue(result.Count - 1, "Outputs", toL);
                    }
                }

                // Indices 0 to 4 match the AddColumn order. The widths are 31, 3, 30, 3 and 31,
                // and the last column gets no explicit alignment.
                result.Info.CreateColInfo(SolTr.Translate("From Business Process"), 0, 31).Alignment = HorizontalAlignment.Center;
                result.Info.CreateColInfo("", 1, 3).Alignment = HorizontalAlignment.Center;
                result.Info.CreateColInfo(SolTr.Translate("Information Flow"), 2, 30).Alignment = HorizontalAlignment.Center;
                result.Info.CreateColInfo("", 3, 3).Alignment = HorizontalAlignment.Center;
                result.Info.CreateColInfo(SolTr.Translate("To Business Process"), 4, 31);

                ((PageableDataSetBasedPO)anObject).DataSet = result;

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Only the CreateInput and CreateOutput buttons are handled. For any other button,
        /// anInfo.Instance is left as it was.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string buttonName = anInfo.Button.Name;
                if(buttonName == "CreateInput" || buttonName == "CreateOutput")
                {
                    // A flow from an object to itself is refused before anything is created.
                    if(anObject.BaseReference.Equals(anInfo.Reference))
                    {
                        anObject.ErrorState.SetError(SolTr.Translate("The source and target object must be different."));
                        return;
                    }
                    // With CreateInput the chosen object is the source and the base object is the
                    // target; with CreateOutput the roles are swapped.
                    if(anInfo.Button.Name == "CreateInput")
                        anInfo.Instance = BusinessProcessManager.CreateInformationFlow(Cntx, anInfo.Reference, anObject.BaseReference);
                    else
                        anInfo.Instance = BusinessProcessManager.CreateInformationFlow(Cntx, anObject.BaseReference, anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
