/*
 * Drives a property-grid editor that picks a source object for a class setting, stored as a string
 * made of a type prefix, a colon and a name. OnEnterView captures the model source, the grid and
 * the descriptor of the edited property, and the other handlers depend on these. A radio list of
 * three source types is preselected from the current value. The object list is then filled from
 * whichever type is selected, and the entry whose prefixed name equals the current value is
 * marked. On a confirmed exit, the selected object is turned back into the prefixed string and set
 * on the descriptor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridViewSourceEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Set in OnEnterView and read by every later handler, so that handler must run first.
        /// </summary>
        protected AlfaModelSource ms;
        protected AlfaPresentationPropertyGrid grid;
        protected AlfaClassSettingsDescriptor descriptor;

        private string aBaseClass = "";

        public PropGridViewSourceEditorHandler() { }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                ms = Cntx.ModelSource;
                grid = aView.Activator as AlfaPresentationPropertyGrid;
                // The grid's current member is the property being edited; its owner is the
                // class-settings descriptor that receives the new value on exit.
                descriptor = (AlfaClassSettingsDescriptor)((AlfaObjPropDescriptor)grid.CurrentMember).Owner;
                if (descriptor.BaseObject != null && descriptor.BaseObject is AlfaClassSettings)
                    aBaseClass = (descriptor.BaseObject as AlfaClassSettings).ClassName;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSourceTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Tags, not the translated captions, identify the types; OnGetSourceObjects reads
                // the tag of the selected row.
                aCtrl.DataSet = Cntx.CreateDataSet("Name", "");

                AlfaDataSetRow row = aCtrl.DataSet.AddRow(Tr.Translate("Business Functions"));
                row.Tag = "BF";

                AlfaDataSetRow row1 = aCtrl.DataSet.AddRow(Tr.Translate("Reports"));
                row1.Tag = "Report";

                AlfaDataSetRow row2 = aCtrl.DataSet.AddRow(Tr.Translate("Graphic Views"));
                row2.Tag = "View";

                aCtrl.DataSet.TranslateMMStrings("Name");

                // An empty or blank value preselects Business Functions.
                string value = grid.CurrentEditedValue as string;
                if (string.IsNullOrWhiteSpace(value))
                {
                    row.IsSelected = true;
                    return;
                }

                // A type is picked only when the value splits into exactly two parts on ':'. A
                // "GraphicView" prefix selects Graphic Views, "BusinessFunction" selects Business
                // Functions, and any other prefix selects Reports; otherwise no type is selected.
                AlfaStrArray valueArray = new AlfaStrArray(value, ':');
                if (valueArray.Count == 2)
                {
                    if (valueArray[0].Equals("GraphicView"))
                        row2.IsSelected = true;
                    else if (valueArray[0].Equals("BusinessFunction"))
                        row.IsSelected = true;
                    else
                        row1.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSourceObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = Cntx.CreateDataSet("Name", "");

                // The object list depends on the type radio; with no such control, or nothing
                // selected in it, the list stays empty.
                IAlfaControl ctrlType = aView.FindControl("rdbType");
                if (ctrlType == null)
                    return;

                string value = (string)grid.CurrentEditedValue;
                if (string.IsNullOrWhiteSpace(value))
                    value = "";

                AlfaDataSet typesDs = ctrlType.DataSet;
                if (typesDs.SelectedIndexes.Count == 0)
                    return;

                // The tag of the selected type row decides which collection fills the list; an
                // unknown tag leaves the list empty.
                string type = typesDs.Rows[typesDs.SelectedIndexes[0]].Tag.ToString();
                if (type == "BF")
                    GetAllBFs(aCtrl.DataSet, value);
                else if (type == "View")
                    GetAllViews(aCtrl.DataSet, value);
                else if (type == "Report")
                    GetAllReports(aCtrl.DataSet, value);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        private void GetAllBFs(AlfaDataSet ds, string aValue)
        {
            for (int i = 0; i < ms.ViewManager.BusinessFunctions.Count; i++)
            {
                AlfaBFunction bf = ms.ViewManager.BusinessFunctions[i];

                foreach (string aClassName in bf.Items)
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();

                    // Rows read "Name - Caption", or just the name when the caption is blank.
                    if (!string.IsNullOrWhiteSpace(bf.Caption))
                        row.Values[0].Set(bf.Name + " - " + bf.Caption);
                    else
                        row.Values[0].Set(bf.Name);

                    row.Tag = bf;
                    // A row is preselected when its prefixed name equals the current value, which
                    // is the same format OnExitView writes.
                    if (("BusinessFunction:" + bf.Name).Equals(aValue))
                        row.IsSelected = true;
                }
            }
        }

        private void GetAllViews(AlfaDataSet ds, string aValue)
        {
            AlfaViewManager vm = ms.ViewManager;

            for (int i = 0; i < vm.Views.Count; i++)
            {
                AlfaViewDef def = vm.Views[i];

                AlfaDataSetRow row = ds.AddEmptyRow();

                if (!string.IsNullOrWhiteSpace(def.Caption))
                    row.Values[0].Set(def.Name + " - " + def.Caption);
                else
                    row.Values[0].Set(def.Name);

                row.Tag = def;
                // Matched using the "GraphicView:" prefix, as written on exit.
                if (("GraphicView:" + def.Name).Equals(aValue))
                    row.IsSelected = true;
            }
        }

        private void GetAllReports(AlfaDataSet ds, string aValue)
        {
            AlfaReportManager rm = ms.ReportManager;

            for (int i = 0; i < rm.Reports.Count; i++)
            {
                AlfaReport def = rm.Reports[i];

                AlfaDataSetRow row = ds.AddEmptyRow();

                if (!string.IsNullOrWhiteSpace(def.Caption))
                    row.Values[0].Set(def.Name + " - " + def.Caption);
                else
                    row.Values[0].Set(def.Name);

                row.Tag = def;
                // Matched using the "Report:" prefix, as written on exit.
                if (("Report:" + def.Name).Equals(aValue))
                    row.IsSelected = true;
            }
        }

        /// <summary>
        /// Returns true when the named class has any of the given names as a parent; a class that
        /// cannot be found returns false.
        /// </summary>
        private bool HasBaseClass(AlfaStrArray aClassNames, string aClassName)
        {
            AlfaClass aClass = ms.FindClassByName(aClassName);
            if (aClass == null)
                return false;

            for (int i = 0; i < aClassNames.Count; i++)
            {
                if (aClass.HasParent(aClassNames[i]))
                    return true;
            }

            return false;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // The property changes only on a confirmed exit with an object selected; otherwise the
            // value is left as it was.
            if (bRes)
            {
                try
                {
                    AlfaDataSet objSourceds = (aView.FindControl("cmbObjects") as AlfaControl).DataSet;
                    if (AlfaDataSet.IsNullOrEmpty(objSourceds) || objSourceds.SelectedIndexes.Count == 0)
                        return;

                    // The row tag holds the chosen definition object, and its type decides the
                    // prefix; a tag matching none of the checked types yields an empty string.
                    object element = objSourceds.Rows[objSourceds.SelectedIndexes[0]].Tag;
                    string valueSource = "";

                    if (element is AlfaViewDef)
                        valueSource = "GraphicView:" + (element as AlfaViewDef).Name;
                    else if (element is AlfaPresentationDef)
                        valueSource = "BusinessFunction:" + (element as AlfaBFunction).Name;
                    else if (element is AlfaReport)
                        valueSource = "Report:" + (element as AlfaReport).Name;

                    ((PropertyDescriptor)grid.CurrentMember).SetValue(descriptor, valueSource);
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Error);
                }
            }
        }
    }
}
