/*
 * Presentation object handler that shows, for each audited class, the objects changed from ten
 * days before the current user's last login, as a two-level tree. The first OnGetData call runs
 * Init, which collects the class names whose settings are not excluded and are marked for new
 * objects, and rebuilds the presentation definition with one navigable item per class. Every call
 * then queries the audit data for each collected class and adds one parent row per class that
 * holds that class's rows.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Data;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class NewAndChangedObjectsDataSet : AlfaExecutable
    {
        /// <summary>
        /// Set by Init, so classNames is filled once per handler instance and reused by later
        /// calls.
        /// </summary>
        private bool bInit = false;
        AlfaStrArray classNames = new AlfaStrArray();

        public NewAndChangedObjectsDataSet()
            : base()
        {
            
        }

        /// <summary>Overload this method to add data to the VCL component of the Presentation Object</summary>
        /// <param name="anObject">the Presentation Object</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                var modelSrc = Cntx.ModelSource;

                if (!bInit)
                {
                    Init(anObject);
                }

                AlfaUser usr = Cntx.ModelSource.User;
                // Without a user or with an empty user name the method returns before assigning
                // DataSet, leaving it as it was.
                if (usr == null || usr.Name == "")
                {
                    return;
                }

                DateTime lastLoginDate = usr.LastLogin;
                string userName = usr.Name;

                var toRet = Cntx.CreateDataSet();
                toRet.AddColumn("Class", AlfaValueType.String);
                toRet.AddColumn("ChangeDate", AlfaValueType.Date);
                toRet.Info = new AlfaDataSetInfo();
                toRet.Info.CreateColInfo(SolTr.Translate("Class / Object"), toRet.GetColIndex("Class"), 90);
                toRet.Info.CreateColInfo(SolTr.Translate("Last Date of Change"), toRet.GetColIndex("ChangeDate"), 10);

                for (int i=0; i < classNames.Count; i++)
                {
                    string className = classNames[i];

                    AlfaClass cls = modelSrc.FindClassByName(className);
                    if (cls == null || !cls.Audit)
                    {
                        continue;
                    }

                    // The window starts ten days before the last login, not at the login itself.
                    DateTime fromDate = lastLoginDate.AddDays(-10);

                    // A class without default image properties has no columns to query and is
                    // skipped.
                    string columns = modelSrc.ViewManager.GetDefaultImageProperties(className);
                    if (columns == "")
                    {
                        continue;
                    }

                    AlfaDataSet adsTemp = DBAuditManager.GetObjectsLastUpdateDataSet(base.Cntx.ModelSource, cls, columns, userName, fromDate);
                    if (AlfaDataSet.IsNullOrEmpty(adsTemp))
                    {
                        continue;
                    }

                    // All columns except the last are merged into the first with spaces. With
                    // columns A, B and C, the values of A and B end up together in A, and C stays
                    // separate.
                    adsTemp.SortColumns.Set(adsTemp.Columns);

                    AlfaStrArray nc = new AlfaStrArray();
                    nc.Set(adsTemp.Columns);
                    nc.RemoveAt(nc.Count - 1);
                    adsTemp.JoinColumns(nc.ToCommaString(), nc[0], " ");
                    
                    // One parent row per class carries the class caption, and that class's audit
                    // rows become its child rows.
                    toRet.AddEmptyRow();
                    toRet.PutValue(toRet.Count - 1, "Class", Tr.TranslateMM(cls.Caption));
                    toRet[toRet.Count - 1].AddRows(adsTemp.Rows);
                }

                // The data set is marked as a tree of level 2 with every row expanded.
                toRet.IsTree = true;
                toRet.Info.TreeLevel = 2;
                toRet.ExpandAllRows();

                anObject.DataSet = toRet;

                return;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// bInit is set first, so an exception later in Init is not retried on later calls.
        /// </summary>
        private void Init(AlfaPresentationObject anObject)
        {
            bInit = true;

            AlfaClassSettingsArray csa = Cntx.ModelSource.Solution.GetAllClassSettings();
            for (int i = 0; i < csa.Count; i++)
            {
                AlfaClassSettings cs = csa[i];
                if (Cntx.ModelSource.Solution.IsClassExcluded(cs.ClassName) || !cs.ConsiderInNewObjects)
                {
                    continue;
                }

                classNames.Adjoin(cs.ClassName);
            }

            InitPresentationObject(Cntx, anObject, classNames);
        }

        /// <summary>
        /// Works on a copy of the definition with its items removed, and swaps that copy into the
        /// object. Each class becomes one navigable item unless it is excluded or its navigation
        /// view definition cannot be found.
        /// </summary>
        protected void InitPresentationObject(IAlfaContext aCntx, AlfaPresentationObject anObject, AlfaStrArray aClassNames)
        {
            AlfaPresentationDef apds = anObject.ObjectDef;

            // Limpiar los items de la definición
            AlfaPresentationDef apds2 = base.Cntx.ModelSource.ViewManager.CopyPresentationDef(apds);
            apds2.Items.Clear();
            anObject.ObjectDef = apds2;

            for (int i = 0; i < aClassNames.Count; i++)
            {
                if (base.Cntx.ModelSource.Solution.IsClassExcluded(aClassNames[i]))
                {
                    continue;
                }

                string profile = "";
                var x = base.Cntx.ModelSource.Solution.GetClassNavigationView(aClassNames[i]);
                AlfaViewType viewType = x.Item1;
                string view = x.Item2;
                // Graphic views supply the preview profile, and guided data views only have to
                // exist. Any other view type is added with an empty profile.
                if (viewType == AlfaViewType.GraphicView)
                {
                    AlfaObjectViewDef aovd = base.Cntx.ModelSource.ViewManager.GetObjectViewDef(view);
                    if (aovd == null)
                    {
                        continue;
                    }
                    profile = aovd.Profile;
                }

                if (viewType == AlfaViewType.GuidedDataView && base.Cntx.ModelSource.ViewManager.GetGuidedDataViewDef(view) == null)
                {
                    continue;
                }

                AlfaPresentationItemDef apid = new AlfaPresentationItemDef(aClassNames[i]);
                apds2.Items.Add(apid);
                apid.CanNavigate = true;
                apid.Preview = profile;
                apid.NavigatorView = AlfaObjectDef.CreateViewLink(viewType, view);
            }
        }
    }
}
