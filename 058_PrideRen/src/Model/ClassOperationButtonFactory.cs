/*
 * Turns a class operation from the model into a configured button, or into null when the button
 * must not appear. Create looks up the operation's settings and view and evaluates visibility and
 * read-only conditions. It checks through IsButtonAllowed whether the operation fits the current
 * screen and base class, and derives the target class and apply-to source. It then lets the
 * concrete factory adjust the config through SetButtonConfig and copies every non-null config
 * value onto the given button. The readonly fields fix the screen, class and references for all
 * buttons one factory builds.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;
using AlfaCore;

namespace PrideRen.Model
{
    /// <summary>
    /// A subclass supplies only SetButtonConfig. Any state it needs comes from the constructor
    /// values exposed through the public readonly fields.
    /// </summary>
    public abstract class ClassOperationButtonFactory
    {
        /// <summary>
        /// Used for solution lookups and condition evaluation here, and for workflow and rights
        /// lookups in subclasses.
        /// </summary>
        public readonly AlfaModelSource _ms;
        public readonly string _fullClassName;
        /// <summary>
        /// Names the screen the buttons are built for. Only "ContentArea" and "DataWorkbench" can
        /// allow a button; any other value makes IsButtonAllowed return false.
        /// </summary>
        public readonly string _currentObject;
        /// <summary>
        /// Together with _className, decides when the full class name becomes the target: the
        /// stereotype must be non-blank and _className must equal the operation's target class.
        /// </summary>
        public readonly string _stereotype;
        public readonly string _className;
        public readonly AlfaReference _baseReference;
        public readonly AlfaReference _cntxReference;
        /// <summary>
        /// Called by Create after the common fields are filled. An override can change any field,
        /// or set Allowed to false to suppress the button.
        /// </summary>
        protected abstract void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation);

        protected ClassOperationButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                              AlfaReference cntxReference, string currentObject, string stereotype, string className)
        {
            _ms = ms;
            _fullClassName = fullClassName;
            _baseReference = baseReference;
            _cntxReference = cntxReference;
            _currentObject = currentObject;
            _stereotype = stereotype;
            _className = className;
        }

        /// <summary>
        /// Each config property that is null leaves the button's current value; any other value
        /// replaces it. A factory that sets a field to null therefore keeps the button's value
        /// rather than clearing it. The same button instance is changed and returned.
        /// </summary>
        protected AlfaButton InitializeButton(AlfaButton button, ButtonConfig config)
        {
            button.Name = config.Name ?? button.Name;
            button.Caption = config.Caption ?? button.Caption;
            button.Operation = config.Operation ?? button.Operation;
            button.Visible = config.Visible ?? button.Visible;
            button.IsStandard = config.IsStandard ?? button.IsStandard;
            button.View = config.View ?? button.View;
            button.ApplyTo = config.ApplyTo ?? button.ApplyTo;
            button.ClassName = config.ClassName ?? button.ClassName;
            button.ApplyToClass = config.ApplyToClass ?? button.ApplyToClass;
            button.Tag1 = config.Tag1 ?? button.Tag1;
            button.Tag = config.Tag ?? button.Tag;
            button.EditAfterCreate = config.EditAfterCreate ?? button.EditAfterCreate;
            button.Location = config.Location ?? button.Location;
            button.MultiSelect = config.MultiSelect ?? button.MultiSelect;
            button.ObjectSelector = config.ObjectSelector ?? button.ObjectSelector;
            button.Picture = config.Picture ?? button.Picture;
            button.Shortcut = config.Shortcut ?? button.Shortcut;
            button.Id = config.Id ?? button.Id;
            button.Enabled = config.Enabled ?? button.Enabled;
            button.DisableInShowMode = config.DisableInShowMode ?? button.DisableInShowMode;
            button.Hint = config.Hint ?? button.Hint;
            button.Transaction = config.Transaction ?? button.Transaction;
            button.Type = config.Type ?? button.Type;
            button.Parameters = config.Parameters ?? button.Parameters;
            button.XmlDef = config.XmlDef ?? button.XmlDef;

            return button;
        }

        /// <summary>
        /// Builds the button for one operation, or returns null. The view is resolved before
        /// SetButtonConfig, so subclasses see the updated classOperation.View. The picture is
        /// resolved after it, so settings and operation pictures win over the factory's default
        /// icon.
        /// </summary>
        public AlfaButton Create(ClassOperation classOperation, AlfaClass operationClass, AlfaClass baseClass, AlfaButton parentButton)
        {
            // Both flags stay true unless settings exist for this class and operation, in which
            // case their conditions decide.
            bool? visible = true;
            bool? enabled = true;

            ClassOperSettings settings = _ms.Solution.GetClassOperationSettings(_fullClassName, classOperation.Name);
            if (settings != null)
            {
                (visible, enabled) = GetVisibilityProperties(_fullClassName, classOperation.Name);
            }

            // Only the second item of the view pair returned by the solution is used.
            string operView = _ms.Solution.GetClassOperationView(classOperation, operationClass).Item2;
            // A non-blank solution view that differs from the operation's view, ignoring case, is
            // written back into classOperation. This changes the caller's operation object.
            classOperation.View = !string.IsNullOrWhiteSpace(operView) && !string.Equals(classOperation.View, operView, StringComparison.OrdinalIgnoreCase)
                                  ? operView
                                  : classOperation.View;

            // The view falls back from the solution view to the settings view, and then to the
            // operation's own view when both are empty.
            if (StringExtensions.IsEmptyOrNull(operView) && settings != null && !StringExtensions.IsEmptyOrNull(settings.View))
            {
                operView = settings.View;
            }

            if (string.IsNullOrEmpty(operView) && !string.IsNullOrEmpty(classOperation.View))
            {
                operView = classOperation.View;
            }

            // The settings caption wins when it is defined; otherwise the operation caption is
            // used. The result is translated before it goes into the config.
            var caption = StringExtensions.IsEmptyOrNull(settings?.Caption) ? classOperation.Caption : settings.Caption;
            var translatedCaption = Tr.TranslateMM(caption);
            // IsButtonAllowed and GetOperationApplyProperties walk the same screen and class
            // cases. Whenever the button is allowed, the matching branch of the second has also
            // filled the class name and apply-to values.
            bool isAllowed = IsButtonAllowed(classOperation, baseClass, operationClass);
            var (className, applyToSource, applyToClass) = GetOperationApplyProperties(_ms, classOperation, operationClass, baseClass);

            if (!isAllowed)
                return null;

            // Even a matching operation is dropped when the solution reports it as disabled for
            // the operation class.
            if (!_ms.Solution.IsClassOperationEnabled(classOperation, operationClass))
                return null;

            // Tag holds the operation and Tag1 holds the operation class. ApplyTo is stored as the
            // enum's name string.
            ButtonConfig config = new ButtonConfig()
                                  {
                                      Name = classOperation.Name,
                                      Caption = translatedCaption,
                                      Visible = visible,
                                      Tag = classOperation,
                                      Tag1 = operationClass,
                                      Enabled = enabled,
                                      View = operView,
                                      Operation = classOperation.Type,
                                      ClassName = className,
                                      ApplyTo = applyToSource.ToString(),
                                      ApplyToClass = applyToClass
                                  };

            SetButtonConfig(config, classOperation);
            // Subclasses such as the workflow factory set Allowed to false to veto the button
            // after the common checks have passed.
            if (!config.Allowed)
            {
                return null;
            }

            // The settings picture comes first, then the operation picture, then whatever the
            // subclass set. For example, a blank settings picture with operation picture "img"
            // gives "img"; if both are blank, the factory icon stays.
            string btnPicture = !string.IsNullOrWhiteSpace(settings?.Picture) ? settings.Picture : classOperation.Picture;
            config.Picture = !string.IsNullOrWhiteSpace(btnPicture) ? btnPicture : config.Picture;

            return this.InitializeButton(parentButton, config);
        }

        /// <summary>
        /// Decides from the current screen and the operation's source, target and context classes
        /// whether the button belongs there. The method is virtual, and it returns false for any
        /// unknown screen.
        /// </summary>
        protected virtual bool IsButtonAllowed(ClassOperation classOperation, AlfaClass baseClass, AlfaClass operationClass)
        {
            bool isAllowed = false;
            switch (_currentObject)
            {
                case "ContentArea":
                    // A ContentArea button needs a base class.
                    if (baseClass == null)
                    {
                        break;
                    }

                    // With neither source nor target set, only an operation whose class is the
                    // base class itself is shown.
                    if (string.IsNullOrEmpty(classOperation.SourceClass) && string.IsNullOrEmpty(classOperation.TargetClass))
                    {
                        if (baseClass.Name == operationClass.Name)
                        {
                            isAllowed = true;
                        }
                        break;
                    }

                    // With only a source set, the base class must be that source.
                    if (StringExtensions.IsDefined(classOperation.SourceClass) && string.IsNullOrEmpty(classOperation.TargetClass))
                    {
                        if (baseClass.Name == classOperation.SourceClass)
                        {
                            isAllowed = true;
                        }
                        break;
                    }

                    // With both source and target set, the context class must be blank or equal to
                    // the base class, and the base class must be the source. An operation with
                    // only a target set leaves isAllowed false, so ContentArea never shows it.
                    if (!(string.IsNullOrEmpty(classOperation.SourceClass) && StringExtensions.IsDefined(classOperation.TargetClass)) &&
                        StringExtensions.IsDefined(classOperation.SourceClass) && StringExtensions.IsDefined(classOperation.TargetClass) &&
                        (string.IsNullOrWhiteSpace(classOperation.ContextClass) || classOperation.ContextClass.Equals(baseClass.Name)) &&
                        baseClass.Name == classOperation.SourceClass)
                    {
                        isAllowed = true;
                    }
                    break;
                case "DataWorkbench":
                    // The checks run only when the operation is object based or when there is no
                    // saved base object, meaning an empty reference or an instance id of zero or
                    // less. For example, ObjectBasedMode Disabled with a base instance id of 5
                    // skips everything and returns false.
                    if (classOperation.ObjectBasedMode != ClassOperObjectBasedModes.Disabled || _baseReference.IsEmpty || _baseReference.InstanceId <= 0)
                    {
                        // With neither source nor target set, the base class must equal the
                        // operation class. With only a source set, the button is always allowed.
                        if (StringExtensions.IsEmptyOrNull(classOperation.SourceClass) && StringExtensions.IsEmptyOrNull(classOperation.TargetClass))
                        {
                            if (baseClass != null && baseClass.Name == operationClass.Name)
                            {
                                isAllowed = true;
                            }
                        }
                        else if (StringExtensions.IsDefined(classOperation.SourceClass) && StringExtensions.IsEmptyOrNull(classOperation.TargetClass))
                        {
                            isAllowed = true;
                        }
                        else if (string.IsNullOrEmpty(classOperation.SourceClass) && StringExtensions.IsDefined(classOperation.TargetClass))
                        {
                            // With only a target set and no context class, the operation class
                            // must be the target. With a context class, the base class must be
                            // that context.
                            if (StringExtensions.IsEmptyOrNull(classOperation.ContextClass))
                            {
                                if (operationClass.Name == classOperation.TargetClass)
                                {
                                    isAllowed = true;
                                }
                            }
                            else
                            {
                                if (baseClass != null && baseClass.Name == classOperation.ContextClass)
                                {
                                    isAllowed = true;
                                }
                            }
                        }
                        else if (StringExtensions.IsDefined(classOperation.SourceClass) && StringExtensions.IsDefined(classOperation.TargetClass))
                        {
                            // With source and target both set, the button is allowed outright
                            // without a context class, and otherwise only when the base class is
                            // the context.
                            if (string.IsNullOrEmpty(classOperation.ContextClass))
                            {
                                isAllowed = true;
                            }
                            else
                            {
                                if (baseClass != null && baseClass.Name == classOperation.ContextClass)
                                {
                                    isAllowed = true;
                                }
                            }
                        }
                    }
                    break;
            }

            return isAllowed;
        }

        /// <summary>
        /// Returns the target class name, the source the button applies to, and the class it
        /// applies to. Cases that match no branch keep the defaults: empty class names and Both.
        /// </summary>
        private (string, ClassOperSources, string) GetOperationApplyProperties(AlfaModelSource ms, ClassOperation oper, AlfaClass operClass, AlfaClass baseClass)
        {
            ClassOperSources _applyToSource = ClassOperSources.Both;
            string _applyToClass = "";
            string className = "";

            switch (_currentObject)
            {
                case "ContentArea":
                    if (baseClass != null)
                    {
                        if (string.IsNullOrEmpty(oper.SourceClass) && string.IsNullOrEmpty(oper.TargetClass))
                        {
                            if (baseClass.Name == operClass.Name)
                            {
                                className = operClass.Name;
                            }
                            break;
                        }

                        if (StringExtensions.IsDefined(oper.SourceClass) && string.IsNullOrEmpty(oper.TargetClass))
                        {
                            if (baseClass.Name == oper.SourceClass)
                            {
                                // With only a source set, the button works on the selection of
                                // source-class objects, and that class is also the target.
                                _applyToClass = oper.SourceClass;
                                _applyToSource = ClassOperSources.Selection;
                                className = oper.SourceClass;
                            }
                            break;
                        }

                        if (!(string.IsNullOrEmpty(oper.SourceClass) && StringExtensions.IsDefined(oper.TargetClass)) &&
                            StringExtensions.IsDefined(oper.SourceClass) && StringExtensions.IsDefined(oper.TargetClass) && baseClass.Name == oper.SourceClass)
                        {
                            _applyToClass = oper.SourceClass;
                            _applyToSource = ClassOperSources.Selection;

                            // When there is a stereotype and the short class name is the target,
                            // the full class name is used. Otherwise the solution supplies the
                            // target's default stereotype, if any. The DataWorkbench branches
                            // repeat this rule.
                            if (!string.IsNullOrWhiteSpace(_stereotype) && _className == oper.TargetClass)
                            {
                                className = _fullClassName;
                            }
                            else
                            {
                                className = ms.Solution.GetDefaultStereotypeIfAny(oper, operClass, oper.TargetClass);
                            }
                        }
                    }
                    break;
                case "DataWorkbench":
                    if (oper.ObjectBasedMode != ClassOperObjectBasedModes.Disabled || _baseReference.IsEmpty || _baseReference.InstanceId <= 0)
                    {
                        if (StringExtensions.IsEmptyOrNull(oper.SourceClass) && StringExtensions.IsEmptyOrNull(oper.TargetClass))
                        {
                            if (baseClass != null && baseClass.Name == operClass.Name)
                            {
                                className = operClass.Name;
                            }
                        }
                        else if (StringExtensions.IsDefined(oper.SourceClass) && StringExtensions.IsEmptyOrNull(oper.TargetClass))
                        {
                            // The apply-to source comes from the operation itself. The class name
                            // is the operation class, not the source.
                            _applyToSource = oper.GetSource();
                            _applyToClass = oper.SourceClass;
                            className = operClass.Name;
                        }
                        else if (string.IsNullOrEmpty(oper.SourceClass) && StringExtensions.IsDefined(oper.TargetClass))
                        {
                            if (StringExtensions.IsEmptyOrNull(oper.ContextClass))
                            {
                                if (operClass.Name == oper.TargetClass)
                                {
                                    // With only a target set and no context class, the button
                                    // applies to both sources. With a matching context class it
                                    // applies to the selection instead.
                                    _applyToSource = ClassOperSources.Both;

                                    if (!string.IsNullOrWhiteSpace(_stereotype) && _className == oper.TargetClass)
                                    {
                                        className = _fullClassName;
                                    }
                                    else
                                    {
                                        className = ms.Solution.GetDefaultStereotypeIfAny(oper, operClass, oper.TargetClass);
                                    }
                                }
                            }
                            else if (baseClass != null && baseClass.Name == oper.ContextClass)
                            {
                                _applyToSource = ClassOperSources.Selection;

                                if (!string.IsNullOrWhiteSpace(_stereotype) && _className == oper.TargetClass)
                                {
                                    className = _fullClassName;
                                }
                                else
                                {
                                    className = ms.Solution.GetDefaultStereotypeIfAny(oper, operClass, oper.TargetClass);
                                }
                            }
                        }
                        else if (StringExtensions.IsDefined(oper.SourceClass) && StringExtensions.IsDefined(oper.TargetClass))
                        {
                            if (string.IsNullOrEmpty(oper.ContextClass))
                            {
                                // A ManyToOne operation always applies to the selection. Other
                                // types follow the selection mode: Single gives Single, and any
                                // other mode gives Selection.
                                if (oper.Type == ButtonOperation.ManyToOne)
                                {
                                    _applyToSource = ClassOperSources.Selection;
                                }
                                else
                                {
                                    _applyToSource = oper.SelectionBasedMode == ClassOperSelectionModes.Single ? ClassOperSources.SingleSelection : ClassOperSources.Selection;
                                }

                                // Without a context class, the default-stereotype lookup is used
                                // directly, without the stereotype and class-name check.
                                _applyToClass = oper.SourceClass;
                                className = className = ms.Solution.GetDefaultStereotypeIfAny(oper, operClass, oper.TargetClass);
                            }
                            else
                            {
                                if (baseClass != null && baseClass.Name == oper.ContextClass)
                                {
                                    if (oper.Type == ButtonOperation.ManyToOne)
                                    {
                                        _applyToSource = ClassOperSources.Selection;
                                    }
                                    else
                                    {
                                        _applyToSource = oper.SelectionBasedMode == ClassOperSelectionModes.Single ? ClassOperSources.SingleSelection : ClassOperSources.Selection;
                                    }

                                    if (!string.IsNullOrWhiteSpace(_stereotype) && _className == oper.TargetClass)
                                    {
                                        className = _fullClassName;
                                    }
                                    else
                                    {
                                        className = ms.Solution.GetDefaultStereotypeIfAny(oper, operClass, oper.TargetClass);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            return (className, _applyToSource, _applyToClass);
        }

        /// <summary>
        /// Visibility and enabled state both default to true. When visibility conditions exist,
        /// they alone decide visibility and NoAccess is not consulted. Without such conditions,
        /// NoAccess hides the button.
        /// </summary>
        private (bool? visible, bool? enabled) GetVisibilityProperties(string fullClassName, string operationName)
        {
            bool? visible = true;
            bool? enabled = true;

            ClassOperSettings settings = _ms.Solution.GetClassOperationSettings(_fullClassName, operationName);
            if (settings != null)
            {
                if (settings.VisibilityConditions.Count > 0)
                {
                    // The conditions are evaluated with an empty string, an empty name-value
                    // collection, and this factory's base and context references.
                    var result = _ms.ExecuteConditions(settings.VisibilityConditions, "", new AlfaNameValueCollection(), _baseReference, _cntxReference);
                    visible = result.IsOk;
                }
                else if (settings.AccessRight == ButtonAccessRight.NoAccess)
                {
                    visible = false;
                }

                if (settings.ReadOnlyCondition != null && !settings.ReadOnlyCondition.IsEmpty)
                {
                    var result = _ms.ExecuteCondition(settings.ReadOnlyCondition, "", new AlfaNameValueCollection(), _baseReference, _cntxReference);
                    // The enabled state is the inverse of the read-only result: a condition that
                    // holds disables the button.
                    enabled = result.IsOk == false;
                }
            }

            return (visible, enabled);
        }
    }
}
