/*
 * Serves the list of integration connections of one class and builds copies of a connection.
 * OnGetData looks up the class from the base reference and points the Create button at it. It then
 * queries the common columns plus the responsible user's name through a left join on Person, and
 * lets CustomizeDataAppearance attach translated captions. GetShowProperties and
 * CustomizeDataAppearance are virtual, so a subclass can change the column list and the captions
 * together. OnDuplicateInstance fills the target instance of a copy from the source connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass(AlfaPo.PresentationObjectHandler)]
    public class CONF_IntegrationConnectionsDataSet : AlfaExecutable
    {
        /// <summary>
        /// Unqualified property names shared by every connection class. GetShowProperties prefixes
        /// them with the class name, and those prefixed names must match the columns
        /// CustomizeDataAppearance looks up.
        /// </summary>
        protected static readonly string[] _commonProperties = new[] {"Name", "ID", "Status", "Connection", "LAST_UPDATE", };

        /// <summary>
        /// Returns class-qualified names, e.g. for class X the first entry becomes X.Name;
        /// OnGetData joins them with commas.
        /// </summary>
        protected virtual IEnumerable<string> GetShowProperties(string aClassName)
        {
            return _commonProperties.Select(s => aClassName + "." + s);
        }

        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnGetData)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                var cl = Cntx.FindClassById(anObject.BaseReference.ClassId);
                // An unknown class leaves the data set unset and stops without an error.
                if (cl == null)
                    return;
                AlfaButton b = anObject.FindButtonByName("Create");

                if (b != null)
                {
                    b.ClassName = cl.Name;
                    // The caption is the translated word Create, a space, the translated class
                    // caption and an ellipsis.
                    b.Caption = SolTr.Translate("Create") + " " + CommonUtil.GetClassTrCaption(cl) + "...";
                }

                var className = cl.Name;
                // Person.USER_NAME is appended separately because it comes from the joined table,
                // not from the connection class.
                var showProps = string.Join(",", GetShowProperties(className)) + ",Person.USER_NAME";

                var sql = new AlfaSql(className, showProps, "Name");
                // A left join keeps connections that have no responsible user in the result.
                sql.Join = "LEFTJOIN Person ON Person.REFSTR = " + className + ".ResponsibleUser";

                var ds = Cntx.GetDataSet(sql);
                // A fresh info object has to exist before CustomizeDataAppearance, which writes
                // the column captions into it.
                ds.Info = new AlfaDataSetInfo();

                CustomizeDataAppearance(className, ds);

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Any failure is reported through the presentation object's error state instead of
                // leaving the handler.
                anObject.ErrorState.Set(ex);
            }
        }

        protected virtual void CustomizeDataAppearance(string aClassName, AlfaDataSet aDs)
        {
            var dsInfo = aDs.Info;

            // Adds a caption only when the column exists in the data set, so a subclass that drops
            // a property from GetShowProperties causes no error here.
            void createColInfo(string caption, string aColName)
            {
                var colIndex = aDs.GetColIndex(aColName);
                if (colIndex >= 0)
                    dsInfo.CreateColInfo(caption, colIndex);
            }

            createColInfo(SolTr.Translate("Name"), aClassName + ".Name");
            createColInfo(SolTr.Translate("ID"), aClassName + ".ID");
            createColInfo(SolTr.Translate("Status"), aClassName + ".Status");
            createColInfo(SolTr.Translate("Connection"), aClassName + ".Connection");
            // This column name matches the joined field appended in OnGetData.
            createColInfo(SolTr.Translate("Responsible User"), "Person.USER_NAME");
            createColInfo(SolTr.Translate("Last Update Date"), aClassName + ".LAST_UPDATE");
        }

        /// <summary>
        /// Registered with no body, so this event and the add event below do nothing here.
        /// </summary>
        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnCreateInstance)]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnAddInstance)]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnDuplicateInstance)]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only the CreateAsCopy action is handled; other duplicate actions leave the
                // instance untouched.
                if (anInfo.Name == "CreateAsCopy")
                {
                    var refInst = Cntx.GetInstance(aSrcRef);
                    if (refInst == null)
                        throw new AlfaSolutionException(SolTr.Translate("Selected connection no longer exists."));

                    var inst = anInfo.Instance;
                    // Reuses an instance already supplied with the action, or creates one of the
                    // source's class. Either way it is handed back through anInfo.
                    if (inst == null)
                        inst = Cntx.CreateInstance(refInst.Class.Name);
                    anInfo.Instance = inst;

                    // Properties that every connection class shares are copied first; the switch
                    // below adds the ones specific to each class.
                    Cntx.ModelSource.CopyInstance(refInst, inst, "Description,Status,Documents,ResponsibleOrganization,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups");

                    // Classes not listed here get only the common properties.
                    switch (refInst.Class.Name)
                    {
                        case SolCl.Briritor_DBConnection:
                            Cntx.ModelSource.CopyInstance(refInst, inst, "AllowedClasses,Connection");
                            break;
                        case SolCl.GenericREST_DBConnection:
                            Cntx.ModelSource.CopyInstance(refInst, inst, "Connection");
                            break;
                        case SolCl.ARIS_DBConnection:
                            Cntx.ModelSource.CopyInstance(refInst, inst, "Connection,Tenant,Database,MethodFilter,SC_Version");
                            break;
                        case SolCl.BriritorLocalDatasetsConnection:
                            Cntx.ModelSource.CopyInstance(refInst, inst, "Connection");
                            break;
                        case "CentraSite Connection":
                            Cntx.ModelSource.CopyInstance(refInst, inst, "Connection,AutoServiceUpdate");
                            break;
                    }

                    // The name is set last, e.g. a source named Alpha gives Copy of Alpha.
                    inst.PutValue("Name", "Copy of " + Cntx.GetStrValue(refInst, "Name"));
                    ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, inst);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
