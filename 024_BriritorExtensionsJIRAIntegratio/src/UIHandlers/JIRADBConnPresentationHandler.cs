/*
 * Supplies the list data and the editor choice for JIRA DB connection objects in the presentation
 * layer. GetJIRAConnections queries the presented class for name, ID, description, data
 * connection, status and last update, plus the responsible user's name, then attaches translated
 * column headers. OnBeforeEdit picks the editor view from the connection's three level pattern
 * classes.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Security.Cryptography;

using ITPlanSolution;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using AlfaCore.DatabaseTableUsageModel;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data;


namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    [AlfaClass("PresentationObjectHandler")]
    public class JIRADBConnPresentationHandler : AlfaCore.AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void GetJIRAConnections(AlfaPresentationDataSet presentationObject)
        {
            try
            {
                // The class is found from the presented object's class ID, and its name prefixes
                // every selected column, the sort column and the join.
                AlfaClass cls = Cntx.FindClassById(presentationObject.BaseReference.ClassId);
                string columnList = String.Format("{0}.Name,{0}.ID,{0}.Description,{0}.DataConnection,{0}.Status,Person.USER_NAME,{0}.LAST_UPDATE", cls.Name);
                AlfaSql sql2main = new AlfaSql(cls.Name, columnList, cls.Name + ".Name");
                // The left join keeps connections whose ResponsibleUser matches no Person row.
                sql2main.Join = "LEFTJOIN Person ON Person.REFSTR = " + cls.Name + ".ResponsibleUser";
                AlfaDataSet result = Cntx.GetDataSet(sql2main);
                // Headers are created in a different order from the selected columns and are
                // mapped by looking up each column's index, so the two orders need not match.
                result.Info = new AlfaDataSetInfo();
                result.Info.CreateColInfo(ExtensionsTr.Translate("ID", true), result.GetColIndex(cls.Name + ".ID"));
                result.Info.CreateColInfo(ExtensionsTr.Translate("Name", true), result.GetColIndex(cls.Name + ".Name"));
                result.Info.CreateColInfo(ExtensionsTr.Translate("Description", true), result.GetColIndex(cls.Name + ".Description"));
                result.Info.CreateColInfo(ExtensionsTr.Translate("Status", true), result.GetColIndex(cls.Name + ".Status"));
                result.Info.CreateColInfo(ExtensionsTr.Translate("Data Connection", true), result.GetColIndex(cls.Name + ".DataConnection"));
                result.Info.CreateColInfo(ExtensionsTr.Translate("Responsible User", true), result.GetColIndex("Person.USER_NAME"));
                result.Info.CreateColInfo(ExtensionsTr.Translate("Last Updated Date", true), result.GetColIndex(cls.Name + ".LAST_UPDATE"));
                presentationObject.DataSet = result;
            }
            catch (IntegrationException e)
            {
                // Only IntegrationException is caught here; it is recorded on the presentation
                // object's error state.
                presentationObject.ErrorState.Set(e, AppError.Error);
                presentationObject.ErrorState.Error = AppError.Error;
            }
        }
        
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject presentationObject, AlfaActionInfo anInfo)
        {
            try
            {
                //Determine the editor view by checking the pattern classes selected for the levels
                string level1 = Cntx.GetStrValue(anInfo.Reference, "Level1PatternClass");
                string level2 = Cntx.GetStrValue(anInfo.Reference, "Level2PatternClass");
                string level3 = Cntx.GetStrValue(anInfo.Reference, "Level3PatternClass");
                if (level1.Equals("Project") || level2.Equals("Project") || level3.Equals("Project"))
                {
                    anInfo.View = "JIRA_Project_DBConnEditor";
                }
                else
                {
                    anInfo.View = "JIRA_Arch_DBConnEditor";
                }
            }
            catch (Exception e)
            {
                // Any failure is recorded on the error state, and anInfo.View is left as it was.
                presentationObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
