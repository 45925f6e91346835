/*
 * Builds an AlfaButton for one class operation from a ButtonFactoryContext. Create takes
 * visibility and enabled state from the class-operation setting and its conditions. It then picks
 * the view, caption, target class and source, and fills a ButtonConfig. It lets the subclass
 * adjust that config through SetButtonConfig, applies setting overrides for selector, picture and
 * location, and copies the result onto a new button. Concrete subclasses supply the config hook
 * and OperationType, which is how the provider picks the factory for an operation type.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen
{
    /// <summary>
    /// Base for the per-operation button factories; the services are set at construction and only
    /// read afterwards.
    /// </summary>
    public abstract class ClassOperationButtonFactory : IClassOperationButtonFactory
    {
        protected readonly IAlfaClassSettingsService _alfaClassSettingsService;
        protected readonly IClassOperationSettingService _classOperationSettingService;
        protected readonly IClassOperationService _classOperationService;
        protected readonly IWorkflowTemplateProviderService _workflowTemplateProviderService;
        protected readonly IAlfaConditionExecutionService _alfaConditionExecutionService;

        /// <summary>
        /// ClassOperationButtonFactoryProvider returns the first registered factory whose value
        /// matches the requested operation type.
        /// </summary>
        public abstract ButtonOperation OperationType { get; }

        /// <summary>
        /// Called by Create after the common ButtonConfig is filled and before the setting-based
        /// overrides. A non-blank selector or picture in the class-operation setting, or a location
        /// other than NoPreference, replaces what the subclass sets here.
        /// </summary>
        protected abstract void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig);

        /// <summary>
        /// Takes every dependency from the user's session model source. Its Solution serves as the
        /// class-settings, operation-setting and operation services, WorkflowManager serves as the
        /// template provider, and the model source itself runs conditions.
        /// </summary>
        protected ClassOperationButtonFactory(IUserSessionModelSourceAccessor ma) : this(ma.UserModelSource.Solution, ma.UserModelSource.Solution, ma.UserModelSource.Solution, ma.UserModelSource.WorkflowManager, ma.UserModelSource)
        {

        }

        protected ClassOperationButtonFactory(IAlfaClassSettingsService alfaClassSettingsService,
            IClassOperationSettingService classOperationSettingService, 
            IClassOperationService classOperationService, 
            IWorkflowTemplateProviderService workflowTemplateProviderService,
            IAlfaConditionExecutionService alfaConditionExecutionService)
        {
            _alfaClassSettingsService = alfaClassSettingsService;
            _classOperationSettingService = classOperationSettingService;
            _classOperationService = classOperationService;
            _workflowTemplateProviderService = workflowTemplateProviderService;
            _alfaConditionExecutionService = alfaConditionExecutionService;
        }

        /// <summary>
        /// Overlays the config onto the button. Each nullable or reference property replaces the
        /// button's value only when it is non-null, so a config with only Caption = "Save" changes
        /// the caption and leaves the rest as it was. ConfirmMessage is the exception and is copied
        /// as is. Returns the same button instance.
        /// </summary>
        protected AlfaButton InitializeButton(AlfaButton button, ButtonConfig config)
        {
            button.Name = config.Name ?? button.Name;
            button.Caption = config.Caption ?? button.Caption;
            button.Operation = config.Operation != null ? config.Operation.Value : button.Operation;
            button.Visible = config.Visible != null ? config.Visible.Value : button.Visible;
            button.IsStandard = config.IsStandard != null ? config.IsStandard.Value : button.IsStandard;
            button.View = config.View ?? button.View;
            button.ApplyTo = config.ApplyTo ?? button.ApplyTo;
            button.ClassName = config.ClassName ?? button.ClassName;
            button.ApplyToClass = config.ApplyToClass ?? button.ApplyToClass;
            button.Tag1 = config.Tag1 ?? button.Tag1;
            button.Tag = config.Tag ?? button.Tag;
            button.EditAfterCreate = config.EditAfterCreate != null ? config.EditAfterCreate.Value : button.EditAfterCreate;
            button.Location = config.Location != null ? config.Location.Value : button.Location;
            button.MultiSelect = config.MultiSelect != null ? config.MultiSelect.Value : button.MultiSelect;
            button.ObjectSelector = config.ObjectSelector ?? button.ObjectSelector;
            button.Picture = config.Picture ?? button.Picture;
            button.Shortcut = config.Shortcut ?? button.Shortcut;
            button.Id = config.Id ?? button.Id;
            button.Enabled = config.Enabled != null ? config.Enabled.Value : button.Enabled;
            button.DisableInShowMode = config.DisableInShowMode != null ? config.DisableInShowMode.Value : button.DisableInShowMode;
            button.Hint = config.Hint ?? button.Hint;
            button.Transaction = config.Transaction != null ? config.Transaction.Value : button.Transaction;
            button.Type = config.Type != null ? config.Type.Value : button.Type;
            button.Parameters = config.Parameters ?? button.Parameters;
            button.XmlDef = config.XmlDef ?? button.XmlDef;
            button.ConfirmMessage = config.ConfirmMessage;

            return button;
        }

        public AlfaButton Create(ButtonFactoryContext context)
        {
            AlfaButton button = new AlfaButton();
            // Without a class-operation setting the button stays visible and enabled.
            bool? isVisible = true;
            bool? isEnabled = true;

            // Existence is checked separately from the fetched setting, and only the caption
            // choice below uses it.
            var classOperationSettingExists = _classOperationSettingService.IsClassOperationSettingExist(context.FullClassName, context.ClassOperation.Name);
            var classOperationSetting = _classOperationSettingService.GetClassOperationSettings(context.FullClassName, context.ClassOperation.Name);
            if (classOperationSetting != null)
            {
                // GetVisibilityProperties looks the setting up again by the same class and
                // operation names and evaluates its visibility and read-only conditions.
                var visibilityAndAccessProperties = GetVisibilityProperties(context);

                isVisible = visibilityAndAccessProperties.IsVisible;
                isEnabled = visibilityAndAccessProperties.IsEnabled;
            }
            // View
            string operView = _classOperationService.GetClassOperationView(context.ClassOperation, context.OperationClass).Item2;
            // View precedence is the service's view, then the setting's view, then the operation's
            // own View; each later source is tried only when the earlier ones gave none.
            if (operView.IsEmptyOrNull() && !classOperationSetting.View.IsEmptyOrNull())
                operView = classOperationSetting.View;
            if (string.IsNullOrEmpty(operView) && !string.IsNullOrEmpty(context.ClassOperation.View))
                operView = context.ClassOperation.View;

            // Caption
            var buttonCaption = string.Empty;
            // Caption precedence: a non-empty caption from an existing setting comes first.
            // Failing that, a Standard Create operation on a class with stereotypes and a
            // non-blank context stereotype takes that stereotype's caption.
            if (classOperationSettingExists && !classOperationSetting.Caption.IsEmptyOrNull())
                buttonCaption = classOperationSetting.Caption;
            else if (!String.IsNullOrWhiteSpace(context.Stereotype) && context.OperationClass.HasStereotypes &&
                     context.ClassOperation.Type == ButtonOperation.Create &&
                     context.ClassOperation.Accessibility == AlfaAccessibility.Standard)
                buttonCaption = context.OperationClass.Stereotypes.Find(context.Stereotype)?.Caption;
            // A blank result, including null when the stereotype is not found, falls back to the
            // operation's caption, and whichever caption wins is passed through Tr.TranslateMM.
            buttonCaption = Tr.TranslateMM(string.IsNullOrWhiteSpace(buttonCaption) ? context.ClassOperation.Caption : buttonCaption);
            // Deconstructs to the target class name, the ClassOperSources value and the source
            // class name.
            var (className, source, sourceClass) = GetOperationApplyProperties(context);

            // ApplyTo holds the enum value's name as text; Tag and Tag1 carry the operation and
            // its class onto the button.
            ButtonConfig menuClassOperConfig = new ButtonConfig
            {
                Name = context.ClassOperation.Name,
                Caption = buttonCaption,
                Visible = isVisible,
                Tag = context.ClassOperation,
                Tag1 = context.OperationClass,
                Enabled = isEnabled,
                View = operView,
                Operation = context.ClassOperation.Type,
                ClassName = className,
                ApplyTo = source.ToString(),
                ApplyToClass = sourceClass,
                ConfirmMessage = context.ClassOperation.ConfirmMessage,
                Location = context.ClassOperation.Location

            };

            SetButtonConfig(context, menuClassOperConfig);
            // Each override from the setting applies only when it is non-blank; otherwise the
            // value from SetButtonConfig stays.
            menuClassOperConfig.ObjectSelector = !string.IsNullOrWhiteSpace(classOperationSetting.Selector) ? classOperationSetting.Selector : menuClassOperConfig.ObjectSelector;

            // Picture precedence is the setting's picture, then the operation's picture, then
            // whatever SetButtonConfig left; a subclass icon survives only when both are blank.
            var buttonIcon = !string.IsNullOrWhiteSpace(classOperationSetting.Picture) ? classOperationSetting.Picture : context.ClassOperation.Picture;
            menuClassOperConfig.Picture = !string.IsNullOrWhiteSpace(buttonIcon) ? buttonIcon : menuClassOperConfig.Picture;

            // NoPreference in the setting keeps the operation's or subclass's location; any other
            // setting value wins.
            menuClassOperConfig.Location = classOperationSetting.Location == ButtonLocation.NoPreference ? menuClassOperConfig.Location : classOperationSetting.Location;
            // A fresh AlfaButton is used, so properties left null in the config keep AlfaButton's
            // defaults.
            return InitializeButton(button, menuClassOperConfig);
        }

        /// <summary>
        /// Works out the class the button targets, where its objects come from and the source
        /// class. Results start as empty strings and FORM. Only the DataWorkbench and ContentArea
        /// current objects change them, and any branch whose conditions fail leaves them at those
        /// starting values.
        /// </summary>
        private (string, ClassOperSources, string) GetOperationApplyProperties(ButtonFactoryContext context)
        {
            var classOperation = context.ClassOperation;
            var baseClassName = context.BaseClassName;
            var operClass = context.OperationClass;
            var stereotype = context.Stereotype;
            var aFullClassName = context.FullClassName;
            var aClassName = context.ClassName;
            var baseRef = context.BaseReference;
            var baseClassFullName = context.BaseClassFullName;

            String className = "";
            String sourceClass = "";

            // GetBaseClass returns the full base name when the declared class is in
            // "Assembly:Class" form and the short name otherwise, so the comparisons below match
            // like with like.
            String baseClass = ClassOperationHelpers.GetBaseClass(classOperation.ContextClass, baseClassFullName, baseClassName);
            var sourceBaseClass = ClassOperationHelpers.GetBaseClass(classOperation.SourceClass, baseClassFullName, baseClassName);

            ClassOperSources source = ClassOperSources.FORM;
            switch (context.CurrentObject)
            {
                case "DataWorkbench":
                    // The general path runs unless object-based mode is Disabled and the base
                    // reference is set with a positive instance id; in that case DataWorkbench
                    // leaves all three results at their starting values.
                    if (classOperation.ObjectBasedMode != ClassOperObjectBasedModes.Disabled || baseRef.IsEmpty || baseRef.InstanceId <= 0) //general
                    {
                        // The four branches cover the combinations of source and target class
                        // being declared; this first one handles an operation on the class alone.
                        if (classOperation.SourceClass.IsEmptyOrNull() && classOperation.TargetClass.IsEmptyOrNull()) //only class
                        {
                            if (!String.IsNullOrWhiteSpace(baseClassName) && baseClassName == operClass.Name)
                                className = operClass.Name;

                            // Single selection sets className to the operation class even when the
                            // base-class check above did not, and takes the source from the
                            // operation.
                            if (classOperation.SelectionBasedMode == ClassOperSelectionModes.Single)
                            {
                                className = operClass.Name;
                                source = classOperation.GetSource();
                            }
                        }
                        else if (classOperation.SourceClass.IsDefined() && classOperation.TargetClass.IsEmptyOrNull())
                        {
                            // Source-only branch: the operation class is the target and the
                            // declared source class is kept.
                            source = classOperation.GetSource();
                            sourceClass = classOperation.SourceClass;
                            className = operClass.Name;
                        }
                        else if (string.IsNullOrEmpty(classOperation.SourceClass) && classOperation.TargetClass.IsDefined())
                        {
                            // Target-only branch. Without a context class it applies only when the
                            // operation class is itself the target.
                            if (classOperation.ContextClass.IsEmptyOrNull())
                            {
                                if (operClass.Name == classOperation.TargetClass)
                                {
                                    source = classOperation.GetSource();

                                    // A context stereotype on the target class itself selects the
                                    // full class name; otherwise the name comes from
                                    // GetDefaultStereotypeIfAny.
                                    if (!string.IsNullOrWhiteSpace(stereotype) && aClassName == classOperation.TargetClass)
                                        className = aFullClassName;
                                    else
                                        className = _classOperationService.GetDefaultStereotypeIfAny(classOperation, operClass, classOperation.TargetClass);
                                }
                            }
                            else if (!string.IsNullOrWhiteSpace(baseClassFullName) && baseClass == classOperation.ContextClass)
                            {
                                // With a context class this applies only when a full base name is
                                // present and the context class matches the resolved base class; a
                                // stereotype then keeps the plain target class name.
                                source = classOperation.GetSource();

                                if (!string.IsNullOrWhiteSpace(stereotype))
                                    className = classOperation.TargetClass;
                                else
                                    className = _classOperationService.GetDefaultStereotypeIfAny(classOperation, operClass, classOperation.TargetClass);
                            }
                        }
                        else if (classOperation.SourceClass.IsDefined() && classOperation.TargetClass.IsDefined())
                        {
                            // Both source and target are declared, and there is no context class.
                            if (String.IsNullOrEmpty(classOperation.ContextClass))
                            {
                                // ADD takes its source from the operation; other types use Selection for
                                // a selected-row mode and ALL otherwise.
                                if (classOperation.Type == ButtonOperation.Add)
                                    source = classOperation.GetSource();
                                else
                                    source = classOperation.SelectionBasedMode == ClassOperSelectionModes.Single ? ClassOperSources.Selection : ClassOperSources.ALL;
                                sourceClass = classOperation.SourceClass;

                                // Unlike the target-only branch, this compares the full class name
                                // with the target rather than the short one.
                                if (!string.IsNullOrWhiteSpace(stereotype) && aFullClassName == classOperation.TargetClass)
                                    className = aFullClassName;
                                else
                                    className = _classOperationService.GetDefaultStereotypeIfAny(classOperation, operClass, classOperation.TargetClass);
                            }
                            else if (!string.IsNullOrWhiteSpace(baseClassFullName) && baseClass == classOperation.ContextClass)
                            {
                                // With a context class, Add reads from the selection instead of
                                // from the operation's own source.
                                if (classOperation.Type == ButtonOperation.Add)
                                    source = ClassOperSources.Selection;
                                else
                                    source = classOperation.SelectionBasedMode == ClassOperSelectionModes.Single ? ClassOperSources.Selection : ClassOperSources.ALL;

                                if (!string.IsNullOrWhiteSpace(stereotype))
                                    className = classOperation.TargetClass;
                                else
                                    className = _classOperationService.GetDefaultStereotypeIfAny(classOperation, operClass, classOperation.TargetClass);
                            }
                        }
                    }
                    break;
                case "ContentArea":
                    // ContentArea needs a base class name. The whole else-if chain below is the
                    // body of this if, so without a base class name nothing is set.
                    if (!string.IsNullOrEmpty(baseClassName))
                        if (string.IsNullOrEmpty(classOperation.SourceClass) && string.IsNullOrEmpty(classOperation.TargetClass)) //only class
                        {
                            if (baseClassName == operClass.Name)
                                className = operClass.Name;
                        }
                        else if (classOperation.SourceClass.IsDefined() && string.IsNullOrEmpty(classOperation.TargetClass))
                        {
                            // Source classes are compared with the base class resolved from
                            // SourceClass, so an "Assembly:Class" source needs a matching full
                            // base name.
                            if (sourceBaseClass == classOperation.SourceClass)
                            {
                                source = ClassOperSources.Selection;
                                sourceClass = classOperation.SourceClass;
                                className = classOperation.SourceClass;
                            }
                        }
                        else if (string.IsNullOrEmpty(classOperation.SourceClass) &&
                                 classOperation.TargetClass.IsDefined())
                        {
                            if (!String.IsNullOrWhiteSpace(baseClassFullName) && baseClass == classOperation.ContextClass)
                            {
                                source = classOperation.GetSource();
                                if (!String.IsNullOrWhiteSpace(stereotype))
                                    className = classOperation.TargetClass;
                                else
                                    className = _classOperationService.GetDefaultStereotypeIfAny(classOperation, operClass, classOperation.TargetClass);
                            }
                        }
                        else if (classOperation.SourceClass.IsDefined() && classOperation.TargetClass.IsDefined())
                        {
                            // Same source match as above, but here the target decides the class
                            // name.
                            if (sourceBaseClass == classOperation.SourceClass)
                            {
                                sourceClass = classOperation.SourceClass;
                                source = ClassOperSources.Selection;

                                if (!String.IsNullOrWhiteSpace(stereotype))
                                    className = classOperation.TargetClass;
                                else
                                    className = _classOperationService.GetDefaultStereotypeIfAny(classOperation, operClass, classOperation.TargetClass);
                            }
                        }
                    break;
            }

            //* Selection Based Form

            if (classOperation.SelectionBasedMode == ClassOperSelectionModes.FORM)
                source = ClassOperSources.FORM;

            // The FORM check just above overrides any source chosen in the switch, for either
            // current object; className and sourceClass are unaffected.
            return (className, source, sourceClass);
        }

        /// <summary>
        /// Visibility comes from the setting's visibility conditions when there are any, and
        /// AccessRight is then ignored; with none, only NoAccess hides the button. Enabled is false
        /// exactly when a non-empty read-only condition evaluates OK. Example: AccessRight NoAccess
        /// with one passing visibility condition gives a visible button. Without a setting both
        /// values stay true.
        /// </summary>
        private (bool? IsVisible, bool? IsEnabled) GetVisibilityProperties(ButtonFactoryContext context)
        {
            // Check Visibility & Enable
            var aFullClassName = context.FullClassName;
            var operationName = context.ClassOperation.Name;

            var baseRef = context.BaseReference;
            var contextRef = context.ContextReference;

            bool? buttonVisible = true;
            bool? buttonIsEnabled = true;

            var classOperationSetting = _classOperationSettingService.GetClassOperationSettings(aFullClassName, operationName);
            if (classOperationSetting != null)
            {
                if (classOperationSetting.VisibilityConditions.Count > 0)
                {
                    // Conditions are evaluated against the base and context references from the
                    // context, with an empty name-value collection.
                    var executionResult = _alfaConditionExecutionService.ExecuteConditions(classOperationSetting.VisibilityConditions, "", new AlfaNameValueCollection(), baseRef, contextRef, false);
                    buttonVisible = executionResult.IsOk;
                }
                else
                {
                    if (classOperationSetting.AccessRight == ButtonAccessRight.NoAccess)
                        buttonVisible = false;
                }

                if (classOperationSetting.ReadOnlyCondition != null && !classOperationSetting.ReadOnlyCondition.IsEmpty)
                {
                    var executionResult = _alfaConditionExecutionService.ExecuteCondition(classOperationSetting.ReadOnlyCondition, "", new AlfaNameValueCollection(), baseRef, contextRef, false);
                    buttonIsEnabled = !executionResult.IsOk;
                }
            }

            return (buttonVisible, buttonIsEnabled);
        }
    }
}
