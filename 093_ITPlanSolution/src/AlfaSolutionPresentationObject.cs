/*
 * Adds a clipboard button and a column-configuration button to a presentation object when it is
 * initialised, then handles the "Configure", "StructureColumns" and "DsReorderCols" actions those
 * buttons raise. A temporary configuration instance (anObjConfInst) is created lazily by
 * OnBeforeEdit or PrepareReorderColumns and reused by all later actions. Every action also needs
 * the dataset definition vx, which is set only by ReadDefinition, so data must have been read
 * before a configure action runs. ReadDefinition reloads vx only when the configuration instance
 * reports CONFIGCHANGED, and clears the flag as it reads it. The static ReorderCols pair moves one
 * column within the stored configuration and saves it.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using static ITPlanSolution.PO_Configurator_EditorHandler;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class AlfaSolutionPresentationObject : AlfaExecutable
{
    protected string xmlDef = "";
    protected bool bAllowClipboard = true;
    protected bool bAllowConfig = true;
    /// <summary>
    /// Dataset definition built by ReadDefinition, the workspace XML definition overlaid with the
    /// user or view-scheme configuration; it is kept between calls until a configuration change is
    /// flagged.
    /// </summary>
    protected ObjectDataSetDef vx;
    /// <summary>
    /// Created on the first OnInitObject call; ReadDefinition calls it inside a try whose catch
    /// ignores failures.
    /// </summary>
    protected AlfaDataSetConfigManager cnfgMan;
    /// <summary>
    /// Temporary "CntxObjUsrConf" instance carrying USERNAME, OBJECTNAME, CONF_CLASSES and the
    /// CONFIGCHANGED flag; it is handed to the editor as the action instance.
    /// </summary>
    protected AlfaInstance anObjConfInst;
    /// <summary>
    /// Written into CONF_CLASSES by PrepareReorderColumns; nothing in this class sets it, so it
    /// stays empty unless a subclass does.
    /// </summary>
    protected string configurableClasses = "";
    protected AlfaViewScheme viewScheme;

    public AlfaSolutionPresentationObject() { }

    /// <summary>
    /// Adds a button that enables the copy function on objectrelation datasets
    /// for those object relation datasets where is not another button with this functionality.
    /// Adds a button that enables some structure functionality when it is possible.
    /// Reads the column info from the corresponding ObjectViewDef or UserPOConfiguration instance when available.
    /// </summary>
    /// <param name="anObject"></param>
    [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
    public virtual void OnInitObject(AlfaPresentationObject anObject)
    {
        if (cnfgMan == null)
        {
            cnfgMan = new AlfaDataSetConfigManager(this.Cntx);
        }

        this.viewScheme = this.Cntx.ModelSource.Solution.CurrentViewScheme;

        // The check is made only while bAllowConfig is still true, so once it turns false it stays
        // false for this handler instance. With user-specific configuration switched on, the flag
        // is not narrowed here.
        if (bAllowConfig && !this.Cntx.ModelSource.Alias.UserPOConfiguration)
        {
            // Configuration stays allowed only for a configurable object with a current view
            // scheme and a presentation app running in View web mode.
            this.bAllowConfig = anObject.ObjectDef.IsConfigurable && ((this.viewScheme != null) && (this.Cntx.ModelSource.PresentationApp != null) && ((AlfaPresentationApp)this.Cntx.ModelSource.PresentationApp).WebAppMode == AlfaWebAppMode.View);
        }

        // Neither button is wanted, so nothing is added.
        if (!bAllowClipboard && !bAllowConfig) return;

        AlfaButton toolbtn = null;

        if (bAllowClipboard)
        {
            var addClipboardButton = true;
            // GetAllChildren fills this array with the button tree, so an AddToClipboard operation
            // nested inside a menu also counts as an existing clipboard button.
            var flatButtons = new AlfaButtonArray();
            if (toolbtn != null)
            {
                for (int i = 0; i < toolbtn.MenuItems.Count; i++)
                {
                    toolbtn.MenuItems[i].GetAllChildren(flatButtons);
                    if (flatButtons != null && flatButtons.FindByOperation(ButtonOperation.AddToClipboard) != null)
                    {
                        addClipboardButton = false;
                        break;
                    }
                }
            }
            else
            {
                // Scans the object's own buttons; the first one whose tree holds an AddToClipboard
                // operation stops the scan and suppresses the new button.
                for (int i = 0; i < anObject.Buttons.Count; i++)
                {
                    anObject.Buttons[i].GetAllChildren(flatButtons);
                    if (flatButtons != null && flatButtons.FindByOperation(ButtonOperation.AddToClipboard) != null)
                    {
                        addClipboardButton = false;
                        break;
                    }
                }
            }

            if (addClipboardButton)
            {
                // The name "_alfaToolsClipboard" is the one SetToolsButtonsVisibility looks up;
                // the button acts on the current selection and accepts several selected rows.
                AlfaButton clipboardButton = new AlfaButton();
                clipboardButton.Name = "_alfaToolsClipboard";
                clipboardButton.Caption = SolTr.Translate("Add to Clipboard");
                clipboardButton.Hint = SolTr.Translate("Add the selected object(s) to the clipboard.");
                clipboardButton.Type = AlfaButtonType.Action;
                clipboardButton.DisableInShowMode = false;
                clipboardButton.Operation = ButtonOperation.AddToClipboard;
                clipboardButton.ApplyTo = "Selection";
                clipboardButton.MultiSelect = true;
                if (toolbtn != null)
                {
                    toolbtn.MenuItems.Add(clipboardButton);
                }
                else
                {
                    clipboardButton.Picture = "Clipboard";
                    anObject.Buttons.Add(clipboardButton);
                }
            }
        }

        if (bAllowConfig)
        {
            bool isDuResultWizardView = false;
            // A view whose parent is a wizard gets no configuration button.
            if ((anObject.View != null) && (anObject.View.Parent != null) && (anObject.View.Parent is AlfaWizard))
            {
                isDuResultWizardView = true;
            }
            // Also needs a non-blank XML definition, since the configuration edits that
            // definition's columns.
            if (!isDuResultWizardView && (anObject.ObjectDef.IsConfigurable && (anObject.XmlDef.Trim() != "")))
            {
                // The static ShowStructureButton flag decides which of two buttons is added: the
                // classic "Configure" button that opens PO_Configurator_Editor, or the
                // "StructureColumns" button built by CreateStructureColumnsButton.
                if (!PrideRen.SubViews.PresObjButtonOpSubviews.DataSetCustomizeColumnsSubView.ShowStructureButton)
                {
                    // The name "Configure" is the action name matched in OnExecuteAction and
                    // OnBeforeEdit and the name SetToolsButtonsVisibility looks up.
                    AlfaButton confBtn = new AlfaButton();
                    confBtn.Name = "Configure";
                    confBtn.Caption = SolTr.Translate("Configure");
                    confBtn.Type = AlfaButtonType.Action;
                    confBtn.Operation = ButtonOperation.Action;
                    confBtn.Transaction = true;
                    confBtn.ApplyTo = "BaseInstance";
                    confBtn.View = "PO_Configurator_Editor";
                    confBtn.MultiSelect = true;
                    confBtn.DisableInShowMode = false;
                    confBtn.Hint = Tr.Translate("Configure the visible columns and their order for the dataset.");

                    if (toolbtn != null)
                    {
                        toolbtn.MenuItems.Add(confBtn);
                    }
                    else
                    {
                        confBtn.Picture = "Configure";
                        anObject.Buttons.Add(confBtn);
                    }
                }
                else
                {
                    // Passing true asks for a picture on the button.
                    AlfaButton configStructBtn = CreateStructureColumnsButton(toolbtn == null);
                    if (configStructBtn != null)
                    {
                        if (toolbtn != null)
                        {
                            toolbtn.MenuItems.Add(configStructBtn);
                        }
                        else
                        {
                            anObject.Buttons.Add(configStructBtn);
                        }
                    }
                }
            }
        }

        if (toolbtn != null)
        {
            anObject.CustomizedButtons.Add(new AlfaButton(toolbtn));
        }
    }

    /// <summary>
    /// Builds the "StructureColumns" button shown in the content menu; its name is the action name
    /// OnExecuteAction switches on, and it has RescanAfterExecution turned off.
    /// </summary>
    private AlfaButton CreateStructureColumnsButton(bool bSetPicture)
    {
        AlfaButton _confBtn = new AlfaButton();
        _confBtn.Name = "StructureColumns";
        _confBtn.Caption = Tr.Translate(AlfaUIControlTexts.StructureColumnsButton.GetDescription());
        if (bSetPicture)
        {
            _confBtn.Picture = "dlt-icon-layout-details_Teal";
        }
        _confBtn.Location = ButtonLocation.OnContentMenu;
        _confBtn.Type = AlfaButtonType.Action;
        _confBtn.Operation = ButtonOperation.Action;
        _confBtn.ApplyTo = "BaseInstance";
        _confBtn.MultiSelect = true;
        _confBtn.Transaction = true;
        _confBtn.DisableInShowMode = false;
        _confBtn.Hint = SolTr.Translate("Configure the visible columns and their order for the dataset.");
        _confBtn.RescanAfterExecution = false;
        return _confBtn;
    }

    /// <summary>
    /// Dispatches on the action name; any exception is stored in the object's ErrorState instead of
    /// propagating, and unknown names do nothing.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            switch (anInfo.Name)
            {
                case "Configure":
                    {
                        // vx is null until ReadDefinition has run, so configuring before the data
                        // has been read is refused.
                        if (!anObject.ObjectDef.IsConfigurable || (this.vx == null))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be configured."));
                        }

                        // Ensures the configuration instance exists and fills it; the instance
                        // then becomes the target of the Edit operation that follows.
                        this.PrepareReorderColumns(anObject, anObject.Globals, anInfo);
                        anInfo.Instance = this.anObjConfInst;
                        anInfo.NextOperation = ButtonOperation.Edit;

                        if (this.vx.Entries.Count > 0)
                        {
                            anInfo.View = "PO_Configurator_Editor";
                        }
                        break;
                    }
                case "StructureColumns":
                    {
                        if (!anObject.ObjectDef.IsConfigurable || (this.vx == null))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be configured."));
                        }

                        this.PrepareReorderColumns(anObject, anObject.Globals, anInfo);
                        // The structure variant passes the configuration instance and an operation
                        // marker through the object's Globals and then shows the instance instead
                        // of editing it.
                        anObject.Globals["ObjConfInst"] = this.anObjConfInst;
                        anObject.Globals["StructureOperation"] = "PresentationObject";
                        anInfo.Instance = this.anObjConfInst;
                        anInfo.NextOperation = ButtonOperation.Show;
                        break;
                    }
                case "DsReorderCols":
                    {
                        // Unlike the other actions, this case does nothing silently when
                        // configuration is not possible.
                        if (anObject.ObjectDef.IsConfigurable && (this.vx != null))
                        {
                            // A throwaway globals object is used so the reorder call does not
                            // write POObjectDef or UserSpecific into the object's own Globals.
                            var globVars = new AlfaGlobalVars("dummy");
                            this.PrepareReorderColumns(anObject, globVars, anInfo);
                            // anInfo carries the dragged ("src") and target ("trg") column names
                            // read by the static ReorderCols.
                            ReorderCols(this.Cntx, this.anObjConfInst.Reference, globVars, anInfo);
                        }
                        break;
                    }


            }
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }

    /// <summary>
    ///     Called before an instance of this class (independent of rowset) is edited.
    /// </summary>
    /// <param name="anObject">Represents the current object</param>
    /// <param name="anInfo">Represents the ActionInfo object of the current button action </param>
    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public virtual void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // Only the "Configure" action is handled here; it creates the configuration instance
            // on first use exactly as PrepareReorderColumns does.
            if (anInfo.Name == "Configure")
            {
                if (!anObject.ObjectDef.IsConfigurable)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The object cannot be configured."));
                }


                if (this.anObjConfInst == null)
                {
                    this.anObjConfInst = this.Cntx.CreateTmpInstance("CntxObjUsrConf");
                    this.anObjConfInst.PutValue("USERNAME", this.Cntx.ModelSource.User.Name);
                    this.anObjConfInst.PutValue("OBJECTNAME", anObject.Name);
                }

                // Clearing the flag before editing means ReadDefinition reloads vx only if the
                // flag becomes true after this point.
                this.anObjConfInst.PutValue("CONFIGCHANGED", false);
                anInfo.Instance = this.anObjConfInst;
            }
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }


    /// <summary>
    ///     Reads the column definition from the workspace and exchange the workspace PO definition for the
    ///     corresponding user specific definition when available.
    /// </summary>
    /// <param name="anObject"></param>
    protected virtual void ReadDefinition(AlfaPresentationDataSet anObject)
    {
        bool configurationChanged = false;
        // The flag is read and cleared in the same step, so one change triggers exactly one
        // reload.
        if (this.anObjConfInst != null)
        {
            configurationChanged = this.Cntx.GetBoolValue(anObjConfInst, "CONFIGCHANGED");
            this.anObjConfInst.PutValue("CONFIGCHANGED", false);
        }

        // Rebuilds from the workspace XML definition when nothing is cached or a change was
        // flagged.
        if ((this.vx == null) || configurationChanged)
        {
            this.vx = new ObjectDataSetDef(this.Cntx);
            string xmlDef = this.Cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(anObject.ObjectDef);
            this.vx.ReadXml(xmlDef);
            try
            {
                // The alias decides the overlay source: a per-user configuration, or the
                // configuration of the object's view scheme for the view's local solution (null
                // when there is no view).
                if (this.Cntx.ModelSource.Alias.UserPOConfiguration)
                {
                    // If the overlay throws, the assignment never happens and vx keeps the plain
                    // workspace definition.
                    this.vx = this.cnfgMan.ReadUserConfiguration(this.vx, anObject.Name);
                }
                else
                {
                    this.vx = this.cnfgMan.ReadViewSchemeConfiguration(this.vx, anObject.Name, anObject.View?.LocalSolution);
                }
            }
            catch { /*Ignore for the ReadOnlyAccess*/ }
        }

        // A non-empty comment in the definition replaces the caption bar text.
        if (this.vx.Comment != "")
        {
            anObject.CaptionBarString = this.vx.Comment;
        }
    }

    /**
     * Reorder columns of the configurator object based on the columns sent by Client to the runner
     * @param anInfo the action info object of the running operation (would contain the clicked operation if we are re-ordering the data set
     * */
    public static bool ReorderCols(AlfaActionInfo anInfo, AlfaStrArray columns)
    {
        // Moves column "src" next to column "trg" in place and returns whether anything changed;
        // if either name is missing the list is untouched and false is returned.
        var name = anInfo.Values["src"];
        var name2 = anInfo.Values["trg"];
        var reordered = false;
        var num = columns.IndexOf(name);
        var num2 = columns.IndexOf(name2);
        if (num >= 0 && num2 >= 0)
        {
            reordered = true;
            // Moving forward inserts after the target and then removes the original. Example:
            // A,B,C,D with src=B (index 1), trg=D (index 3): B is appended, giving A,B,C,D,B, then
            // index 1 is removed, giving A,C,D,B.
            if (num < num2)
            {
                if (num2 == columns.Count - 1)
                {
                    columns.Add(name);
                }
                else
                {
                    columns.AddAt(name, num2 + 1);
                }

                columns.RemoveAt(num);
            }
            else
            {
                // Moving backward inserts before the target, which shifts the original one place,
                // hence num + 1. Example: A,B,C,D with src=D (3), trg=B (1): A,D,B,C,D, then index
                // 4 is removed, giving A,D,B,C. When src equals trg the list ends unchanged but
                // true is still returned.
                columns.AddAt(name, num2);
                columns.RemoveAt(num + 1);
            }
        }

        return reordered;
    }

    /**
    * Reorders configurator columns based on the data set configuration from server side.
    * */
    public static void ReorderCols(IAlfaContext aContext, AlfaReference aConfReference, AlfaGlobalVars globalVars, AlfaActionInfo anInfo)
    {
        // Loads the stored configuration behind the reference; only the first entry's ShowProps
        // list is reordered, and the configuration is saved only when ReorderCols reports a
        // change.
        var configurator = new Configurator(aContext, aConfReference);
        configurator.Init(globalVars, false);
        if (configurator.ConfigurationDef != null && configurator.ConfigurationDef.Entries.Count > 0)
        {
            var entry = configurator.ConfigurationDef.Entries[0];
            var columns = new AlfaStrArray(entry.ShowProps, ',');
            if (ReorderCols(anInfo, columns))
            {
                entry.ShowProps = columns.ToCommaString();
                configurator.SaveConfiguration();
            }
        }
    }

    /**
     * Prepare the re-ordering of configurator columns initially, based on the created configurator instance and entries.
     * */
    private void PrepareReorderColumns(AlfaPresentationObject anObject, AlfaGlobalVars globals, AlfaActionInfo anInfo)
    {
        // Fills the configuration instance and the globals the configurator reads; callers check
        // that vx is not null, since vx.Entries is read below.
        if (this.anObjConfInst == null)
        {
            this.anObjConfInst = this.Cntx.CreateTmpInstance("CntxObjUsrConf");
            this.anObjConfInst.PutValue("USERNAME", this.Cntx.ModelSource.User.Name);
            this.anObjConfInst.PutValue("OBJECTNAME", anObject.Name);
        }

        this.anObjConfInst.PutValue("CONFIGCHANGED", false);
        this.anObjConfInst.PutValue("CONF_CLASSES", this.configurableClasses);
        if (this.vx.Entries.Count > 0)
        {
            anInfo.View = "PO_Configurator_Editor";
        }

        //Pass the PO def to the globalVars for usage
        globals["POObjectDef"] = anObject.ObjectDef;

        // Informs the configurator that the user-specific configuration should be used
        if (this.Cntx.ModelSource.Alias.UserPOConfiguration)
        {
            // The configurator receives the flag as the strings "true" or "false", not as a
            // boolean.
            globals["UserSpecific"] = "true";
        }
        else
        {
            globals["UserSpecific"] = "false";
        }
    }

    /// <summary>
    /// Shows or hides the clipboard, Configure and StructureColumns buttons by name; any of them
    /// that is missing is skipped.
    /// </summary>
    public static void SetToolsButtonsVisibility(AlfaPresentationObject anObject, bool bVisible)
    {
        AlfaButton btn = anObject.FindButtonByName("_alfaToolsClipboard");
        if (btn != null)
        {
            btn.Visible = bVisible;
        }
        btn = anObject.FindButtonByName("Configure");
        if (btn != null)
        {
            btn.Visible = bVisible;
        }
        btn = anObject.FindButtonByName("StructureColumns");
        if (btn != null)
        {
            btn.Visible = bVisible;
        }
    }
}
