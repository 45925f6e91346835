/*
 * Shows the alias setting overrides of one class, marks the rows that belong to the current alias,
 * and switches which of them is active. OnGetData labels the Create and CreateAsCopy buttons and
 * queries the unqualified common columns. It then tags rows with categories, adds captions through
 * CustomizeDataAppearance and sets button states in EnableButtons. OnDuplicateInstance copies an
 * override into a new instance. OnExecuteAction turns settings on or off with direct updates to
 * the ALFA_ALIAS_SETTINGS table and refuses rows of any other alias.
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
    public class CONF_OverridenAliasConfigurationDataSet : AlfaExecutable
    {
        /// <summary>
        /// Read only in EnableButtons to decide whether AuditTrail is disabled; while it is null
        /// that step is skipped.
        /// </summary>
        AlfaClass currentClass;

        /// <summary>
        /// Column names come from nameof on the settings type, so they stay in step with its
        /// property names.
        /// </summary>
        protected static readonly string[] _commonProperties = new[] { "Name", "ID", nameof(Briritor_OverrideAliasSettings.OVERRIDEN_OBJECT_NAME), nameof(Briritor_OverrideAliasSettings.OVERRIDEN_CONFIG_TYPE), nameof(Briritor_OverrideAliasSettings.IS_ACTIVE), nameof(Briritor_OverrideAliasSettings.LAST_UPDATE), };

        /// <summary>
        /// Returns class-qualified names, e.g. X.Name for class X; a subclass may override it.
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
                // An unknown class returns without setting a data set or an error.
                if (cl == null)
                    return;
                AlfaButton b = anObject.FindButtonByName("Create");

                if (b != null)
                {
                    b.ClassName = cl.Name;
                    b.Caption = string.Format(SolTr.Translate("Create {0}..."), CommonUtil.GetClassTrCaption(cl));
                }
                // The same variable is reused for the second button; each button is relabelled
                // only if it is present.
                b = anObject.FindButtonByName("CreateAsCopy");
                if (b != null)
                {
                    b.ClassName = cl.Name;
                    b.Caption = string.Format(SolTr.Translate("Create {0} as Copy..."), CommonUtil.GetClassTrCaption(cl));
                }
                var className = cl.Name;
                // Plain names without a class prefix, so the rows below and in
                // CustomizeDataAppearance are read back by the bare column name.
                var showProps = string.Join(",", (from i in _commonProperties select (i + "")));

                var sql = new AlfaSql(className, showProps, "Name");

                var ds = Cntx.GetDataSet(sql);
                // An empty prefix is added to each column name looked up below, matching the
                // unqualified query columns.
                string currentDesc = "";

                ds.Info = new AlfaDataSetInfo();

                for (var i = 0; i < ds.Count; i++)
                {
                    // Only mail account rows that belong to the current alias get a
                    // category. The active or inactive category lets the display and actions tell
                    // those rows apart.
                    if (ds.GetString(i, currentDesc + nameof(Briritor_OverrideAliasSettings.OVERRIDEN_CONFIG_TYPE)) == Briritor_OverrideAliasSettingsTypes.AliasMailAccounts.ToString())
                    {
                        // Compared with the alias name of the model source, e.g. a row whose
                        // overridden object name equals that alias gets CurrentAlias plus one of
                        // the two state categories.
                        if (ds.GetString(i, currentDesc + nameof(Briritor_OverrideAliasSettings.OVERRIDEN_OBJECT_NAME)) == Cntx.ModelSource.Alias.Name)
                        {
                            ds[i].AddCategory("CurrentAlias");
                            if (ds.GetBool(i, currentDesc + nameof(Briritor_OverrideAliasSettings.IS_ACTIVE)))
                            {
                                ds[i].AddCategory("CurrentAliasActive");
                            }
                            else
                            {
                                ds[i].AddCategory("CurrentAliasInactive");
                            }
                        }
                    }
                }

                CustomizeDataAppearance(className, ds);

                anObject.DataSet = ds;

                EnableButtons(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        private void EnableButtons(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Starts enabled; either check below may turn it off, and nothing turns it back
                // on.
                bool enable = true;
                // Outside view mode an ExpandManager is required; a missing or anonymous user also
                // disables the buttons.
                if (anObject.Application.WebAppMode != AlfaWebAppMode.View && Cntx.ModelSource.ExpandManager == null)
                    enable = false;
                if (Cntx.ModelSource.User == null || Cntx.ModelSource.User.Type == UserType.Anonymous)
                    enable = false;

                // The same flag goes to the edit, copy, create, activate and deactivate buttons,
                // each only if it is found.
                var btn = anObject.FindButtonByName(SolBt.Edit);
                if (btn != null)
                    btn.Enabled = enable;

                btn = anObject.FindButtonByName(SolBt.CreateAsCopy);
                if (btn != null)
                    btn.Enabled = enable;

                btn = anObject.FindButtonByName(SolBt.Create);
                if (btn != null)
                    btn.Enabled = enable;

                btn = anObject.FindButtonByName("ActivateSettings");
                if (btn != null)
                    btn.Enabled = enable;

                btn = anObject.FindButtonByName("DeactivateSettings");
                if (btn != null)
                    btn.Enabled = enable;

                // AuditTrail is disabled only when the class is known and auditing is off; it is
                // never enabled here.
                if (currentClass != null && currentClass.Audit == false)
                {
                    btn = anObject.FindButtonByName("AuditTrail");
                    if (btn != null)
                        btn.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at debug level and not put into the error state, so the list
                // still shows. Buttons set before the failure keep their new state.
                QuanoLix.LogHelper.WriteDebug(LogSubjects.Application, ex.Message);
            }
        }

        protected virtual void CustomizeDataAppearance(string aClassName, AlfaDataSet aDs)
        {
            var dsInfo = aDs.Info;

            // Adds a caption only for columns that are found in the data set.
            void createColInfo(string caption, string aColName)
            {
                var colIndex = aDs.GetColIndex(aColName);
                if (colIndex >= 0)
                    dsInfo.CreateColInfo(caption, colIndex);
            }

            // Captions come from the class's own property captions, translated, rather than from
            // fixed text.
            var desc = Cntx.FindClassByName(aClassName);
            // An empty prefix, because the queried columns are unqualified.
            string desc2 = "";
            createColInfo(Tr.TranslateMM(desc.GetPropertyCaption(AlfaCore.AlfaSql.c_NAME_COL, true)), desc2 + AlfaCore.AlfaSql.c_NAME_COL);
            createColInfo(Tr.TranslateMM(desc.GetPropertyCaption(AlfaSql.c_ID_COL, true)), desc2 + AlfaSql.c_ID_COL);
            createColInfo(Tr.TranslateMM(desc.GetPropertyCaption(nameof(Briritor_OverrideAliasSettings.OVERRIDEN_OBJECT_NAME), true)), desc2 + nameof(Briritor_OverrideAliasSettings.OVERRIDEN_OBJECT_NAME));
            createColInfo(Tr.TranslateMM(desc.GetPropertyCaption(nameof(Briritor_OverrideAliasSettings.OVERRIDEN_CONFIG_TYPE), true)), desc2 + nameof(Briritor_OverrideAliasSettings.OVERRIDEN_CONFIG_TYPE));
            createColInfo(Tr.TranslateMM(desc.GetPropertyCaption(nameof(Briritor_OverrideAliasSettings.IS_ACTIVE), true)), desc2 + nameof(Briritor_OverrideAliasSettings.IS_ACTIVE));
            createColInfo(Tr.TranslateMM(desc.GetPropertyCaption(AlfaSql.c_LAST_UPDATE_COL, true)), desc2 + AlfaCore.AlfaSql.c_LAST_UPDATE_COL);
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
                // Only the create-as-copy action fills the new instance.
                if (anInfo.Name == SolBt.CreateAsCopy)
                {
                    var refInst = Cntx.GetInstance(aSrcRef);
                    if (refInst == null)
                        throw new AlfaSolutionException(SolTr.Translate("Selected object no longer exists."));

                    var inst = anInfo.Instance;
                    // An instance supplied with the action is reused; otherwise one of the
                    // source's class is created. Either way it is handed back through anInfo.
                    if (inst == null)
                        inst = Cntx.CreateInstance(refInst.Class.Name);
                    anInfo.Instance = inst;

                    // IS_ACTIVE is not in the copied list, so the source's active flag is not
                    // carried over.
                    Cntx.ModelSource.CopyInstance(refInst, inst, "Description,OVERRIDEN_OBJECT_NAME,OVERRIDEN_CONFIG_TYPE,OPTIONS");

                    // For example, a source named Mail gives Copy of Mail.
                    inst.PutValue("Name", "Copy of " + Cntx.GetStrValue(refInst, "Name"));
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnExecuteAction)]
        public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The selection is read once and used by both actions.
                var selareaRefArray = anObject.GetSelection();

                if (anInfo.Name == "ActivateSettings")
                {
                    // Activation looks only at the first selected row.
                    var type = Cntx.GetStrValue(selareaRefArray[0], nameof(Briritor_OverrideAliasSettings.OVERRIDEN_CONFIG_TYPE));
                    var msAlias = Cntx.GetStrValue(selareaRefArray[0], nameof(Briritor_OverrideAliasSettings.OVERRIDEN_OBJECT_NAME));
                    // A row of another alias stops the action before any update, through the catch
                    // below.
                    if (msAlias != Cntx.ModelSource.Alias.Name)
                        throw new AlfaException(SolTr.Translate("Only changes related to the current MS Alias are allowed."));

                    // First, every other active row with the same type and alias is switched off,
                    // with quotes doubled in type and alias. Together with the next update, this
                    // leaves the chosen row as the single active one for that pair.
                    var sql = "UPDATE ALFA_ALIAS_SETTINGS SET IS_ACTIVE = 0 WHERE IS_ACTIVE = 1 AND REFSTR != '" + selareaRefArray[0].ToString() + "' AND OVERRIDEN_CONFIG_TYPE = '" + (type ?? "").Replace("'", "''") + "' AND OVERRIDEN_OBJECT_NAME = '" + (msAlias ?? "").Replace("'", "''") + "' ";
                    Cntx.ModelSource.DB.ExecuteSql(sql);                    
                    // Then the chosen row is switched on, whatever its earlier state.
                    sql = "UPDATE ALFA_ALIAS_SETTINGS SET IS_ACTIVE = 1 WHERE REFSTR = '" + selareaRefArray[0].ToString() + "' ";
                    Cntx.ModelSource.DB.ExecuteSql(sql);
                }

                if (anInfo.Name == "DeactivateSettings")
                {
                    // Each selected row is switched off in turn. A row of another alias throws,
                    // and rows handled before it stay switched off.
                    for (var i = 0; i < selareaRefArray.Count; i++)
                    {
                        if (Cntx.GetStrValue(selareaRefArray[i], nameof(Briritor_OverrideAliasSettings.OVERRIDEN_OBJECT_NAME)) != Cntx.ModelSource.Alias.Name)
                            throw new AlfaException(SolTr.Translate("Only changes related to the current MS Alias are allowed."));

                        var sql = "UPDATE ALFA_ALIAS_SETTINGS SET IS_ACTIVE = 0 WHERE REFSTR = '" + selareaRefArray[i].ToString() + "' ";
                        Cntx.ModelSource.DB.ExecuteSql(sql);
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
