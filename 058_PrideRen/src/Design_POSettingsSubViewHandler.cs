/*
 * Edits per-button access settings for one presentation object. OnEnterView looks up the class
 * settings of the object's base class, or of the built-in settings class when there is no base
 * reference. It also works out the owner (content area, report or data navigator view) and picks
 * the matching POSettings entry. OnGetConfigDataSet lists each named button as a row showing
 * Default, Custom or No Access, with the matching button settings kept in the row Tag. OnSubmit
 * turns changed rows into added, updated or removed button settings, saves the class settings, and
 * sets the view Tag.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.SubViews;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using System;
using System.Collections.Generic;
using System.Text;

namespace PrideRen
{
    [AlfaClass("ViewHandler")]
    public class Design_POSettingsSubviewHandler : AlfaExecutable
    {
        private AlfaPresentationObject _po;
        private QuanoLix.AlfaClassSettings _cs;
        private QuanoLix.ClassPOSettings _poSet;
        /// <summary>
        /// Class name used to look up class settings; set in OnEnterView.
        /// </summary>
        private string _fullClassName = "";
        /// <summary>
        /// Owner type and name stay empty unless the view is a content area, a report or a data
        /// navigator view. Every new button settings entry is stamped with these values.
        /// </summary>
        private string _ownerType = "";
        private string _ownerName = "";

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            _po = aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] as AlfaPresentationObject;
            // An empty base reference selects the built-in settings class instead of a class and
            // stereotype name.
            _fullClassName = _po.BaseReference.IsEmpty ? QuanoLix.Constants.AlfaBuiltInSettingsClass : this.Cntx.GetClassAndStereotypeName(_po.BaseReference);
            _cs = this.Cntx.ModelSource.Solution.GetClassSettings(_fullClassName, false);
            // _cs may be null; the null-conditional lookup then leaves _poSet null, and the data
            // set shows every button as Default.
            _poSet = _cs?.POSettings.Find(set=>set.Name==_po.Name);
            _ownerType = "";
            _ownerName = "";
            if (_po.View != null && _po.View.ViewDef != null)
            {
                // Content area mode is checked before the report and view checks; its owner name
                // is the object definition's name.
                if (_po.View.ObjectViewMode == ObjectViewMode.ContentArea)
                {
                    _ownerType = AlfaViewEntry.ContentAreaItemWebStatusTypes.ContentArea.ToString();
                    _ownerName = _po.View.ObjectDef.Name;
                } else { 
                     // A report owns the view when the view definition's OwnerTag is an
                     // AlfaReport; otherwise only a DataNavigator view definition sets an owner.
                     var report = _po.View.ViewDef.OwnerTag as AlfaReport;
                    if (report != null)
                    {
                        _ownerType = "Report";
                        _ownerName = report.Name;
                    }
                    else if (_po.View.ViewDef.Type == AlfaViewDef.Types.DataNavigator)
                    {
                        _ownerType = AlfaViewEntry.ContentAreaItemWebStatusTypes.View.ToString();
                        _ownerName = _po.View.ViewDef.Name;
                    }
                 }
            }

            // A settings entry matches by name plus owner. Entries whose owner type and name are
            // both empty (as stored) match for every owner; their button settings carry the owner,
            // so settings made for one report or view never apply to another.
            _poSet = _cs?.POSettings.Find(set => (set.Name == _po.Name) && ((set.OwnerName=="" && set.OwnerType == "") || (set.OwnerType==_ownerType && set.OwnerName == _ownerName)));

        }
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetConfigDataSet(AlfaPresentationDataSet anObject)
        {
            // The new TorlafenDataSet is discarded straight away. The context-created data set is
            // the one filled.
            AlfaDataSet dataSet = new AlfaDataSet();
            dataSet = Cntx.CreateDataSet("","");

            // Columns are added in the order name, caption, config, which matches the index
            // constants 0, 1 and 2 used by the column infos and by OnSubmit.
            dataSet.AddColumn(Columns.ItemName, AlfaValueType.String, false);
            dataSet.AddColumn(Columns.ItemCaption, AlfaValueType.String, true);
            dataSet.AddColumn(Columns.ItemConfig, AlfaValueType.String, false);



            dataSet.Info = new AlfaDataSetInfo();
            dataSet.Info.ShowRowNumbers = false;
            dataSet.Info.ShowSelectRowColumn = false;
            dataSet.Info.PersistClientSideState = false;

            // The name column is hidden, but OnSubmit still reads it by index as the operation
            // name.
            dataSet.Info.CreateColInfo(Tr.TranslateMM("Button Name"), Columns.Name).IsVisible = false;
            dataSet.Info.CreateColInfo(Tr.Translate("Button Caption"), Columns.Caption);
            var cfgInfo = dataSet.Info.CreateColInfo(Tr.TranslateMM("Configuration"), Columns.Config);

            // The config column is editable and limited to three stored values, each paired with
            // its translated display text.
            cfgInfo.Range = Cntx.CreateStringDataSet(new(){ ConfigNames.Default, ConfigNames.Custom, ConfigNames.NoAccess}, new() { Tr.Translate("Default"), Tr.Translate("Custom"), Tr.Translate("No Access") }, false, false);
            cfgInfo.ReadOnly = false;

            AlfaButtonArray allButtons = new AlfaButtonArray();
            // All descendants of the root button are collected; buttons with an empty or null name
            // get no row.
            _po.RootButton.GetAllChildren(allButtons);
            foreach (AlfaButton aBtn in allButtons)
            {
                if (aBtn.Name.IsEmptyOrNull() == false)
                {
                    var row = dataSet.AddEmptyRow();
                    // The row just added is the last one, so its index is Count - 1.
                    int rIdx = dataSet.Count - 1;
                    dataSet.PutValue(rIdx, Columns.ItemName, aBtn.Name);
                    string caption = string.Empty;
                    if (aBtn.Level > 1)
                    {
                        // Below level 1 the caption is prefixed by the parent's caption; for
                        // example, parent Edit and child Copy give Edit>Copy. Without a parent
                        // caption, the button's own caption is used, or failing that its name.
                        caption = aBtn.Parent.Caption.IsDefined() ?  aBtn.Parent.Caption + ">" +  aBtn.Caption: aBtn.Caption.IsDefined()? aBtn.Caption: aBtn.Name;
                    }
                    else
                    {
                        caption = aBtn.Caption.IsDefined() ? aBtn.Caption : aBtn.Name;
                    }
                    dataSet.PutValue(rIdx, Columns.ItemCaption, caption);

                    ClassButtonSettings btnSet = null;
                    if (_poSet != null)
                    {
                        // An entry for the current owner is looked up first. Only when none exists
                        // does an entry with null or empty owner fields serve as the fallback.
                        btnSet = _poSet.ButtonSettings.Find(set => set.OperName == aBtn.Name && set.OwnerType == _ownerType && set.OwnerName == _ownerName);
                    }
                    if ((btnSet == null) && (_poSet != null))
                    {
                        btnSet = _poSet.ButtonSettings.Find(set => (set.OperName == aBtn.Name) && (set.OwnerType is null or ""  && set.OwnerName is null or ""));
                    }
                    // The row Tag keeps the found settings object, so OnSubmit can change or
                    // remove that exact entry.
                    row.Tag = btnSet;

                    string stCfg = "";
                    // No entry shows Default, an entry with Access shows Custom, and any other
                    // access right shows No Access.
                    if (btnSet==null)
                    {
                        stCfg = ConfigNames.Default;
                    }
                    else if (btnSet.AccessRight == ButtonAccessRight.Access)
                    {
                        stCfg = ConfigNames.Custom;
                    }
                    else
                    {
                        stCfg = ConfigNames.NoAccess;
                    }
                    dataSet.PutValue(rIdx, Columns.ItemConfig, stCfg);
                    // The cell keeps the untranslated config name as its value and shows the
                    // translated text.
                    row[Columns.Config].Set(stCfg).TranslatedDatum = Tr.Translate(stCfg);
                }
            }


            anObject.DataSet = dataSet;
        }

        internal static class ConfigNames
        {
            public const string Default = "Default";
            public const string Custom = "Custom";
            public const string NoAccess = "No Access";
        }

        internal static class Columns
        {
            public const string ItemName = "ItemName";
            public const string ItemCaption = "ItemCaption";
            public const string ItemConfig = "Config";
            public const int Name = 0;
            public const int Caption = 1;
            public const int Config = 2;
        }


        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
        {
            // Reads the grid back through the control name set by the factory; the cast requires
            // that control's presentation object to be an AlfaPresentationDataSet.
            AlfaPresentationDataSet dsPo = (AlfaPresentationDataSet) ((AlfaView)aView).Controls.Find(Design_POSettingsSubView.ConfigDataControlName).PresentationObject;
            AlfaCore.AlfaDataSet ds = dsPo.DataSet;
            bool set = false;
            foreach (var row in ds.Rows)
            {
                // Only rows the user changed are applied; unchanged rows leave their settings
                // untouched.
                if (row.Changed)
                {
                    string opName = row.GetString(Columns.Name);
                    // The stored untranslated config name selects the case; a value matching none
                    // of the three cases changes nothing.
                    string stConfig = row[Columns.Config].ToString();
                    // The POSettings entry is created on the first changed row. It is created
                    // without an owner, so OnEnterView finds it again for every owner.
                    if (_poSet == null)
                    {
                        _poSet = new ClassPOSettings() { Name = _po.Name};
                        _cs.POSettings.Add(_poSet);
                    }
                    switch (stConfig)
                    {
                        // Default removes the row's entry if there was one. When that entry is the
                        // owner-less fallback, it is removed for every owner.
                        case ConfigNames.Default:
                            var  definedBtn = row.Tag as ClassButtonSettings;
                            if (definedBtn != null)
                            {
                                _poSet.ButtonSettings.Remove(definedBtn);
                            }
                            set = true;                            
                            break;
                        case ConfigNames.Custom:
                            var btn = row.Tag as ClassButtonSettings;
                            // A new entry is created for the current owner; an entry already in
                            // the Tag, even an owner-less one, is updated in place.
                            if (btn == null)
                            {
                                btn = new ClassButtonSettings() { OperName = opName,OwnerType= _ownerType,OwnerName=_ownerName };
                                _poSet.ButtonSettings.Add(btn);
                            }
                            btn.AccessRight = ButtonAccessRight.Access;                            
                            set = true;
                            break;
                        case ConfigNames.NoAccess:
                            var bps = row.Tag as ClassButtonSettings;
                            if (bps == null)
                            {
                                bps = new ClassButtonSettings() { OperName = opName , OwnerType = _ownerType, OwnerName = _ownerName };
                                _poSet.ButtonSettings.Add(bps);
                            }
                            bps.AccessRight = ButtonAccessRight.NoAccess;
                            set = true;
                            break;
                    }
                }
            }
            // Saving runs only when at least one changed row held one of the three config names.
            if (set == true)
            {
                this.Cntx.ModelSource.ViewManager.ChangeObject(_cs);
                // The class settings are first marked as changed and then saved to the database.
                // Afterwards the view Tag is set to true, which Design_POSettingsSubView.OnHide
                // checks.
                this.Cntx.ModelSource.ViewManager.SaveIntoDatabase(_cs, this.Cntx.ModelSource);
                ((AlfaView)aView).Tag = true;
            }

        }




    }
}
