/*
 * Lists the objects attached to a release, the view's base object, through ReleaseItem records.
 * OnGetPresentationData runs one query per class (Project, Application, Component,
 * StandardPlatform). Each query joins ReleaseItem and is restricted to the release and the user's
 * mandates, and its result is renamed to a shared column layout and appended into one dataset.
 * Each row then takes its ReleaseItem as row reference and gets a translated type caption, and the
 * rows are sorted by type and name. OnEnterView creates the EnterpriseReleaseManager in erm, which
 * OnAddInstance and OnDetachInstance use to create and delete release items, while
 * OnBeforeNavigate retargets navigation to the row's item or object.
 */
using AlfaCore;
using QuanoLix;
using System;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler for Controls on html.ENTRLS_ObjectsForRelease4
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ENTRLS_ObjectsViewHandler:AlfaExecutable
    {
        /// <summary>
        /// Null until OnEnterView runs; an add or detach before that fails with an exception that
        /// ends up in the error state.
        /// </summary>
        private EnterpriseReleaseManager erm;

        /// <summary>
        /// OnEnterView
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {                
                erm = new EnterpriseReleaseManager(Cntx);                
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnGetDataSet
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Reset first so that an exception part way through leaves no data in the control.
                anObject.DataSet = null;

                AlfaDataSet dataSet = null;

                AlfaSql sql = null;
                AlfaDataSet tmpDataSet = null;

                // Each of the four column lists has the same shape: item reference, object, item
                // status, stereotype, name, a number or version, start and end date; sorting is
                // done only after all parts are merged.
                sql = new AlfaSql("Project", "ReleaseItem.RefStr,ReleaseItem.Object,ReleaseItem.Status,Project.Stereotype,Project.Name,Project.Number,Project.StartDate,Project.EndDate", "");
                // Limits rows to items whose object is of the Project class and whose release
                // field contains the base release reference.
                sql.Where = "(AND ReleaseItem.Object TypeOf '" + Cntx.GetClassId("Project").ToString() + "'" + "ReleaseItem.Release Contains " + anObject.BaseReference.ToSqlString() + " )";
                sql.Join = "INNERJOIN ReleaseItem ON ReleaseItem.Object = Project.RefStr";
                // The user's mandate mask further restricts the rows returned.
                sql.Mandates = Cntx.UserMandateMask;
                tmpDataSet = Cntx.GetDataSet(sql);
                // Renamed so all four result sets share the "ReleaseItem", "ObjectName",
                // "Stereotype", "StartDate" and "EndDate" column names that AddDataSet and the
                // later code rely on.
                tmpDataSet.RenameColumn("ReleaseItem.RefStr","ReleaseItem");                
                // The project number is joined into the name with a space, e.g. name "Migration"
                // and number "12" give "Migration 12".
                tmpDataSet.JoinColumns("Project.Name,Project.Number", "Project.Name", " ");
                tmpDataSet.RenameColumn("Project.Name","ObjectName");
                tmpDataSet.RenameColumn("Project.Stereotype","Stereotype");
                tmpDataSet.RenameColumn("Project.StartDate","StartDate");
                tmpDataSet.RenameColumn("Project.EndDate","EndDate");
                // In this first block dataSet is still null, so it takes the Project rows; the
                // later blocks append to it.
                if (dataSet == null)
                {
                    dataSet = tmpDataSet;
                }
                else
                {
                    dataSet.AddDataSet(tmpDataSet, false);
                }

                // Applications follow the same steps, with the version joined to the name by "
                // v.", e.g. "Portal" and "2" give "Portal v.2".
                sql = new AlfaSql("Application", "ReleaseItem.RefStr,ReleaseItem.Object,ReleaseItem.Status,Application.Stereotype,Application.Name,Application.Version,Application.StartDate,Application.EndDate", "");
                sql.Where = "(AND ReleaseItem.Object TypeOf '" + Cntx.GetClassId("Application").ToString() + "'" + "ReleaseItem.Release Contains " + anObject.BaseReference.ToSqlString() + " )";
                sql.Join = "INNERJOIN ReleaseItem ON ReleaseItem.Object = Application.RefStr";
                sql.Mandates = Cntx.UserMandateMask;
                tmpDataSet = Cntx.GetDataSet(sql);
                tmpDataSet.RenameColumn("ReleaseItem.RefStr", "ReleaseItem");
                tmpDataSet.JoinColumns("Application.Name,Application.Version", "Application.Name", " v.");
                tmpDataSet.RenameColumn("Application.Name","ObjectName");
                tmpDataSet.RenameColumn("Application.Stereotype", "Stereotype");
                tmpDataSet.RenameColumn("Application.StartDate","StartDate");
                tmpDataSet.RenameColumn("Application.EndDate","EndDate");
                if (dataSet == null)
                {
                    dataSet = tmpDataSet;
                }
                else
                {
                    dataSet.AddDataSet(tmpDataSet, false);
                }

                // Components are handled like applications, including the " v." version suffix.
                sql = new AlfaSql("Component", "ReleaseItem.RefStr,ReleaseItem.Object,ReleaseItem.Status,Component.Stereotype,Component.Name,Component.Version,Component.StartDate,Component.EndDate", "");
                sql.Where = "(AND ReleaseItem.Object TypeOf '" + Cntx.GetClassId("Component").ToString() + "'" + "ReleaseItem.Release Contains " + anObject.BaseReference.ToSqlString() + " )";
                sql.Join = "INNERJOIN ReleaseItem ON ReleaseItem.Object = Component.RefStr";
                sql.Mandates = Cntx.UserMandateMask;
                tmpDataSet = Cntx.GetDataSet(sql);
                tmpDataSet.RenameColumn("ReleaseItem.RefStr", "ReleaseItem");
                tmpDataSet.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");
                tmpDataSet.RenameColumn("Component.Name", "ObjectName");
                tmpDataSet.RenameColumn("Component.Stereotype", "Stereotype");
                tmpDataSet.RenameColumn("Component.StartDate", "StartDate");
                tmpDataSet.RenameColumn("Component.EndDate", "EndDate");
                if (dataSet == null)
                {
                    dataSet = tmpDataSet;
                }
                else
                {
                    dataSet.AddDataSet(tmpDataSet, false);
                }

                // Standard platforms are handled like applications, including the " v." version
                // suffix.
                sql = new AlfaSql("StandardPlatform", "ReleaseItem.RefStr,ReleaseItem.Object,ReleaseItem.Status,StandardPlatform.Stereotype,StandardPlatform.Name,StandardPlatform.Version,StandardPlatform.StartDate,StandardPlatform.EndDate", "");
                sql.Where = "(AND ReleaseItem.Object TypeOf '" + Cntx.GetClassId("StandardPlatform").ToString() + "'" + "ReleaseItem.Release Contains " + anObject.BaseReference.ToSqlString() + " )";
                sql.Join = "INNERJOIN ReleaseItem ON ReleaseItem.Object = StandardPlatform.RefStr";
                sql.Mandates = Cntx.UserMandateMask;
                tmpDataSet = Cntx.GetDataSet(sql);
                tmpDataSet.RenameColumn("ReleaseItem.RefStr", "ReleaseItem");
                tmpDataSet.JoinColumns("StandardPlatform.Name,StandardPlatform.Version", "StandardPlatform.Name", " v.");
                tmpDataSet.RenameColumn("StandardPlatform.Name", "ObjectName");
                tmpDataSet.RenameColumn("StandardPlatform.Stereotype", "Stereotype");
                tmpDataSet.RenameColumn("StandardPlatform.StartDate", "StartDate");
                tmpDataSet.RenameColumn("StandardPlatform.EndDate", "EndDate");
                if (dataSet == null)
                {
                    dataSet = tmpDataSet;
                }
                else
                {
                    dataSet.AddDataSet(tmpDataSet, false);
                }

                if (dataSet == null)
                {
                    return;
                }

                // Added after merging so the type caption is filled in one pass over rows of all
                // four classes.
                dataSet.AddColumn("ObjectType", AlfaValueType.String, false);
                int iColObjType = dataSet.GetColIndex("ObjectType");
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaReference relItemRef = dataSet.GetReference(i,"ReleaseItem");
                    // The row reference becomes the ReleaseItem reference, which OnDetachInstance
                    // and OnBeforeNavigate use to look rows up.
                    dataSet[i].Reference = relItemRef;

                    string sStereotype = dataSet.GetString(i,"Stereotype");
                    AlfaReference objRef = dataSet.GetReference(i,"ReleaseItem.Object");
                    // The type text starts as the raw stereotype name and stays that way,
                    // untranslated, when the object's class is not found in the model.
                    string sObjType = sStereotype;
                    AlfaClass cls = Cntx.ModelSource.FindClassById(objRef.ClassId);
                    if (cls != null)
                    {
                        // The class caption is the default, and a non-empty stereotype that the
                        // class defines replaces it; for example, an Application row whose
                        // stereotype is not among the class's stereotypes shows the Application
                        // caption.
                        sObjType = cls.Caption;
                        if (cls.HasStereotypes && sStereotype!="")
                        {
                            AlfaStereotype stereotype = cls.Stereotypes.Find(sStereotype);
                            if (stereotype!=null)
                            {
                                sObjType = stereotype.Caption;
                            }
                        }

                        // Translated through Tr.TranslateMM, unlike the column titles below, which
                        // use SolTr.
                        sObjType = Tr.TranslateMM(sObjType);
                    }
                    dataSet[i][iColObjType].Set(sObjType);
                }

                // Clears any previous sort order, then sorts by type caption and, within a type,
                // by the combined name.
                dataSet.SortColumns.Clear();
                dataSet.SortColumns.Add("ObjectType");
                dataSet.SortColumns.Add("ObjectName");
                dataSet.Sort();

                // Column titles are translated and given widths 15, 40, 12, 12 and 25.
                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.CreateColInfo(SolTr.Translate("Object Type"), dataSet.GetColIndex("ObjectType"), 15);
                dataSet.Info.CreateColInfo(SolTr.Translate("Object Name"), dataSet.GetColIndex("ObjectName"), 40);
                dataSet.Info.CreateColInfo(SolTr.Translate("Start Date"), dataSet.GetColIndex("StartDate"), 12);
                dataSet.Info.CreateColInfo(SolTr.Translate("End Date"), dataSet.GetColIndex("EndDate"), 12);
                dataSet.Info.CreateColInfo(SolTr.Translate("Item Status"), dataSet.GetColIndex("ReleaseItem.Status"), 25);

                // Assigned only after every step has succeeded.
                anObject.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnAddInstance
        /// </summary>
        [AlfaMethod("ViewHandler","OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject,AlfaActionInfo anInfo)
        {
            try
            {
                // With no data shown yet, no duplicate check is possible and the item is created
                // directly.
                if (anObject.DataSet != null)
                {                    
                    // Row references are ReleaseItem references, so the selected object is
                    // compared against the object column of each row instead.
                    for (int i = 0; i < anObject.DataSet.Count; i++)
                    {
                        AlfaReference objRef = anObject.DataSet.GetReference(i, "ReleaseItem.Object");
                        if (objRef != null && objRef.Equals(anInfo.Reference))
                        {
                            //Object already added
                            return;
                        }
                    }
                }

                // The arguments are the release first, then the object being added.
                erm.CreateReleaseItem(anObject.BaseReference,anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnDetachInstance
        /// </summary>
        [AlfaMethod("ViewHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationDataSet anObject,AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.DataSet == null)
                {
                    return;
                }

                // anInfo.Reference is a row reference, i.e. the ReleaseItem reference set in
                // OnGetPresentationData; if no row matches, nothing is deleted.
                int iRow = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                if (iRow != -1)
                {
                    // Reads the same ReleaseItem reference from its column and passes it to the
                    // delete.
                    AlfaReference oItemRef = anObject.DataSet.GetReference(iRow,"ReleaseItem");
                    erm.DeleteReleaseItem(oItemRef);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnBeforeEdit
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject,AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// OnBeforeNavigate
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject,AlfaActionInfo anInfo)
        {
            try
            {
                // Only the two action names below change the target; any other navigation keeps
                // its reference.
                switch (anInfo.Name)
                {
                    case "NavigateToItem":
                        if (anObject.DataSet == null)
                        {
                            return;
                        }

                        // A row that is not found leaves the reference as it was.
                        int iRow = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                        if (iRow != -1)
                        {
                            // NavigateToItem opens the ReleaseItem record itself.
                            AlfaReference oLink = anObject.DataSet.GetReference(iRow, "ReleaseItem");
                            anInfo.Reference = oLink;
                        }
                        break;

                    case "NavigateToObject":
                        if (anObject.DataSet == null)
                        {
                            return;
                        }

                        iRow = anObject.DataSet.Rows.IndexOf(anInfo.Reference);
                        if (iRow != -1)
                        {
                            // NavigateToObject opens the project, application, component or
                            // platform instead of its item.
                            AlfaReference oObjRef = anObject.DataSet.GetReference(iRow, "ReleaseItem.Object");
                            anInfo.Reference = oObjRef;
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

    }
    
}
