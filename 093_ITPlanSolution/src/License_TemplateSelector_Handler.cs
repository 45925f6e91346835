/*
 * Drives a license editor view. It fills a template picker and a license-mode picker, builds a
 * property grid of editable parameters from the chosen template, and on a confirmed exit validates
 * the inputs, stores them as generic attributes owned by the edited object, substitutes them into
 * the template XML and converts the result into database license content. OnEnterView must run
 * first, because it creates _gam and sets _bNewInstance and _anCopiedGenericAttrib, which every
 * later handler reads. OnGetPropertyGrid fills _attrs and _lstLicTemplateParams from one template,
 * and OnExitView needs both of them. For existing licenses, the database references of the stored
 * items are copied onto the regenerated items before saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing;
using AlfaCore.Licensing.V3;
using LicenseCommon = AlfaCore.Licensing.V3.LicenseCommon;
using PrideRen;
namespace ITPlanSolution
{
    /// <summary>
    /// Registered as an editor handler. The framework calls the methods tagged with AlfaMethod on
    /// one instance, so state set by one view event is read by later events through the fields
    /// below.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class License_TemplateSelector_Handler : AlfaExecutable
    {
        /// <summary>
        /// Full parameter list of the selected template, hidden parameters included, rebuilt by the
        /// three-argument GetAttributesForEdit. GenerateLicenseParamInputs walks it in order to
        /// build the substitution values.
        /// </summary>
        List<AlfaLicenseTemplateParameter> _lstLicTemplateParams = new List<AlfaLicenseTemplateParameter>();
        private GenericAttributeManager _gam;
        /// <summary>
        /// Visible, editable parameters keyed by TechName, set in OnGetPropertyGrid. OnExitView
        /// validates and reads values from it, so the grid must have been built for the current
        /// template before the view is left.
        /// </summary>
        private GenericAttributeDictionary _attrs;
        /// <summary>
        /// Used as the Group of every GenericAttribute this handler builds or writes. It is also
        /// the property name read from a template to get its parameter XML in ReadParameterLists.
        /// </summary>
        private readonly string sParameterGrp = "Parameters";
        /// <summary>
        /// Control names passed to FindControl. They must match the view's control names exactly as
        /// spelled.
        /// </summary>
        private readonly string _TemplateSelector = "cmbLicenseTemplateSelctor";
        private readonly string _LicModeSelector = "cmbLicenseCategory";
        private readonly string _EditorMessageCtrl = "htmProcessingMessage";
        /// <summary>
        /// Generic-attribute references passed in through the view globals when an actual license
        /// is created. Non-null means copy mode: the Evaluation mode is left out of the mode list,
        /// and these references are the fallback source of existing values.
        /// </summary>
        private AlfaRefArray _anCopiedGenericAttrib;
        /// <summary>
        /// True when the view's base object is new. It is false for edits and for the
        /// create-actual-license action. It decides whether inactive templates are listed, whether
        /// selections are preselected and whether stored values are loaded.
        /// </summary>
        private bool _bNewInstance;


        /// <summary>
        /// Runs when the view opens. It must come before the other handlers because it creates _gam
        /// and sets the mode flags they read.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            _gam = new GenericAttributeManager(Cntx);

            if (Cntx.IsInstanceNew(aView.BaseReference))
            {
                _bNewInstance = true;
            }
            // The create-actual-license button overrides the new-instance flag. The object is then
            // treated like an existing one, and its initial values come from the copied references
            // stored in the view globals.
            if (string.Equals(((AlfaPresentationObject)aView.Activator)?.CurrentActionInfo.Button.Name, "mnCreateActualLicense", 
                StringComparison.OrdinalIgnoreCase))
            {
                _bNewInstance = false;
                _anCopiedGenericAttrib = (AlfaRefArray)aView.Globals["LicenseTemplateGenericAttributes"];
            }

            // For edits and copies the template cannot be changed here, so its picker is disabled.
            if (!_bNewInstance)
            {
                if (aView.FindControl(_TemplateSelector) is AlfaControl anCtrlTemplateSelector)
                {
                    anCtrlTemplateSelector.Enabled= false;
                }

                // In copy mode the license category stays editable only for an administrator.
                if (_anCopiedGenericAttrib!=null)
                {
                    if (aView.FindControl(_LicModeSelector) is AlfaControl anCtrlLicenseMode)
                    {
                        if (!LicenseCommon.CheckAdminLogin(Cntx))
                        {
                            anCtrlLicenseMode.Enabled = false;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Supplies the template picker's rows: an empty first row, then one row per template,
        /// valued by reference string and shown by name.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTemplateNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = GetTemplateNames(aView);
        }

        /// <summary>
        /// Evaluation is offered only outside copy mode. The stored category of an existing object
        /// is then preselected.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetLicenseModes(IAlfaView aView, IAlfaControl aCtrl)
        {
            var bIncludeEvaluation = _anCopiedGenericAttrib == null;
            var anDataSet = CreateLicModeEnumDataSet(bIncludeEvaluation);
            anDataSet = SetLicModePreSelection(anDataSet,aView);
            aCtrl.DataSet = anDataSet;
        }
        /// <summary>
        /// Rebuilds the parameter grid for the selected template and mode. It leaves the grid
        /// unchanged when no template is selected or when the mode text does not parse to a
        /// LicenseMode.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            var anRefTemplate = GetSelectedTemplate(anObject.View);
            if (AlfaReference.IsNullOrEmpty(anRefTemplate))
            {
                return;
            }

            var anLicMode = GetSelectedLicenseMode(anObject.View);
            if (anLicMode == LicenseMode.None)
            {
                return;
            }
            
            // Existing values come from the edited object's stored attributes, or from the copied
            // ones. For a new instance this is null, and the template defaults are shown.
            GenericAttributeDictionary anExistingGenericAttribute = GetAttributesForEdit(anObject.View.BaseReference);

            // Besides returning the grid entries, this call refills _lstLicTemplateParams, which
            // OnExitView relies on.
            _attrs = GetAttributesForEdit(anRefTemplate, anExistingGenericAttribute, anLicMode);

            anObject.Caption = GetTemplateDescription(anRefTemplate);
            anObject.ViewType = AlfaPresentationPropertyGrid.ViewTypes.Alphabetical;
            anObject.HasMethodTab = false;

            // The selection is reset to null before the new descriptor is assigned.
            anObject.SelectedObject = null;
            var anClone = _attrs.CreateTechDictionary();
            var anGenAttributeDictDescriptor = new GenericAttributeDictionaryDescriptor(anObject, anClone);
            anObject.SelectedObject = anGenAttributeDictDescriptor;
        }

        /// <summary>
        /// Commits only on a confirmed exit (bRes true). The steps run in this order: validate
        /// _attrs, build the substitution values, store them as GenericAttribute instances,
        /// substitute them into the template XML, deserialize, fill the header fields, carry over
        /// references for existing licenses, then write to the database. A failing step sets the
        /// view's error state and returns before the license content conversion.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }

            var anLicTemplateRef = GetSelectedTemplate(aView);
            // ReadLicenseTemplateContent returns an empty string for an empty reference, so
            // reading before the reference check gives the same outcome.
            string sLicTemplate = ReadLicenseTemplateContent(anLicTemplateRef);

            if (AlfaReference.IsNullOrEmpty(anLicTemplateRef))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(sLicTemplate))
            {
                return;
            }

            // Returns an error message, not a flag. An empty string means all inputs passed.
            var bRet = ValidateUserInputParameters();
            if (!string.IsNullOrWhiteSpace(bRet))
            {
                aView.ErrorState.Set(new Exception(bRet), AppError.Error);
                return;
            }

            // Null means a template parameter could not be resolved or an exception was caught.
            // Details go to the debug or error log.
            var lstGeneratedLicParams = GenerateLicenseParamInputs();
            if (lstGeneratedLicParams == null)
            {
                aView.ErrorState.Set(new Exception(Tr.Translate("Error in reading user input values.")), AppError.Error);
                return;
            }

            // Values are stored as GenericAttribute rows owned by the edited object and named
            // after each parameter. The three-argument GetAttributesForEdit reloads them as stored
            // values the next time the license is edited.
            InsertIntoGenericAttribute(lstGeneratedLicParams, aView.BaseReference);

            // On failure ReplaceParameters overwrites sLicTemplate with the error text, which is
            // then shown as the view error.
            if (!ReplaceParameters(ref sLicTemplate, lstGeneratedLicParams))
            {
                aView.ErrorState.Set(new Exception(sLicTemplate), AppError.Error);
                return;
            }

            var anLicTemplate = XmlSerializableUtils.DeserializeFromXml<AlfaLicenseItems>(sLicTemplate);

            var cvt = new AlfaLicenseContentConverter(Cntx);
            anLicTemplate.sName = Cntx.GetStrValue(aView.BaseReference, "Name");
            anLicTemplate.Description = Cntx.GetStrValue(aView.BaseReference, "Description");
            anLicTemplate.LicenseCategory = GetSelectedLicenseMode(aView);
            // The activator's base reference serves as the contract. An empty reference is
            // normalised to AlfaReference.Empty.
            var anRefContract = aView.Activator.BaseReference;
            anLicTemplate.Contract = AlfaReference.IsNullOrEmpty(anRefContract) ? AlfaReference.Empty : anRefContract;
            
            // For existing licenses the stored content is read back so that its item references
            // can be copied onto the new item tree before it is written.
            if (!_bNewInstance)
            {
                cvt.ConvertDBContentToFileContent(aView.BaseReference, out var anActualLicItems);
                UpdateReferenceDetails(anActualLicItems, anLicTemplate);
            }
            cvt.ConvertFileContentToDBContent(anLicTemplate, aView.BaseReference, anLicTemplateRef, false);
        }

        /// <summary>
        /// Reads every row of the ALFA_LICENSE_TEMPLATE class table. For new instances only rows
        /// with ISACTIVE='true' are read, so existing licenses still see inactive templates. With a
        /// zero row count it returns no rows. A null result makes the lifted comparison false, so
        /// the list then holds only the empty row.
        /// </summary>
        private AlfaDataSet GetTemplateNames(IAlfaView alfaView)
        {
            var anDataSet = new AlfaDataSet("NAME") { SelectionMode = DataSetSelMode.Single };

            AlfaClass anClass = Cntx.FindClassByName("ALFA_LICENSE_TEMPLATE");
            if (anClass == null)
            {
                return anDataSet;
            }

            string sSql = $"SELECT * FROM {anClass.TechName}";
            if (_bNewInstance)
            {
                sSql += " where ISACTIVE='true'";
            }
            AlfaNativeSql anSql = new AlfaNativeSql(sSql);
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(anSql);
            if (ds?.Rows?.Count<=0)
            {
                return anDataSet;
            }

            // Blank first row, used as the no-template choice.
            anDataSet.AddEmptyRow();
            if (ds?.Rows != null)
            {
                for (var i = 0; i < ds.Rows.Count; i++)
                {
                    var sName = ds.GetString(i, "NAME");
                    var sRef = ds.GetString(i, "REFSTR");
                    // Column NAME holds the reference string as its data, with the template name
                    // as the display text. GetSelectedTemplate later builds an AlfaReference from
                    // that data.
                    anDataSet.AddEmptyRow()[0].Set(sRef).TranslatedDatum = sName;
                }
            }

            anDataSet = SetTemplatePreSelection(anDataSet, alfaView);

            return anDataSet;
        }

        /// <summary>
        /// For existing objects, selects the row whose value equals the stored
        /// LICENSE_TEMPLATE_REF. It shows an error in the message control when that reference is
        /// empty, and leaves nothing selected when no row matches.
        /// </summary>
        private AlfaDataSet SetTemplatePreSelection(AlfaDataSet dsTemplates, IAlfaView aView)
        {
            if (_bNewInstance)
            {
                return dsTemplates;
            }

            var anRefTemplate = Cntx.GetRefValue(aView.BaseReference, "LICENSE_TEMPLATE_REF");
            if (AlfaReference.IsNullOrEmpty(anRefTemplate))
            {
                ShowProcessingMessage(_EditorMessageCtrl, Tr.Translate("License base template is not available for edit."), aView, MessageType.Error);
                return dsTemplates;
            }

            // Matches on the reference string stored in NAME, not on the display name.
            int aindex = dsTemplates.FindRowIndexByValue("NAME", anRefTemplate.ToString());
            if (aindex == -1)
            {
                return dsTemplates;
            }
            dsTemplates.Select(aindex, true);

            return dsTemplates;
        }

        /// <summary>
        /// Preselects the stored category. When that category is not among the offered rows, for
        /// example Evaluation in copy mode, Custom is selected instead.
        /// </summary>
        private AlfaDataSet SetLicModePreSelection(AlfaDataSet dsLicenseMode, IAlfaView aView)
        {
            var sPreselectedLicenseMode = ReadPreselectedLicenseMode(aView);
            if (string.IsNullOrWhiteSpace(sPreselectedLicenseMode))
            {
                return dsLicenseMode;
            }

            int aindex = dsLicenseMode.FindRowIndexByValue("Name", sPreselectedLicenseMode);
            if (aindex == -1 && !string.IsNullOrWhiteSpace(sPreselectedLicenseMode))
            {
                aindex = dsLicenseMode.FindRowIndexByValue("Name", LicenseMode.Custom.ToString());
            }

            dsLicenseMode.Select(aindex, true);
            return dsLicenseMode;
        }

        /// <summary>
        /// Empty for new instances; otherwise the LICENSECATEGORY text of the edited object.
        /// </summary>
        private string ReadPreselectedLicenseMode(IAlfaView aView)
        {
            var sPreselectedLicenseMode = string.Empty;
            if (_bNewInstance)
            {
                return sPreselectedLicenseMode;
            }

            sPreselectedLicenseMode = Cntx.GetStrValue(aView.BaseReference, "LICENSECATEGORY");

            return sPreselectedLicenseMode;
        }

        /// <summary>
        /// Reads the picker's current data, which is a template reference string. Returns an empty
        /// reference when the control is absent.
        /// </summary>
        private AlfaReference GetSelectedTemplate(IAlfaView aView)
        {
            if (aView.FindControl(_TemplateSelector) is AlfaControl anCtrlTemplateSelector)
            {
                return new AlfaReference(anCtrlTemplateSelector.Data);
            }
            return new AlfaReference(string.Empty);
        }

        /// <summary>
        /// Prefers the TemplateXML text stored on the template object. When that is blank, it loads
        /// the template through AlfaLicenseTemplateManager and serializes the license detail of the
        /// first loaded template to UTF-8 XML. Returns an empty string when there is nothing to
        /// serialize.
        /// </summary>
        private string ReadLicenseTemplateContent(AlfaReference anTemplateRef)
        {
            var sLicTemplate = string.Empty;
            if (AlfaReference.IsNullOrEmpty(anTemplateRef))
            {
                return sLicTemplate;
            }

            sLicTemplate = Cntx.GetStrValue(anTemplateRef, "TemplateXML");
            if (!string.IsNullOrWhiteSpace(sLicTemplate))
            {
                return sLicTemplate;
            }

            var objLicenseManager = new AlfaLicenseTemplateManager(Cntx.ModelSource);
            objLicenseManager.ReadFromDatabase(anTemplateRef);

            var anLicTemplates = objLicenseManager.AnLicenseTemplates;
            if (anLicTemplates == null || anLicTemplates.Count <= 0 || anLicTemplates.First().AlfaLicenseDetail == null)
            {
                return sLicTemplate;
            }

            
            sLicTemplate = XmlSerializableUtils.SerializeToXml(anLicTemplates.FirstOrDefault()?.AlfaLicenseDetail, System.Text.Encoding.UTF8);
            return sLicTemplate;
        }

        /// <summary>
        /// The picker value wins; when it is blank the stored category is used. Text that does not
        /// parse gives None. Example: a picker value of "Evaluation" gives LicenseMode.Evaluation,
        /// while an empty picker on a new instance gives None.
        /// </summary>
        private LicenseMode GetSelectedLicenseMode(IAlfaView aView)
        {
            var sLicCategory = string.Empty;
            if (aView.FindControl(_LicModeSelector) is AlfaControl anCtrlLicenseMode)
            {
                sLicCategory = anCtrlLicenseMode.Data;
            }

            if (string.IsNullOrWhiteSpace(sLicCategory))
            {
                sLicCategory = ReadPreselectedLicenseMode(aView);
            }

            if (!Enum.TryParse(sLicCategory, out LicenseMode anSelectedMode))
            {
                return LicenseMode.None;
            }

            return anSelectedMode;
        }
        /// <summary>
        /// Copies database references from the stored item tree onto the regenerated tree. It
        /// covers the root, each of the three policy groups present on both sides, and, within each
        /// group, the items matched by name.
        /// </summary>
        private void UpdateReferenceDetails(AlfaLicenseItems anAcualLicItem, AlfaLicenseItems anUpdatedLiclItems)
        {
            anUpdatedLiclItems.Reference = anAcualLicItem.Reference;

            if (anAcualLicItem.UserLoginPolicies != null && anUpdatedLiclItems.UserLoginPolicies!= null)
            {
                anUpdatedLiclItems.UserLoginPolicies.Reference = anAcualLicItem.UserLoginPolicies.Reference;
                UpdateReferenceDetails(anUpdatedLiclItems.UserLoginPolicies.AlfaLicenseItems, anAcualLicItem.UserLoginPolicies.AlfaLicenseItems);
            }
            if (anAcualLicItem.UserAccessPolicies != null && anUpdatedLiclItems.UserAccessPolicies != null)
            {
                anUpdatedLiclItems.UserAccessPolicies.Reference = anAcualLicItem.UserAccessPolicies.Reference;
                UpdateReferenceDetails(anUpdatedLiclItems.UserAccessPolicies.AlfaLicenseItems, anAcualLicItem.UserAccessPolicies.AlfaLicenseItems);
            }

            if (anAcualLicItem.ObjectCreationPolicies != null && anUpdatedLiclItems.ObjectCreationPolicies != null)
            {
                anUpdatedLiclItems.ObjectCreationPolicies.Reference = anAcualLicItem.ObjectCreationPolicies.Reference;
                UpdateReferenceDetails(anUpdatedLiclItems.ObjectCreationPolicies.AlfaLicenseItems,anAcualLicItem.ObjectCreationPolicies.AlfaLicenseItems);
            }
        }
        /// <summary>
        /// Compares every updated item with every stored item, by name and case-insensitively, and
        /// a match takes the stored reference. Sub-items are compared in the same way for each item
        /// pair in which both items have sub-item arrays; the return only skips that pair.
        /// Unmatched items keep their own reference, and with duplicate names the last matching
        /// stored item wins.
        /// </summary>
        private void UpdateReferenceDetails(AlfaLicenseItem[] anUpdatedLiclItems, AlfaLicenseItem[] anAcualLicItems)
        {
            if (anUpdatedLiclItems == null || anAcualLicItems==null)
            {
                return;
            }

            anUpdatedLiclItems.ToList().ForEach(item =>
            {
                anAcualLicItems.ToList().ForEach(itemAcutal =>
                {
                    if (String.Equals(itemAcutal.Name, item.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        item.Reference = itemAcutal.Reference;
                    }

                    if (item.AlfaSubLicenseItems == null|| itemAcutal.AlfaSubLicenseItems==null)
                    {
                        return;
                    }

                    item.AlfaSubLicenseItems.ToList().ForEach(itemSub =>
                    {
                        itemAcutal.AlfaSubLicenseItems.ToList().ForEach(itemActualSub =>
                        {
                            if (String.Equals(itemActualSub.Name, itemSub.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                itemSub.Reference = itemActualSub.Reference;
                            }
                        });
                    });
                });
            });
        }

        #region Evaluate Licence parameters

        /// <summary>
        /// Collects the names of invalid visible parameters and joins them into one translated
        /// message. Strings must be non-blank, dates must pass LicenseCommon.IsDateValid, and
        /// integers must parse. Mandatory integers must be above zero, optional ones zero or more:
        /// a mandatory 0 and an optional -1 both fail, an optional 0 passes. Other attribute types
        /// are not checked.
        /// </summary>
        private string ValidateUserInputParameters()
        {
            var sError = string.Empty;
            var erroParams = new List<String>();
            foreach (var attribValue in _attrs)
            {
                var aName = attribValue.Value.Name;
                switch (attribValue.Value.Type)
                {
                    case AttributeType.String:
                        if (string.IsNullOrWhiteSpace(attribValue.Value.Value))
                        {
                            erroParams.Add(aName);
                        }
                        break;
                    case AttributeType.DateTime:
                        if (LicenseCommon.IsDateValid(attribValue.Value.GetDate()) == false)
                        {
                            erroParams.Add(aName);
                        }
                        break;
                    case AttributeType.Integer:
                        if (Int32.TryParse(attribValue.Value.Value, out var i))
                        {
                            if (attribValue.Value.IsMandatory && i <= 0)
                            {
                                erroParams.Add(aName);
                            }
                            else if (i< 0)
                            {
                                erroParams.Add(aName);
                            }
                        }
                        else
                        {
                            erroParams.Add(aName);
                        }
                        break;
                }
            }

            if (erroParams.Count > 0)
            {
                sError = string.Format(Tr.Translate("Invalid parameters found in input : {0}"), string.Join(", ", erroParams));
            }

            return sError;
        }

        /// <summary>
        /// Builds one substitution value per template parameter, in template order. When a
        /// parameter cannot be resolved, bRetNull is set, later items are skipped and the whole
        /// result becomes null; a caught exception also gives null.
        /// </summary>
        private List<GenericAttribute> GenerateLicenseParamInputs()
        {
            List<GenericAttribute> lstParametersReplace = new List<GenericAttribute>();
            var bRetNull = false;
            try
            {
                // The body is a lambda, so return only ends the current item; bRetNull carries the
                // stop to the items after it.
                _lstLicTemplateParams.ForEach(item =>
                {
                    if (bRetNull)
                    {
                        return;
                    }

                    var sSearchKey = item.Name;
                    // The parameter's value type must name an AttributeType member, or the whole
                    // list is abandoned.
                    if (!Enum.TryParse(item.anValueType.ToString(), out AttributeType anGenAttType))
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation,
                            "Invalid Briritor enumeration found on tempate file.");
                        bRetNull = true;
                        return;
                    }

                    // The serial number is taken from the parameter itself, where
                    // GetAttributesForEdit stored a newly generated value, not from the user
                    // inputs.
                    if (string.Equals(sSearchKey, "§UNIQUESERIALNUMBER",
                        StringComparison.OrdinalIgnoreCase))
                    {
                        lstParametersReplace.Add(BuildGenericAttribute("§UNIQUESERIALNUMBER",
                            item.Value, anGenAttType, item.IsMandate));
                        return;
                    }

                    // Looks up the user's value by parameter name, case-insensitively. No match
                    // gives a default pair with a null key, which the checks below test.
                    var kvpMatch = _attrs.SingleOrDefault(iUserInput => string.Equals(iUserInput.Key, sSearchKey, StringComparison.OrdinalIgnoreCase));
                    // When the value is not found under the parameter's own name, its source name
                    // is tried.
                    if (string.IsNullOrWhiteSpace(kvpMatch.Key) && !string.IsNullOrWhiteSpace(item.SrcName))
                    {
                        //case 1: Copying an existing license
                        sSearchKey = item.SrcName;
                        kvpMatch = _attrs.SingleOrDefault(iUserInput => string.Equals(iUserInput.Key, sSearchKey, StringComparison.OrdinalIgnoreCase));
                    }

                    // Hidden parameters are never added to _attrs, so a hidden parameter with a
                    // preset value falls back to that value here.
                    if (item.Hide && !string.IsNullOrWhiteSpace(item.Value))
                    {
                        //case 3: When copying or modifying the upper most license which has a target signature placeholder
                        if (string.IsNullOrWhiteSpace(kvpMatch.Key) || kvpMatch.Value == null)
                        {
                            kvpMatch = new KeyValuePair<string, GenericAttribute>(item.Name,
                                BuildGenericAttribute(item.Name, item.Value, anGenAttType, item.IsMandate));
                        }
                    }

                    // A parameter still without a value aborts the whole list.
                    if (string.IsNullOrWhiteSpace(kvpMatch.Key) || kvpMatch.Value == null)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, "Could not find the value for " + item.Name + " parameter.");
                        bRetNull = true;
                        return;
                    }

                    var sCategoryTag = item.Name;
                    var sParameterValue = kvpMatch.Value.Value;

                    // Dates are checked again. For parameters with a source name, the date part
                    // becomes the context's SQL date string and the type becomes String, so
                    // ReplaceParameters inserts that text as-is instead of formatting it as a
                    // date.
                    if (anGenAttType == AttributeType.DateTime)
                    {
                        var anValue = kvpMatch.Value.GetDate();
                        if (LicenseCommon.IsDateValid(anValue) == false)
                        {
                            LogHelper.WriteDebug(LogSubjects.Presentation,
                                $"Invalid date found for {item.Name}-{item.SrcName} parameter.");
                            bRetNull = true;
                            return;
                        }

                        if (!string.IsNullOrWhiteSpace(item.SrcName))
                        {
                            //case 1 : Copying an existing license
                            sParameterValue = Cntx.GetDateSqlString(anValue.Date);
                            anGenAttType = AttributeType.String;
                        }
                    }

                    // The substitution key is always the parameter's own name, even when the value
                    // was found under its source name.
                    lstParametersReplace.Add(BuildGenericAttribute(sCategoryTag, sParameterValue, anGenAttType, item.IsMandate));
                });
                if (bRetNull)
                {
                    lstParametersReplace = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Presentation, "Error in GenerateLicenseParamInputs() - ", ex);
                return null;
            }
            return lstParametersReplace;
        }

        /// <summary>
        /// Creates a detached attribute with only name, value, type and mandatory flag set. It has
        /// no reference and no group.
        /// </summary>
        private GenericAttribute BuildGenericAttribute(string sName, string sVal, AttributeType anType, bool isMandate)
        {
            return new GenericAttribute()
            {
                TechName = sName,
                Value = sVal,
                Type = anType,
                IsMandatory = isMandate
            };
        }

        /// <summary>
        /// Writes one GenericAttribute instance per substitution value, owned by the edited object.
        /// An existing attribute with the same name (case-insensitive) is updated through its
        /// reference; otherwise a new instance is created. For new objects the existing set is
        /// null, so every attribute is created. Nothing is written if the GenericAttribute class is
        /// missing.
        /// </summary>
        private void InsertIntoGenericAttribute(List<GenericAttribute> lstParametersReplace, AlfaReference aBaseReference)
        {
            var anExistingGenericAttribute = GetAttributesForEdit(aBaseReference);
            AlfaClass anClsGenericAttribute = Cntx.FindClassByName("GenericAttribute");
            if (anClsGenericAttribute == null)
            {
                return;
            }
            lstParametersReplace.ForEach(item =>
            {
                AlfaCore.AlfaInstance anInstGenericAttrib;
                if (anExistingGenericAttribute != null)
                {
                    // No match gives a default pair whose Value is null, so anRef is null and a
                    // new instance is created.
                    var anRef = anExistingGenericAttribute.FirstOrDefault(iSearch => string.Equals(iSearch.Key, item.TechName, StringComparison.OrdinalIgnoreCase)).Value?.Reference;
                    anInstGenericAttrib = AlfaReference.IsNullOrEmpty(anRef) ? 
                        Cntx.ModelSource.CreateInstance(anClsGenericAttribute) : 
                        Cntx.GetInstanceForUpdate(anRef);
                }
                else
                {
                    anInstGenericAttrib = Cntx.ModelSource.CreateInstance(anClsGenericAttribute);
                }
                Cntx.ModelSource.PutValue(anInstGenericAttrib, "Owner", aBaseReference);
                Cntx.ModelSource.PutValue(anInstGenericAttrib, "Name", item.TechName);
                Cntx.ModelSource.PutValue(anInstGenericAttrib, "Type", item.Type);
                // Date values are written as AlfaDateTimeValue built from the attribute's date,
                // other values as text.
                if (item.Type == AttributeType.DateTime)
                {
                    var dtValue = new AlfaDateTimeValue(item.GetDate());
                    Cntx.ModelSource.PutValue(anInstGenericAttrib, "Value", dtValue);
                }
                else
                {
                    Cntx.ModelSource.PutValue(anInstGenericAttrib, "Value", item.Value);
                }
                Cntx.ModelSource.PutValue(anInstGenericAttrib, "Group", sParameterGrp);
            });
        }

        /// <summary>
        /// Replaces each parameter name with its value by plain text replacement across the whole
        /// XML, in list order. An empty list, or any parameter with a blank name or value, fails,
        /// and the string then carries the error text. Date values are formatted through
        /// LicenseCommon.GetFormattedDateString.
        /// </summary>
        private bool ReplaceParameters(ref string sLicTemplate, List<GenericAttribute> dtParameters)
        {
            if (dtParameters == null || dtParameters.Count <= 0)
            {
                sLicTemplate = Tr.Translate("The parameters cannot be replaced with the content of the current license template.");
                return false;
            }

            foreach (var para in dtParameters)
            {
                if (string.IsNullOrWhiteSpace(para.TechName) || string.IsNullOrWhiteSpace(para.Value))
                {
                    sLicTemplate = string.Format(Tr.Translate("Failed in reading parameter value for {0}"), para.TechName);
                    return false;
                }
                string val = para.Value;
                if (para.Type == AttributeType.DateTime)
                {
                    val = LicenseCommon.GetFormattedDateString(para.GetDate());
                }

                sLicTemplate = sLicTemplate.Replace(para.TechName, val);
            }
            return true;
        }
        #endregion


        /// <summary>
        /// Builds the grid entries from the template's parameter list and rebuilds
        /// _lstLicTemplateParams. Per parameter: a new serial number fills §UNIQUESERIALNUMBER,
        /// evaluation mode with an evaluation value hides the parameter, options turn it into a
        /// pick list, stored values replace defaults, and hidden parameters go only to the list,
        /// not to the grid.
        /// </summary>
        private GenericAttributeDictionary GetAttributesForEdit(AlfaReference anObjRef, GenericAttributeDictionary anExistingGenericAttribute, LicenseMode anSelLicMode)
        {
            GenericAttributeDictionary anRet = new GenericAttributeDictionary();

            AlfaLicenseTemplateParameters anModuleParameters = ReadParameterLists(anObjRef);
            // No parameters gives an empty dictionary and leaves _lstLicTemplateParams as it was.
            if (anModuleParameters?.ParameterList == null || anModuleParameters.ParameterList?.Length == 0)
            {
                return anRet;
            }
            _lstLicTemplateParams = new List<AlfaLicenseTemplateParameter>();

            // True only when an existing object or a copy is edited by a non-administrator. For
            // such users every field is read-only except §DBID.
            var bIsUserLoginAdmin = _bNewInstance==false && LicenseCommon.CheckAdminLogin(Cntx) == false;
            foreach (var licenseTemplateParameter in anModuleParameters.ParameterList)
            {
                var bGenerateUniqueSerialNum = false;
                var anParameter = new AlfaLicenseTemplateParameter(licenseTemplateParameter);

                if (String.Equals(anParameter.Name, "§UNIQUESERIALNUMBER",
                    StringComparison.OrdinalIgnoreCase))
                {
                    // A new serial number is made on every build. It is kept even when a stored
                    // value exists, through bGenerateUniqueSerialNum below.
                    anParameter.Value = AlfaRunTimeEnv.LicenseManager?.CreateLicenseSerialNumber();
                    bGenerateUniqueSerialNum = true;
                }

                if (!string.IsNullOrWhiteSpace(licenseTemplateParameter.EvaluationValue) && anSelLicMode == LicenseMode.Evaluation)
                {
                    anParameter.Value = licenseTemplateParameter.EvaluationValue;
                    anParameter.Hide = true;
                }

                // The parse result is ignored. On failure anGenAttType stays at AttributeType's
                // default value.
                Enum.TryParse(anParameter.anValueType.ToString(), out AttributeType anGenAttType);

                string sAttributeValue = anParameter.Value;
                GenericAttribute anAttr = new GenericAttribute(anParameter.Caption)
                {
                    Value = sAttributeValue,
                    TechName = anParameter.Name,
                    Group = sParameterGrp,
                    Type = anGenAttType,
                    IsMandatory = anParameter.IsMandate
                };

                // Options make the field a pick list through the StringEnum raw type. Restricted
                // users keep the plain type.
                if (!string.IsNullOrWhiteSpace(anParameter.Options) && !bIsUserLoginAdmin)
                {
                    anAttr.Type = AttributeType.StringEnum;
                    anAttr.RawType = $"StringEnum:{anParameter.Options}";
                }

                // Stored values are matched here by exact, case-sensitive name. For new instances
                // there are no stored values.
                var keyVal = anExistingGenericAttribute != null ? anExistingGenericAttribute.FirstOrDefault(item => string.Equals(item.Key, anAttr.TechName)).Value : null;
                if (keyVal != null)
                {
                    // The stored value wins except for the serial number. Date values are parsed
                    // back into the attribute's date, and in evaluation mode the evaluation value
                    // overrides again. The stored reference is kept, and the parameter list
                    // receives the final value.
                    anAttr.Value = bGenerateUniqueSerialNum ? anAttr.Value : keyVal.Value;
                    if (keyVal.Type == AttributeType.DateTime)
                    {
                        if (DateTime.TryParse(anAttr.Value, out var dtTimeStamp))
                        {
                            anAttr.SetDate(dtTimeStamp);
                        }
                    }

                    if (anSelLicMode == LicenseMode.Evaluation && !String.IsNullOrWhiteSpace(licenseTemplateParameter.EvaluationValue))
                    {
                        anAttr.Value = licenseTemplateParameter.EvaluationValue;
                    }
                    anAttr.Reference = keyVal.Reference;
                    anParameter.Value = anAttr.Value;
                }

                // §DBID is cleared and left editable, so a restricted user must enter it again.
                if (bIsUserLoginAdmin)
                {
                    if (String.Equals(anParameter.Name, "§DBID", StringComparison.OrdinalIgnoreCase))
                    {
                        anAttr.Value = String.Empty;
                        anAttr.isReadOnly = false;
                    }
                    else
                    {
                        anAttr.isReadOnly = true;
                    }
                }

                // Hidden parameters still enter _lstLicTemplateParams, where
                // GenerateLicenseParamInputs picks up their value.
                if (anParameter.Hide == false)
                {
                    _gam.CreateControlInfo(anAttr, false, false);
                    anRet.Add(anAttr.TechName, anAttr);
                }

                _lstLicTemplateParams.Add(anParameter);
            }

            return anRet;
        }

        private string GetTemplateDescription(AlfaReference anObjRef)
        {
            return Cntx.GetStrValue(anObjRef, "Description");
        }
        /// <summary>
        /// Renders one message into an HTML control, HTML-encoded and colored from the GUI scheme.
        /// Warning colors are the default; Info and Error types use their own colors. A blank
        /// message clears the control, and a missing control is ignored.
        /// </summary>
        protected void ShowProcessingMessage(string aControl, string aMessage, IAlfaView aView, MessageType msgType)
        {
            var MsgList = new List<string>();

            AlfaControl MsgCtrl = (AlfaControl)aView.FindControl(aControl);
            if (MsgCtrl == null)
                return;

            if (String.IsNullOrWhiteSpace(aMessage))
            {
                MsgCtrl.HtmlSource = "<html><body></body></html>";
                return;
            }

            var nBackColor = Cntx.ModelSource.GuiScheme.WarningBackColor;
            var nForeColor = Cntx.ModelSource.GuiScheme.WarningForeColor;

            aMessage = AlfaHtmlUtility.EncodeStr(aMessage);
            var color = string.Empty;
            if (msgType == MessageType.Info)
            {
                nBackColor = Cntx.ModelSource.GuiScheme.InfoBackColor;
                nForeColor = Cntx.ModelSource.GuiScheme.InfoForeColor;
            }
            else if(msgType==MessageType.Error)
            {
                nBackColor = Cntx.ModelSource.GuiScheme.ErrorBackColor;
                nForeColor = Cntx.ModelSource.GuiScheme.ErrorForeColor;
            }
            
            var sForeColor = System.Drawing.ColorTranslator.ToHtml(nForeColor);
            var sBackColor = System.Drawing.ColorTranslator.ToHtml(nBackColor);

            MsgList.Add($"<li style=\"list-style:none;color:{sForeColor};background-color:{sBackColor};\">{aMessage}</li>");

            MsgCtrl.HtmlSource = $"<html><body><font color=\"{color}\"><span>{String.Join("", MsgList)}</span></font></body></html>";
        }

        /// <summary>
        /// Returns the stored attributes of the edited object, or, when it has none, those from the
        /// copied references. Returns null for new instances, which callers treat as no stored
        /// values.
        /// </summary>
        private GenericAttributeDictionary GetAttributesForEdit(AlfaReference anRef)
        {
            if (_bNewInstance)
            {
                return null;
            }
            GenericAttributeDictionary anDictRef = _gam.GetAttributesForEdit(anRef);
            if (anDictRef.Count <= 0)
            {
                if (_anCopiedGenericAttrib?.Count > 0)
                {
                    anDictRef = _gam.GetAttributesForEdit(_anCopiedGenericAttrib);
                }
            }
            return anDictRef;
        }

        /// <summary>
        /// Parameters come from XML in the template's Parameters property when present, otherwise
        /// from rows of ALFA_LICTEMPLATE_PARAMETERS.
        /// </summary>
        private AlfaLicenseTemplateParameters ReadParameterLists(AlfaReference anObjRef)
        {
            var sParameterXML = Cntx.GetStrValue(anObjRef, sParameterGrp);
            if (String.IsNullOrWhiteSpace(sParameterXML))
            {
                return ReadParameterListsFromTable(anObjRef);
            }
            return XmlSerializableUtils.DeserializeFromXml<AlfaLicenseTemplateParameters>(sParameterXML);
        }

        /// <summary>
        /// Selects the parameter rows whose LICENSE_TEMPLATE_REF equals the template, in ascending
        /// sort order. Returns a new, unfilled parameters object when no rows come back.
        /// </summary>
        private AlfaLicenseTemplateParameters ReadParameterListsFromTable(AlfaReference anTemplateRef)
        {
            AlfaSql sql = new AlfaSql("ALFA_LICTEMPLATE_PARAMETERS", AlfaLicenseTemplateParameter.GetClassProperties(Cntx.ModelSource), "REFSTR") 
            { Where = "LICENSE_TEMPLATE_REF = " + anTemplateRef.ToSqlString(), SortOrder = SqlSortOrder.Ascending };

            var anLicenseTemplate = new AlfaLicenseTemplateParameters();
            List<AlfaLicenseTemplateParameter> lstModuleParameters = new List<AlfaLicenseTemplateParameter>();
            AlfaDataSet ds = Cntx.ModelSource.GetDataSet(sql);
            if (ds == null || ds.Count <= 0 || ds.Rows.Count <= 0)
            {
                return anLicenseTemplate;
            }

            for (int i = 0; i < ds.Rows.Count; i++)
            {
                AlfaLicenseTemplateParameter item = new AlfaLicenseTemplateParameter();
                item.ReadFromDataSet(ds, i);
                lstModuleParameters.Add(item);
            }

            anLicenseTemplate.ParameterList = lstModuleParameters.ToArray();

            return anLicenseTemplate;
        }

        #region DataSet for LicenseModes
        /// <summary>
        /// Rows are the AlfaLicenseMode enum items, valued by native value and shown by translated
        /// caption, or by native value when there is no caption. Outside service web-app mode only
        /// Custom and Evaluation are offered, and Evaluation is dropped when bAddEvaluation is
        /// false. Example: a non-service app with bAddEvaluation false offers only Custom. Throws
        /// when the enum is missing.
        /// </summary>
        public AlfaDataSet CreateLicModeEnumDataSet(bool bAddEvaluation)
        {
            const string sLicEnumName = "AlfaLicenseMode";

            var anLicModeEnum = Cntx.ModelSource.EnumManager.FindEnum(sLicEnumName);
            if (anLicModeEnum == null)
            {
                throw new Exception(Tr.Translate("The enum does not exist: ") + sLicEnumName);
            }
            var bWebAppLevel = ((AlfaPresentationApp)Cntx.ModelSource.PresentationApp).WebAppMode == AlfaWebAppMode.Service;

            AlfaDataSet anDataSet = new AlfaDataSet();
            anDataSet.AddColumn("Name", AlfaValueType.String, false);
            for (int i = 0; i < anLicModeEnum.Items.Count; i++)
            {
                var enumItem = anLicModeEnum.Items[i];

                if (!bWebAppLevel && !String.Equals(enumItem.NativeValue, LicenseMode.Custom.ToString(), StringComparison.OrdinalIgnoreCase)
                    && !String.Equals(enumItem.NativeValue, LicenseMode.Evaluation.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (String.Equals(enumItem.NativeValue, LicenseMode.Evaluation.ToString(), StringComparison.OrdinalIgnoreCase) && !bAddEvaluation)
                {
                    continue;
                }

                var dr = anDataSet.AddEmptyRow();
                var sValue = enumItem.Caption;
                if (string.IsNullOrEmpty(sValue))
                {
                    sValue = enumItem.NativeValue;
                }
                dr[0].Set(enumItem.NativeValue).TranslatedDatum = Tr.TranslateMM(sValue);
            }

            return anDataSet;
        }
        #endregion
    }
}
