using System;
using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Designer handler for per-class local settings: shows classes with their chosen base
    /// properties as a flat list of rows and edits the shared settings array in place.
    /// </summary>
    [TorlafenClass("PresentationObjectHandler")]
    public class PropGridPO_ClassLocalSettingsEditorHandler: TorlafenExecutable
    {
        private TorlafenClassLocalSettingsArray settings;

        /// <summary>
        /// The default constructor of <c>PropGridPO_ClassLocalSettingsEditorHandler</c> class.
        /// </summary>
        public PropGridPO_ClassLocalSettingsEditorHandler(): base()
        {}


        [TorlafenMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetDataSet(TorlafenPresentationDataSet anObject)
        {
            try
            {
                // The settings array is read from the view globals only once and then reused; add,
                // select and detach all change this same instance, so they rely on OnGetData
                // having run first.
                if (null == settings)
                    settings = anObject.Globals["TorlafenClassLocalSettingsArray"] as TorlafenClassLocalSettingsArray;

                TorlafenDataSet ds = new TorlafenDataSet();
                ds.AddColumn("ClassName", TorlafenValueType.String, false);
                ds.AddColumn("PropName", TorlafenValueType.String, false);
                ds.Info = new TorlafenDataSetInfo();
                ds.Info.CreateColInfo(Tr.Translate("Class"), ds.GetColIndex("ClassName"));
                ds.Info.CreateColInfo(Tr.Translate("Property"), ds.GetColIndex("PropName"));
                // Rows are flat: each class row is followed directly by one row per base property,
                // and every row's Tag holds the owning settings object so later handlers can reach
                // it.
                foreach (TorlafenClassLocalSettings sett in settings)
                {
                    TorlafenDataSetRow newRow = ds.AddEmptyRow();
                    // Each row gets its own temporary instance reference; detach matches rows by
                    // this reference, so no two rows may share one.
                    newRow.Reference = Cntx.CreateTmpInstance("CntxEmptyEditor").Reference;
                    newRow.Tag = sett;
                    // Category tells detach what to remove: "Class" drops the whole setting,
                    // anything else drops a single property name.
                    newRow.Category = "Class";
                    newRow.Values[ds.GetColIndex("ClassName")].Set(sett.ClassName);
                    foreach (string prName in sett.BaseProperties)
                    {
                        TorlafenDataSetRow newPrRow = ds.AddEmptyRow();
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

        [TorlafenMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddClassOrProperty(TorlafenPresentationDataSet anObject, TorlafenActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "AddClass":
                        // The selector row is found by the reference created in OnGetSelector; if
                        // it is gone, nothing is added.
                        TorlafenDataSetRow rowc = anInfo.SelectorInfo.DataSet.Rows.FindRowByReference(anInfo.Reference);
                        if (null == rowc)
                            return;
                        // Column 0 of the selector data set holds the chosen class name.
                        // OnGetSelector already left out classes in use, so a repeat can only come
                        // from a stale selector.
                        string className = rowc.GetString(0, true);

                        TorlafenClassLocalSettings newSetting = new TorlafenClassLocalSettings();
                        newSetting.ClassName = className;
                        settings.Add(newSetting);
                        break;
                    case "AddProperty":
                        TorlafenDataSetRow rowp = anInfo.SelectorInfo.DataSet.Rows.FindRowByReference(anInfo.Reference);
                        if (null == rowp)
                            return;

                        string prName = rowp.GetString(0, true);
                        // A blank property name is ignored so that no empty entry reaches
                        // BaseProperties.
                        if (String.IsNullOrWhiteSpace(prName))
                            return;
                        // The new property goes to the class of the first selected row; a property
                        // row's Tag is also its class setting, so either kind of row works.
                        TorlafenDataSetRow sel = anObject.DataSet.GetFirstSelectedRow();
                        if (null == sel)
                            return;
                        TorlafenClassLocalSettings sett = sel.Tag as TorlafenClassLocalSettings;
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
        [TorlafenMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(TorlafenPresentationDataSet anObject, TorlafenActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "AddClass":
                        // The class selector lists only classes that have no setting yet, so the
                        // same class cannot be added twice.
                        TorlafenStrArray allclasses = Cntx.ModelSource.GetAllClassNames(true, true, true, false);
                        TorlafenStrArray usedClasses = new TorlafenStrArray();
                        foreach (TorlafenClassLocalSettings sett in settings)
                        {
                            usedClasses.Add(sett.ClassName);
                        }
                        allclasses = allclasses.Difference(usedClasses);
                        TorlafenDataSet ds = Cntx.CreateStringDataSet(allclasses, true, false, false);
                        for (int i = 0; i < ds.Count; i++)
                        {
                            // Each choice gets a temporary instance holding its name under
                            // "String", so OnAddInstance can find the row by reference.
                            ds[i].Reference = Cntx.CreateTmpInstance("CntxEmptyEditor").Reference;
                            Cntx.PutValue(ds[i].Reference, "String", ds.GetString(i, "Name"));
                        }
                        anInfo.SelectorInfo.DataSet = ds;
                        break;
                    case "AddProperty":
                        TorlafenDataSetRow sel = anObject.DataSet.GetFirstSelectedRow();
                        if (null == sel)
                            return;
                        TorlafenClassLocalSettings cls = sel.Tag as TorlafenClassLocalSettings;
                        if (null == cls)
                            return;
                        string descrname = "";
                        // ParseClassName splits the stored name; only the returned class name is
                        // used to look up properties, and descrname is discarded.
                        string realClassName = TorlafenClass.ParseClassName(cls.ClassName, ref descrname);
                        TorlafenPropArray allprops = Cntx.ModelSource.GetClassProperties(realClassName);
                        TorlafenStrArray allpropnames = new TorlafenStrArray();
                        foreach (TorlafenProperty pr in allprops)
                        {
                            // Properties already chosen for this class are left out of the list,
                            // which prevents duplicates.
                            if (!cls.BaseProperties.Contains(pr.Name))
                                allpropnames.Add(pr.Name);
                        }
                        TorlafenDataSet ds2 = Cntx.CreateStringDataSet(allpropnames, true, false, false);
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
                // Only the message is kept here, while the other handlers pass the whole
                // exception.
                anObject.ErrorState.SetError(e.Message);
            }
        }
        [TorlafenMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetach(TorlafenPresentationDataSet anObject, TorlafenActionInfo anInfo)
        {
            try
            {
                TorlafenDataSet ds = (anObject as PageableDataSetBasedPO).DataSet;
                // The loop scans every row and does not stop at the first match.
                for (int i = 0; i < ds.Count; i++)
                {
                    TorlafenDataSetRow row = ds[i];
                    if (row.Reference.Equals(anInfo.Reference))
                    {
                        TorlafenClassLocalSettings sett = row.Tag as TorlafenClassLocalSettings;
                        // Removing a class row drops the setting and, with it, all its properties;
                        // the next OnGetData rebuilds the rows from settings.
                        if (row.Category == "Class")
                            settings.Remove(sett);
                        else
                        {
                            // For a property row the name comes from the PropName column, and only
                            // that name is removed from the owning setting.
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
