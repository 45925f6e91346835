/*
 * Supplies a presentation grid listing data connection instances. The handler reads every global
 * property of the object's class, then copies five values per row into a fixed-column dataset,
 * adding the branch to the application name when one is set.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace Briritor.Extensions.Apptio
{
    [AlfaClass("PresentationObjectHandler")]
    public class ApptioDataConnectionPOHandler : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // An unknown class leaves the presentation object's data set untouched.
            AlfaClass anClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
            if (anClass == null) return;
            // Selects all global properties by print name, so every column located below by name
            // is present in the result.
            string sSelectProp = string.Join(",", anClass.GlobalProperties.GetPrintNames());
            AlfaSql anSql = new AlfaSql(anClass.Name, sSelectProp);
            AlfaDataSet anResultDs = Cntx.GetDataSet(anSql);

            AlfaDataSet anCloneDs = new AlfaDataSet();
            anCloneDs.AddColumn(ApptioConstants.ApptioDBCon_Property_Id.Datum, AlfaValueType.String, false);
            anCloneDs.AddColumn(ApptioConstants.ApptioDBCon_Property_Name.Datum, AlfaValueType.String, false);
            anCloneDs.AddColumn(ApptioConstants.ApptioDBCon_Property_Environment.Datum, AlfaValueType.String, false);
            anCloneDs.AddColumn(ApptioConstants.ApptioDBCon_Property_EnvName.Datum, AlfaValueType.String, false);
            anCloneDs.AddColumn(ApptioConstants.ApptioDBCon_Property_ApplicationName.Datum, AlfaValueType.String, false);

            anCloneDs.Info = new AlfaDataSetInfo();
            // Column positions 0–4 match the AddColumn order above. The ID column is 60 wide and
            // the others 100.
            anCloneDs.Info.CreateColInfo(ApptioConstants.ApptioDBCon_Property_Id.TranslatedDatum.ToString(), 0, 60);
            anCloneDs.Info.CreateColInfo(ApptioConstants.ApptioDBCon_Property_Name.TranslatedDatum.ToString(), 1, 100);
            anCloneDs.Info.CreateColInfo(ApptioConstants.ApptioDBCon_Property_Environment.TranslatedDatum.ToString(), 2, 100);
            anCloneDs.Info.CreateColInfo(ApptioConstants.ApptioDBCon_Property_EnvName.TranslatedDatum.ToString(), 3, 100);
            anCloneDs.Info.CreateColInfo(ApptioConstants.ApptioDBCon_Property_ApplicationName.TranslatedDatum.ToString(), 4, 100);
  
            // Source columns are located by name once, so the query's column order does not
            // matter.
            int iIDIndex = anResultDs.GetColIndex(ApptioConstants.ApptioDBCon_Property_Id.Datum);
            int iNameIndex = anResultDs.GetColIndex(ApptioConstants.ApptioDBCon_Property_Name.Datum);
            int iEnvIndex = anResultDs.GetColIndex(ApptioConstants.ApptioDBCon_Property_Environment.Datum);
            int iEnvNameIndex = anResultDs.GetColIndex(ApptioConstants.ApptioDBCon_Property_EnvName.Datum);
            int iAppNameIndex = anResultDs.GetColIndex(ApptioConstants.ApptioDBCon_Property_ApplicationName.Datum);
            int iAppBranchIndex = anResultDs.GetColIndex(ApptioConstants.ApptioDBCon_Property_AppBranches.Datum);

            foreach (var row in anResultDs.Rows)
            {
                AlfaDataSetRow anRow = anCloneDs.AddEmptyRow();
                // Each grid row keeps the reference of its source instance.
                anRow.Reference = row.Reference;
                anRow.Values[0].Set(row.GetString(iIDIndex, true));
                anRow.Values[1].Set(row.GetString(iNameIndex, true));
                anRow.Values[2].Set(row.GetString(iEnvIndex, true));
                anRow.Values[3].Set(row.GetString(iEnvNameIndex, true));
                string sAppName = row.GetString(iAppNameIndex, true);
                string sBranch = row.GetString(iAppBranchIndex, true);
                // A branch changes the shown application name. For example, application "Cost"
                // with branch "dev" is shown as "-Cost_(dev)", while a blank branch leaves "Cost"
                // unchanged.
                if (!string.IsNullOrWhiteSpace(sBranch))
                {
                    sAppName = $"-{sAppName}_({sBranch})";
                }
                anRow.Values[4].Set(sAppName);
            }

            anObject.DataSet = anCloneDs;
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {

        }
    }
}
