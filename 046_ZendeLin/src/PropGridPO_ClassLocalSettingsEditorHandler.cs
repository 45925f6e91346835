/*
 * Keeps a list of per-class settings, each a class name with a list of base property names, and
 * edits it through a data-set view. OnGetData loads the shared settings list from the view's
 * globals and renders it as rows. OnGetSelector offers only classes or properties not yet in the
 * list, OnAddInstance appends the chosen one, and OnDetachInstance removes a class or a single
 * property. The other handlers use the settings field without loading it, so OnGetData must have
 * run first.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("PresentationObjectHandler")]
    public class PropGridPO_ClassLocalSettingsEditorHandler: AlfaExecutable
    {
        /// <summary>
        /// Shared with the host through the view's globals, so changes made here change that list
        /// directly rather than a copy held by this handler.
        /// </summary>
        private AlfaClassLocalSettingsArray settings;

        /// <summary>
        /// The default constructor of <c>PropGridPO_ClassLocalSettingsEditorHandler</c> class.
        /// </summary>
        public PropGridPO_ClassLocalSettingsEditorHandler(): base()
        {}


        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Loaded only on the first call; later calls reuse the same list.
                if (null == settings)
                    settings = anObject.Globals["AlfaClassLocalSettingsArray"] as AlfaClassLocalSettingsArray;

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("ClassName", AlfaValueType.String, false);
                ds.AddColumn("PropName", AlfaValueType.String, false);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(Tr.Translate("Class"), ds.GetColIndex("ClassName"));
                ds.Info.CreateColInfo(Tr.Translate("Property"), ds.GetColIndex("PropName"));
                // Rows come out flattened: a class with properties x and y gives one Class row
                // followed by two Property rows, x and y.
                foreach (AlfaClassLocalSettings sett in settings)
                {
                    AlfaDataSetRow newRow = ds.AddEmptyRow();
                    // Each row gets a new temporary instance, so its Reference is unique; OnDetach
                    // relies on this to find the row to remove.
                    newRow.Reference = Cntx.CreateTmpInstance("CntxEmptyEditor").Reference;
                    // Property rows are tagged with their owning setting as well, so code reading
                    // Tag always gets the class entry, whichever row is selected.
                    newRow.Tag = sett;
                    newRow.Category = "Class";
                    newRow.Values[ds.GetColIndex("ClassName")].Set(sett.ClassName);
                    foreach (string prName in sett.BaseProperties)
                    {
                        AlfaDataSetRow newPrRow = ds.AddEmptyRow();
                        newPrRow.Reference = Cntx.CreateTmpInstance("CntxEmptyEditor").Reference;
                        newPrRow.Tag = sett;
                        newPrRow.Category = "Property";
                        newPrRow.Values[ds.GetColIndex("PropName")].Set(prName);
                    }
                }
                (anObject as PageableDataSetBasedPO).DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddClassOrProperty(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "AddClass":
                        // The chosen item is looked up in the selector's data set, not the main
                        // one, by the reference assigned in OnGetSelector.
                        AlfaDataSetRow rowc = anInfo.SelectorInfo.DataSet.Rows.FindRowByReference(anInfo.Reference);
                        if (null == rowc)
                            return;
                        // Column 0 holds the name, which is the only column OnGetSelector builds.
                        string className = rowc.GetString(0, true);

                        AlfaClassLocalSettings newSetting = new AlfaClassLocalSettings();
                        newSetting.ClassName = className;
                        settings.Add(newSetting);
                        break;
                    case "AddProperty":
                        AlfaDataSetRow rowp = anInfo.SelectorInfo.DataSet.Rows.FindRowByReference(anInfo.Reference);
                        if (null == rowp)
                            return;

                        string prName = rowp.GetString(0, true);
                        // A blank name is ignored rather than added as an empty property.
                        if (String.IsNullOrWhiteSpace(prName))
                            return;
                        // Either kind of selected row works here, because both kinds carry the
                        // owning setting in Tag.
                        AlfaDataSetRow sel = anObject.DataSet.GetFirstSelectedRow();
                        if (null == sel)
                            return;
                        AlfaClassLocalSettings sett = sel.Tag as AlfaClassLocalSettings;
                        if (null != sett)
                        {
                            sett.BaseProperties.Add(prName);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "AddClass":
                        // Class names already in the settings are removed below, so a class cannot
                        // be offered twice.
                        AlfaStrArray allclasses = Cntx.ModelSource.GetAllClassNames(true, true, true, false);
                        AlfaStrArray usedClasses = new AlfaStrArray();
                        foreach (AlfaClassLocalSettings sett in settings)
                        {
                            usedClasses.Add(sett.ClassName);
                        }
                        allclasses = allclasses.Difference(usedClasses);
                        AlfaDataSet ds = Cntx.CreateStringDataSet(allclasses, true, false, false);
                        // Each selector row gets its own reference and a String value equal to its
                        // Name, which OnAddInstance then looks up by reference.
                        for (int i = 0; i < ds.Count; i++)
                        {
                            ds[i].Reference = Cntx.CreateTmpInstance("CntxEmptyEditor").Reference;
                            Cntx.PutValue(ds[i].Reference, "String", ds.GetString(i, "Name"));
                        }
                        anInfo.SelectorInfo.DataSet = ds;
                        break;
                    case "AddProperty":
                        AlfaDataSetRow sel = anObject.DataSet.GetFirstSelectedRow();
                        if (null == sel)
                            return;
                        AlfaClassLocalSettings cls = sel.Tag as AlfaClassLocalSettings;
                        if (null == cls)
                            return;
                        string descrname = "";
                        // The stored class name may carry extra text; only the part returned here
                        // is used to look up the class's properties.
                        string realClassName = AlfaClass.ParseClassName(cls.ClassName, ref descrname);
                        AlfaPropertyArray allprops = Cntx.ModelSource.GetClassProperties(realClassName);
                        AlfaStrArray allpropnames = new AlfaStrArray();
                        // Properties already listed for this class are left out, so the same name
                        // is not offered again.
                        foreach (AlfaProperty pr in allprops)
                        {
                            if (!cls.BaseProperties.Contains(pr.Name))
                                allpropnames.Add(pr.Name);
                        }
                        AlfaDataSet ds2 = Cntx.CreateStringDataSet(allpropnames, true, false, false);
                        for (int i = 0; i < ds2.Count; i++)
                        {
                            ds2[i].Reference = Cntx.CreateTmpInstance("CntxEmptyEditor").Reference;
                            Cntx.PutValue(ds2[i].Reference, "String", ds2.GetString(i, "Name"));
                        }
                        anInfo.SelectorInfo.DataSet = ds2;
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetach(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet ds = (anObject as PageableDataSetBasedPO).DataSet;
                // The loop checks every row instead of stopping at the first match, but since each
                // reference is created once, only one row can match.
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaDataSetRow row = ds[i];
                    if (row.Reference.Equals(anInfo.Reference))
                    {
                        AlfaClassLocalSettings sett = row.Tag as AlfaClassLocalSettings;
                        // Removing a Class row drops the whole setting, including all its
                        // properties; a Property row removes only its own name.
                        if (row.Category == "Class")
                            settings.Remove(sett);
                        else
                        {
                            // The name is read by column index because the Property row's
                            // ClassName cell is left empty.
                            string prName = row.GetString(ds.GetColIndex("PropName"), true);
                            sett.BaseProperties.Remove(prName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

    }
}
