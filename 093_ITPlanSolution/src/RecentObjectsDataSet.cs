using System;

using AlfaCore;
using QuanoLix;
using PrideRen;




namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class RecentObjectsDataSet : AlfaExecutable
    {

     

        bool bInit = false;

        AlfaStrArray classNames = new AlfaStrArray();



        public RecentObjectsDataSet()
        {
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        //Must always have the (AlfaPresentationDataSet) argument in the signature since it is called by the HandleGetData 
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaModelSource? ms = Cntx.ModelSource;

                // Class names and the presentation layout are built once per instance, on the
                // first call, and reused afterwards.
                if (bInit == false)
                    Init(anObject);

                // Saving recent objects is an alias-wide option; when it is off, nothing is
                // assigned to the presentation's DataSet.
                if (Cntx.ModelSource.Alias.ServerOptions.SaveRecentObjects == false)
                    return;

                // Sets values for criteria
                AlfaUser? user = Cntx.ModelSource.User;
                // Without a named user there is no USER_NAME to filter on.
                if (user == null || user.Name == "")
                    return;
                DateTime lastLogin = user.LastLogin;
                string userName = user.Name;

                AlfaRefImageArray riarr = new AlfaRefImageArray();
                for (int i = 0; i < classNames.Count; i++)
                {

                    // Skips configured names that no longer resolve to a class in the model, so
                    // GetClassId and the default view lookup are not reached for them.
                    if (ms.FindClassByName(classNames[i]) == null)
                        continue;

                    string viewName = ms.ViewManager.GetDefaultImageProperties(classNames[i]);

                    // The user name goes through AlfaSql.GetSqlString before it is embedded in the
                    // N'...' literal; the class id is an integer.
                    String sql = "SELECT * FROM ALFA_RECENTOBJECTS WHERE USER_NAME = N'" + AlfaSql.GetSqlString(userName) +
                        "' AND CLASSID = " + Cntx.GetClassId(classNames[i]);

                    sql += " AND (";
                    // Keeps rows from any later year, or from the last sign-in year on or after
                    // ten days before the sign-in day. For a sign-in on day 5 the bound is -5, so
                    // the whole year qualifies; days at the end of the previous year are not
                    // included.
                    sql = sql + " UPDATE_YEAR > " + lastLogin.Year + " OR (UPDATE_YEAR = " + lastLogin.Year +
                        " AND UPDATE_DAY >= " + (lastLogin.DayOfYear - 10) + ")";
                    sql += " ) ";
                    sql += "ORDER BY UPDATE_YEAR,UPDATE_DAY";

                    AlfaDataSet dsRecent = Cntx.ModelSource.GetDataSetSql(sql);

                    for (int j = 0; j < dsRecent.Count; j++)
                    {
                        int classId = dsRecent.GetInt(j, "CLASSID");
                        int instId = dsRecent.GetInt(j, "INSTID");
                        AlfaReference rf = new AlfaReference(classId, instId);
                        dsRecent[j].Reference = rf;

                    }

                    AlfaRefArray rows = dsRecent.GetRowsReferences();
                    // A reference can appear in several recent rows; duplicates are dropped so
                    // each object is fetched and listed once.
                    rows.RemoveDuplications();

                    AlfaDataSet ds = Cntx.GetDataSet(rows, viewName, "");

                    // Iterates backwards, so within a class the entries are added to riarr in
                    // reverse of the order GetDataSet returned them.
                    for (int j = ds.Count - 1; j >= 0; j--)
                    {
                        AlfaRefImage ri = ds.GetRefImage(j, " ");
                        int index = dsRecent.Rows.IndexOf(ds[j].Reference);
                        if (index != -1)
                        {
                            // The first row of dsRecent for a reference is used; rows are ordered
                            // by year and day, so this is the oldest matching entry in the window.
                            int year = dsRecent.GetInt(index, "UPDATE_YEAR");
                            int day = dsRecent.GetInt(index, "UPDATE_DAY");
                            // UPDATE_DAY is a day of year starting at 1, so day 1 maps to 1
                            // January and day 32 to 1 February; a stored 0 is also treated as 1
                            // January.
                            DateTime time = new DateTime(year, 1, 1);
                            if (day > 0)
                                day--;
                            time = time.AddDays(day);
                            ri.Image = time.ToShortDateString() + " " + ri.Image;

                        }
                        riarr.Add(ri);

                    }
                }
                AlfaDataSet rds = Cntx.CreateDataSet("", "");
                rds.AddColumn("Object", AlfaValueType.RefImage, false);
                int currClassId = 0;
                AlfaDataSetRow? sr = null;

                // Grouping only compares with the previous class id, so it relies on riarr holding
                // each class's entries contiguously, which the per-class loop above provides. A
                // class with no entries gets no header row.
                for (int j = 0; j < riarr.Count; j++)
                {
                    int classId = riarr[j].Reference.ClassId;
                    // currClassId starts at 0, so the first entry always opens a header row and sr
                    // is set before any child row is created.
                    if (classId != currClassId)
                    {
                        currClassId = classId;
                        sr = rds.AddEmptyRow();
                        string className = Cntx.GetClassName(currClassId);
                        string cap = CommonUtil.GetClassTrCaption(Cntx, className);
                        rds.SetValue(sr, "Object", cap);
                        sr.RowInfo = new AlfaDataSetRowInfo();
                        sr.RowInfo.Font = rds.GetFont(DSStyle.BoldFont);
                    }

                    AlfaDataSetRow child = sr.CreateSubRow(); //Create child row
                    child.Reference = riarr[j].Reference;
                    rds.SetValue(child, "Object", riarr[j].Image);

                }

                //Sets AlfaDataSetInfo class that is used to format the appearance of the dataset in the client 
                rds.Info = new AlfaDataSetInfo();
                rds.Info.CreateColInfo("", 0);
                rds.Info.ShowRowNumbers = false;
                //Is tree view. This means that the DataSet keeps track of parent to child row relations. 
                rds.IsTree = true;

                //Expand the rows
                this.ExpandDataSetRows(rds);

                //Set the initial dataset on the presentation
                ((PageableDataSetBasedPO)anObject).DataSet = rds;
            }
            catch (Exception ex)
            {
                // Any failure is reported through the presentation's error state instead of
                // propagating to the caller.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        private void ExpandDataSetRows(AlfaDataSet ds)
        {
            for (int j = 0; j < ds.Count; j++)
            {
                // Only rows that have sub rows, the class header rows, are expanded.
                if (ds[j].Rows != null)
                    ds.ExpandRow(j);
            }
        }


        //Is initiated once the first execution.
        //Initiate services specific to this class        
        private void Init(AlfaPresentationObject anObject)
        {
            // Set first, so a failure below is not retried on later calls and the list keeps
            // whatever was collected.
            bInit = true;

            //Set the class names to show results from
            AlfaClassSettingsArray cols = Cntx.ModelSource.Solution.GetAllClassSettings();
            for (int k = 0; k < cols.Count; k++)
            {
                var def = cols[k];
                if (Cntx.ModelSource.Solution.IsClassExcluded(def.ClassName) == true)
                    continue;
                if (def.ConsiderInRecentObjects == true)
                    classNames.Adjoin(def.ClassName);
            }

            InitPresentationObject(Cntx, anObject, classNames);
        }

        protected void InitPresentationObject(IAlfaContext aCntx, AlfaPresentationObject anObject, AlfaStrArray aClassNames)
        {
            //Set the layout of the result data set
            AlfaPresentationDef def = anObject.ObjectDef;
            // The definition is copied before Items is cleared, because the one from the factory
            // may be shared by presentations laid out at the same time.
            AlfaPresentationDef newDef = Cntx.ModelSource.ViewManager.CopyPresentationDef(def);
            newDef.Items.Clear();
            //Important: The presentation object should not manipulate the PresentationDef it got from the factory.
            //This may cause serious problems when the users layout different presentations at the same time...
            //So, make a copy and store it in anObject.....
            anObject.ObjectDef = newDef;

            for (int i = 0; i < aClassNames.Count; i++)
            {
                if (Cntx.ModelSource.Solution.IsClassExcluded(aClassNames[i]) == false)
                {
                    String prof = ""; //Nav view profile for CanNavigate if NameView

                    AlfaViewType viewType;
                    String viewName;
                    (viewType, viewName) = Cntx.ModelSource.Solution.GetClassNavigationView(aClassNames[i]);
                    if (viewType == AlfaViewType.GraphicView || viewType == AlfaViewType.HierarchyView)
                    {
                        //Check that the navigation view for this class is actually available,
                        //if instead we have a default view it might be that the nav view def has been deleted
                        AlfaObjectViewDef? classNavigationObjectViewDef = Cntx.ModelSource.ViewManager.GetObjectViewDef(viewName);
                        // A class whose name or tree navigation view definition cannot be found
                        // gets no presentation item.
                        if (classNavigationObjectViewDef == null)
                            continue;
                        prof = classNavigationObjectViewDef.Profile;
                    }
                    else if (viewType == AlfaViewType.GuidedDataView && Cntx.ModelSource.ViewManager.GetGuidedDataViewDef(viewName) == null)
                    {
                        //Check that the navigation view for this class is actually available,
                        //if instead we have a default view it might be that the nav view def has been deleted
                        continue;
                    }

                    //Create a rule for each class, if we wont skip the default views of the classes that don't inherit this presentation object
                    AlfaPresentationItemDef pi = new AlfaPresentationItemDef(aClassNames[i]);
                    newDef.Items.Add(pi);

                    //Only objects with a corresponding nav view should be navigatable
                    pi.CanNavigate = true;
                    // Preview holds the navigation view's profile for name and simple tree views,
                    // and is empty for all other view types.
                    pi.Preview = prof;
                    //The NavigatorView can be either the class default view or a profile based nav view

                    pi.NavigatorView = AlfaObjectDef.CreateViewLink(viewType, viewName);
                }
            }
        }
    }
}
