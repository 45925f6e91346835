/*
 * Manages the list of objects in a risk management group. Init runs on the first data request
 * only. It creates the shared RiskManager and adds one "Add ... to Risk Management Group" child
 * button per risk object class under the "&New" button. Each button's Tag holds a
 * "class:stereotype" string, which OnGetSelector reads back to caption the picker and narrow it.
 * Every OnGetData reloads the group's objects, shades rows that reach the context Rank and sets
 * the column layout. CreateSnapshot exports that loaded list, with each object's questionnaire and
 * risk evaluation tables, to an Excel file attached to the group.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKGR_Objects : AlfaExecutable
    {
        public RISKGR_Objects()
        {
        }

        /// <summary>
        /// Created once, in Init. OnGetSelector also calls it, so it is only set after at least one
        /// OnGetData.
        /// </summary>
        RiskManager mngr;

        /// <summary>
        /// Set before the "&amp;New" lookup, so if that button is missing, later calls do not retry
        /// button generation.
        /// </summary>
        private bool bInitialized;

        private void Init(AlfaPresentationObject anObject)
        {
            if (bInitialized) return;

            bInitialized = true;
            mngr = new RiskManager(Cntx);

            // Generated buttons become children of this button. Without it, no add buttons are
            // made, although mngr is already created.
            AlfaButton aNewBtn = anObject.FindButtonByName("&New");
            if (aNewBtn == null) return;

            // Each entry has a class name before ':' and an optional stereotype after it. Entries
            // with no class settings, or naming no model class, are skipped.
            AlfaStrArray arr = mngr.GetRiskObjectClasses(anObject.BaseReference);
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaClassSettings aClassSettings = Cntx.ModelSource.Solution.GetClassSettings(arr[i], false);
                if (aClassSettings == null) continue;

                AlfaStrArray arr1 = new AlfaStrArray(arr[i], ':');
                if (Cntx.ModelSource.FindClassByName(arr1[0]) == null) continue;

                string caption = mngr.GetClassCaption(arr[i]);

                // The button adds RiskObject instances to the base instance in one transaction,
                // using the class's selector. It allows several picks and does not open an editor;
                // the picked references reach OnDuplicateInstance.
                AlfaButton aBtn = aNewBtn.CreateChildButton();
                aBtn.Operation = ButtonOperation.Add;
                aBtn.ClassName = "RiskObject";
                aBtn.Transaction = true;
                aBtn.ApplyTo = "BaseInstance";
                aBtn.ObjectSelector = aClassSettings.Selector;
                aBtn.EditAfterCreate = false;
                aBtn.MultiSelect = true;
                aBtn.Caption = string.Format(SolTr.Translate("Add {0} to Risk Management Group..."), caption);
                // The suffix is the index in arr, so skipped entries leave gaps. For example, the
                // third entry gets the New button's Id plus "_Gen_2" even if the second entry was
                // skipped.
                aBtn.Id = aNewBtn.Id + "_Gen_" + i.ToString();
                // The whole definition, stereotype included, is stored for OnGetSelector.
                aBtn.Tag = arr[i];
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that an exception below leaves the list empty instead of
                // showing the previous result.
                anObject.DataSet = null;
                Init(anObject);

                AlfaDataSet ds = mngr.GetRiskGroupObjects(anObject.BaseReference);
                
                // выделяем строки с рангом не ниже заданного
                double pos = Cntx.GetRealValue(anObject.ContextReference, "Rank");
                // Double.MinValue is treated as no Rank given, in which case no row is shaded.
                // Example: Rank 5 shades rows with Position 5 or 7, but not 4.5.
                if (pos!= Double.MinValue)
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        if (ds.GetReal(i,"Position") >= pos)
                        {
                            ds[i].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Bisque);
                        }
                    }
                }

                // Only these three columns get headings, with widths 30, 50 and 20.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Object Type"), ds.GetColIndex("ClassName"), 30);
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 50);
                ds.Info.CreateColInfo(SolTr.Translate("Risk Relevance Score"), ds.GetColIndex("Position"), 20);

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aRef)
        {
            try
            {
                AlfaInstance anInstance = anInfo.Instance;
                // The new RiskObject points at the group being shown and at the picked object, and
                // takes that object's display image as its Name.
                anInstance.PutValue("Group", anObject.BaseReference);
                anInstance.PutValue("Object", aRef);
                string name = CommonUtil.GetInstanceImage(Cntx, aRef);
                anInstance.PutValue("Name", name);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Removing an entry deletes the referenced instance outright.
                Cntx.DeleteInstance(anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only generated buttons carry a Tag. Other requests, and definitions whose class
                // is unknown, keep the default selector.
                if (anInfo.Button == null) return;
                string def = (string)anInfo.Button.Tag;
                if (def == null) return;
                AlfaStrArray arr = new AlfaStrArray(def, ':');
                if (Cntx.FindClassByName(arr[0]) == null) return;

                string caption = mngr.GetClassCaption(def);

                anInfo.SelectorInfo.Caption = string.Format(SolTr.Translate("Select {0}"), caption);
                // A stereotype part narrows the selector. For example, the tag "X:Y" adds the
                // condition Stereotype = 'Y' for class X.
                if (arr.Count > 1)
                    anInfo.SelectorInfo.AddClassSql(arr[0], "Stereotype = '" + arr[1] + "'");
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // CreateSnapshot is the only action handled; any other name does nothing.
                if (anInfo.Name == "CreateSnapshot")
                {
                    CreateSnapshot(anObject);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// Reads anObject.DataSet as left by the last OnGetData. Writes the bold group name and the
        /// group table, then per listed object a bold title and its non-empty questionnaire and
        /// risk evaluation tables. Each block is followed by a blank row.
        /// </summary>
        private void CreateSnapshot(AlfaPresentationDataSet anObject)
        {
            PORenderSettings renderSettings = new PORenderSettings();
            renderSettings.ExportType = AlfaExportType.Export;
            AlfaDataSetExcelWriter writer = new AlfaDataSetExcelWriter(Cntx.ModelSource, renderSettings);
            writer.StartDocument(1);

            string title = Cntx.GetStrValue(anObject.BaseReference, "Name");
            var aFont = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
            writer.WriteRow(title, aFont);
            // entire group table
            writer.WriteTable(anObject.DataSet);
            writer.WriteRow("   ", aFont);

            for (int i = 0; i < anObject.DataSet.Count; i++)
            {
                AlfaReference aRef = anObject.DataSet[i].Reference;
                // The title joins the row's ClassName and Name with a space.
                string riskObjTitle = anObject.DataSet.GetCombinedString(i, "ClassName,Name", " ", true);
                writer.WriteRow(riskObjTitle, aFont);

                // questionaries
                RISKOBJ_Quetsionary aQstion = new RISKOBJ_Quetsionary();
                aQstion.SetContext(Cntx);
                AlfaDataSet ds = aQstion.CreateDataSet(aRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    // Indents nested rows so their hierarchy stays visible in the flat sheet.
                    ShiftDataSet(ds);
                    writer.WriteTable(ds);
                    writer.WriteRow("   ", aFont);
                }

                // risk evaluation
                RISKOBJ_RiskEvaluation aRE = new RISKOBJ_RiskEvaluation();
                aRE.SetContext(Cntx);
                ds = aRE.CreateDataSet(aRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    ShiftDataSet(ds);
                    writer.WriteTable(ds);
                    writer.WriteRow("   ", aFont);
                }
            }

            // The font is only used by the WriteRow calls above.
            aFont.Dispose();

            writer.EndDocument();

            // A new GUID gives each export its own file in the runtime temp folder.
            string path = AlfaRunTimeEnv.TmpPhysicalPath + "\\" + AlfaGuid.New() + ".xls";
            writer.SaveDocument(path);

            DocumentAttachmentManager mngr = new DocumentAttachmentManager(Cntx);
            DateTime aTime = DateTime.Now;
            // The name is the group name, an underscore, then day, month and four-digit year,
            // another underscore, then hour, minute and second. Every part except the year is
            // zero-padded to two digits.
            string fn = title + "_" + aTime.Day.ToString("D2") +
                                     aTime.Month.ToString("D2") +
                                     aTime.Year.ToString("D4") + "_" +
                                     aTime.Hour.ToString("D2") +
                                     aTime.Minute.ToString("D2") +
                                     aTime.Second.ToString("D2");
            mngr.CreateSnapshot(anObject.BaseReference, fn, path);
        }

        /// <summary>
        /// Prefixes three spaces to the first column of each row whose Level is not 0, changing the
        /// data set in place. Every nested level gets the same single indent.
        /// </summary>
        private void ShiftDataSet(AlfaDataSet ds)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i].Level != 0)
                {
                    string val = ds[i].GetString(0, true);
                    val = "   " + val;
                    ds[i][0].Set(val);
                }
            }
        }
    }
}
