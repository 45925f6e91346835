/*
 * Builds a Gantt schedule of the applications related to the object the view is opened on, and
 * offers a button that writes the diagram to XML. OnGetData reads the time step, an object-state
 * filter and a variants flag from the context. It then resolves the base object to applications by
 * class, optionally rebuilds that list from the applications of their ICT objects, and filters the
 * rows. Both data sets then go to the inherited CreateGantt. Any action other than GenerateXml
 * goes to the base schedule.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class APPG_ApplicationsTimeSchedule : ObjectsTimeSchedule
    {
        public APPG_ApplicationsTimeSchedule()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                // The XML button is hidden when there is no expand manager or the expand manager
                // reports IsExpand; otherwise its visibility is left unchanged.
                AlfaButton cmdGenerateXml = anObject.FindButtonByName("GenerateXml");
                if (cmdGenerateXml != null)
                {
                    if (Cntx.ModelSource.ExpandManager == null || Cntx.ModelSource.ExpandManager.IsExpand)
                    {
                        cmdGenerateXml.Visible = false;
                    }
                }

                string sTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
                // An empty state means no state filter when rows are filtered further down.
                string sObjSelState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);
                // Cleared before the rebuild, so an early return below leaves no diagram from an
                // earlier call.
                anObject.GanttDiagram = null;
                
                bool bShowVariants = Cntx.GetBoolValue(anObject.ContextReference, "ShowVariants");

                AlfaRefArray arrSelRefs = new AlfaRefArray();
                string sClassName = Cntx.GetClassName(anObject.BaseReference);
                // The class decides the source: the group's applications, the domain's
                // applications, applications whose ICT object is owned by the unit or any unit
                // reached recursively through ConsistsOf, or the application itself. Any other
                // class leaves the list empty, and the method returns.
                switch (sClassName)
                {
                    case "ApplicationGroup":
                        {
                            arrSelRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Applications");
                            break;
                        }
                    case "Domain":
                        {
                            DomainManager dlMngr = new DomainManager(Cntx);
                            AlfaDataSet dsApps = dlMngr.GetDomainObjectsDataSet(anObject.BaseReference, "Application", false);
                            if (!AlfaDataSet.IsNullOrEmpty(dsApps))
                            {
                                arrSelRefs = dsApps.GetRowsReferences();
                            }
                            break;
                        }
                    case "OrgaUnit":
                        {
                            AlfaRefArray arrUntsRefs = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "ConsistsOf");

                            AlfaSql oSql = new AlfaSql("Application");
                            // Joins each application to its ICT object so the filter can test that
                            // object's Owner against the collected units.
                            oSql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR";
                            oSql.Where = "ICTObject.Owner CONTAINSOR '" + arrUntsRefs.ToCommaString() + "'";
                            arrSelRefs = Cntx.GetDataSet(oSql).GetRowsReferences();
                            break;
                        }
                    case "Application":
                        {
                            arrSelRefs.Add(anObject.BaseReference);
                            break;
                        }
                }
                if (arrSelRefs.Count == 0)
                {
                    return;
                }

                AlfaDataSet ds = Cntx.GetDataSet(arrSelRefs, "Name,ICTObject", "");
                AlfaRefArray arrICTObjRefs = ds.GetColumnRefArray("ICTObject");
                AlfaDataSet dsICTObjects = Cntx.CreateDataSet("", "");
                // When ICT objects are shown, their distinct rows form the data set passed with
                // the applications, and the application list is rebuilt from the applications of
                // those ICT objects.
                if (bShowICTObjects)
                {
                    if (arrICTObjRefs.Count > 0)
                    {
                        arrICTObjRefs.RemoveDuplications();
                        dsICTObjects = Cntx.GetDataSet(arrICTObjRefs, "Name,StartDate,EndDate", "Name");
                    }
                    if (dsICTObjects.Count > 0)
                    {
                        arrSelRefs = ICTObjectManager.GetObjectsDataSet(Cntx, dsICTObjects.GetRowsReferences(), "Application", "", "").GetRowsReferences();
                    }
                    arrSelRefs.RemoveIfClass(Cntx.GetClassId("Application"), false);
                }

                ds = Cntx.GetDataSet(arrSelRefs, "Name,Version,ObjectState,ICTObject,VariantOf,StartDate,EndDate", "Name,Version");
                // The loop runs backwards so that RemoveAt does not shift rows that are still to
                // be visited. A row is dropped when it is a variant and variants are hidden, or
                // when a state filter is set and the row's state differs. Example: with rows 0 to
                // 2, where row 1 is a variant and variants are hidden, only row 1 is removed.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    if (!ds.GetReference(i, "VariantOf").IsEmpty && !bShowVariants)
                    {
                        ds.Rows.RemoveAt(i);
                    }
                    else if (sObjSelState != "" && sObjSelState != ds.GetString(i, "ObjectState", false))
                    {
                        ds.Rows.RemoveAt(i);
                    }
                }
                // When ICT objects are not shown, dsICTObjects is still the empty data set created
                // above.
                CreateGantt(anObject, "", sTimeStep, dsICTObjects, ds);

            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only GenerateXml is handled here, and every other action name goes to the base
            // schedule handler.
            if (anInfo.Name == "GenerateXml")
            {
                try
                {
                    GenerateXml(anObject);
                }
                catch (System.Exception x)
                {
                    anObject.ErrorState.Set(x, AppError.Error);
                }
            }
            else
            {
                base.OnExecuteAction(anObject, anInfo);
            }
        }

        protected void GenerateXml(AlfaPresentationObject anObject)
        {
            AlfaPresentationGanttDiagram pdsGantt = (AlfaPresentationGanttDiagram)anObject;
            System.IO.MemoryStream memStream = null;
            try
            {
                memStream = new System.IO.MemoryStream(1024);
                AlfaXmlWriter xTextWrt = new AlfaXmlWriter(memStream, System.Text.Encoding.UTF8);
                // Writes the current diagram through a UTF-8 XML writer into a memory stream with
                // an initial capacity of 1024 bytes. The finally block closes the stream whether
                // or not writing succeeded.
                pdsGantt.GanttDiagram.WriteXml(xTextWrt);

                xTextWrt.Flush();
                memStream.Position = 0;
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
            finally
            {
                if (memStream != null)
                {
                    memStream.Close();
                }
            }
        }
    }
}
