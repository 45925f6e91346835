/*
 * Decides whether a class-operation button may be shown. The checks run in a fixed order: access
 * rights, whether the operation is enabled, selection and object modes, and then class-matching
 * rules that depend on the screen area. A subclass registers for one ButtonOperation through
 * OperationType and can only narrow the result through CheckAdditionalRules, which runs last. The
 * services come either from a user session accessor or from a ButtonStrategyDependencies bundle.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;
using System;

namespace PrideRen
{
    public abstract class ButtonPermissionStrategy : IButtonPermissionStrategy
    {
        protected readonly IClassOperationService _classOperationService;

        /// <summary>
        /// This field and the next two are not read by IsAllowed; they are protected so subclasses
        /// can use them.
        /// </summary>
        protected readonly IWorkflowTemplateProviderService _workflowTemplateProviderService;

        protected readonly IWorkSpaceValidatorService _workSpaceValidatorService;

        protected readonly IRightsValidatorService _rightsValidatorService;

        protected readonly IClassOperationSettingService _classOperationSettingService;

        public abstract ButtonOperation OperationType { get; }

        /// <summary>
        /// Called only after every base check has passed, so returning false can hide a button but
        /// can never reveal one.
        /// </summary>
        public abstract bool CheckAdditionalRules(ButtonFactoryContext context);

        /// <summary>
        /// The session's Solution serves as the class operation, workspace validator and setting
        /// services, the WorkflowManager provides workflow templates, and the RightsManager
        /// validates rights.
        /// </summary>
        public ButtonPermissionStrategy(IUserSessionModelSourceAccessor ma) : this(ma.UserModelSource.Solution,
                                                                                   ma.UserModelSource.WorkflowManager,
                                                                                   ma.UserModelSource.Solution,
                                                                                   ma.UserModelSource.RightsManager,
                                                                                   ma.UserModelSource.Solution)
        { }
        public ButtonPermissionStrategy(IClassOperationService classOperationService,
                                       IWorkflowTemplateProviderService workflowTemplateProviderService,
                                       IWorkSpaceValidatorService workSpaceValidatorService,
                                       IRightsValidatorService rightsValidatorService,
                                       IClassOperationSettingService classOperationSettingService)
        {
            _classOperationService = classOperationService;
            _workflowTemplateProviderService = workflowTemplateProviderService;
            _workSpaceValidatorService = workSpaceValidatorService;
            _rightsValidatorService = rightsValidatorService;
            _classOperationSettingService = classOperationSettingService;
        }
        public ButtonPermissionStrategy(ButtonStrategyDependencies deps)
        {
            _classOperationService = deps.ClassOperationService;
            _workflowTemplateProviderService = deps.WorkflowTemplateProviderService;
            _workSpaceValidatorService = deps.WorkSpaceValidatorService;
            _rightsValidatorService = deps.RightsValidatorService;
            _classOperationSettingService = deps.ClassOperationSettingService;
        }


        public bool IsAllowed(ButtonFactoryContext context)
        {
            string currentObject = context.CurrentObject;
            string fullClassName = context.FullClassName;
            var baseReference = context.BaseReference;
            var className = context.ClassName;
            var classOperation = context.ClassOperation;
            var baseClassFullName = context.BaseClassFullName;
            var baseClassName = context.BaseClassName;
            var operationClass = context.OperationClass;

            // These resolve each of the operation's context, source and target classes against the
            // base class of the current view, for comparison with the configured names below.
            string contextBaseClass = ClassOperationHelpers.GetBaseClass(classOperation.ContextClass, baseClassFullName, baseClassName);
            string sourceBaseClass = ClassOperationHelpers.GetBaseClass(classOperation.SourceClass, baseClassFullName, baseClassName);
            string targetBaseClass = ClassOperationHelpers.GetBaseClass(classOperation.TargetClass, baseClassFullName, baseClassName);
            var classOperSettings = _classOperationSettingService.GetClassOperationSettings(fullClassName, context.ClassOperation.Name);

            // Per-class settings override the operation's own access right. When settings exist,
            // classOperation.Access is not consulted at all, even if it is NoAccess.
            if (classOperSettings != null)
            {
                if (classOperSettings.AccessRight == ButtonAccessRight.NoAccess)
                {
                    return false;
                }
            }
            else if (classOperation.Access == ButtonAccessRight.NoAccess)
            {
                return false;
            }

            if (!(_classOperationService.IsClassOperationEnabled(classOperation, operationClass)))
            {
                return false;
            }
            // An operation with selection mode None is never shown anywhere.
            if (classOperation.SelectionBasedMode == ClassOperSelectionModes.None)
            {
                return false;
            }
            // With object mode Disabled, the button is hidden as soon as a non-empty base
            // reference points at a positive instance id, which is an actual object in context.
            if (classOperation.ObjectBasedMode == ClassOperObjectBasedModes.Disabled && !baseReference.IsEmpty && baseReference.InstanceId > 0)
            {
                return false;
            }

            bool show = false;

            switch (currentObject)
            {
                // In the content area a base class is required. Non-Independent operations also
                // need a non-blank SourceClass, which means the two branches that expect an empty
                // SourceClass can only match Independent operations. A configured context class
                // must also match the resolved context base class.
                case "ContentArea":
                    {
                        if (string.IsNullOrWhiteSpace(baseClassFullName) ||
                            (!(classOperation.SelectionBasedMode == ClassOperSelectionModes.Independent) && string.IsNullOrWhiteSpace(classOperation.SourceClass)) ||
                            (!string.IsNullOrWhiteSpace(classOperation.ContextClass) && !classOperation.ContextClass.Equals(contextBaseClass)))
                        {
                            break;
                        }
                        // Example: an Independent operation with no source or target is shown only
                        // when the base class name equals the operation's class name.
                        if (string.IsNullOrEmpty(classOperation.SourceClass) && string.IsNullOrEmpty(classOperation.TargetClass))
                        {
                            //  CO: Applicable for object, Source Class, Target Class-are not defined
                            if (baseClassName == operationClass.Name)
                            {
                                show = true;
                            }
                        }
                        else if (classOperation.SourceClass.IsDefined() && string.IsNullOrEmpty(classOperation.TargetClass))
                        {
                            //  CO: Applicable for object, Source Class-defined, Target Class-not defined
                            if (sourceBaseClass == classOperation.SourceClass)
                            {
                                show = true;
                            }
                        }
                        else if (string.IsNullOrEmpty(classOperation.SourceClass) && classOperation.TargetClass.IsDefined())
                        {
                            //  CO: Applicable for object, Source Class - not defined, Target Class - defined
                            if (!string.IsNullOrWhiteSpace(baseClassFullName) && contextBaseClass == classOperation.ContextClass)
                            {
                                show = true;
                            }
                        }
                        else if (classOperation.SourceClass.IsDefined() && classOperation.TargetClass.IsDefined())
                        {
                            //  CO: Applicable for object, Source Class & Target Class - defined
                            if ((string.IsNullOrWhiteSpace(classOperation.ContextClass) || classOperation.ContextClass.Equals(contextBaseClass)) && sourceBaseClass == classOperation.SourceClass)
                            {
                                show = true;
                            }

                        }
                    }
                    break;
                case "DataWorkbench":
                    {
                        //  CO: Not applicable for Workbench when a context class is defined but no base class is given
                        if (!string.IsNullOrWhiteSpace(classOperation.ContextClass) && string.IsNullOrWhiteSpace(baseClassFullName))
                        {

                        }
                        //  CO: Context class not defined or matching the base class
                        else if (string.IsNullOrWhiteSpace(classOperation.ContextClass) ||
                                 classOperation.ContextClass.Equals(contextBaseClass))
                        {
                            //  CO: Applicable for Workbench, Objert, Source Class, Target Class-are not defined
                            if (classOperation.SourceClass.IsEmptyOrNull() && classOperation.TargetClass.IsEmptyOrNull())
                            {
                                // Either condition is enough: a base class whose name matches the
                                // operation class, or Single selection mode, or no base class name
                                // at all.
                                if (!string.IsNullOrWhiteSpace(baseClassFullName) && baseClassName == operationClass.Name)
                                {
                                    show = true;
                                }
                                if (classOperation.SelectionBasedMode == ClassOperSelectionModes.Single || string.IsNullOrWhiteSpace(baseClassName))
                                {
                                    show = true;
                                }
                            }
                            //  CO: Applicable for Workbench, Objert, Source Class-defined, Target Class-not defined
                            else if (classOperation.SourceClass.IsDefined() && classOperation.TargetClass.IsEmptyOrNull())
                            {
                                show = true;
                            }
                            //  CO: Applicable for Workbench, Objert, Source Class - not defined, Target Class - defined
                            else if (string.IsNullOrEmpty(classOperation.SourceClass) && classOperation.TargetClass.IsDefined())
                            {
                                // Without a context class, the target class must name the
                                // operation's class. With one, a base class must exist and its
                                // resolved context class must match.
                                if (classOperation.ContextClass.IsEmptyOrNull())
                                {
                                    if (operationClass.Name == classOperation.TargetClass)
                                    {
                                        show = true;
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrWhiteSpace(baseClassFullName) && contextBaseClass == classOperation.ContextClass)
                                    {
                                        show = true;
                                    }
                                }
                            }
                            //  CO: Applicable for Workbench, Objert, Source Class & Target class - defined
                            else if (classOperation.SourceClass.IsDefined() && classOperation.TargetClass.IsDefined())
                            {
                                // When both classes are set, an empty context class is enough to
                                // show the button; otherwise the base-class context must match.
                                if (string.IsNullOrEmpty(classOperation.ContextClass))
                                {
                                    show = true;
                                }
                                else
                                {
                                    if (!string.IsNullOrWhiteSpace(baseClassFullName) && contextBaseClass == classOperation.ContextClass)
                                    {
                                        show = true;
                                    }
                                }
                            }
                        }

                    }
                    break;
            }

            // This also covers CurrentObject values that no case handles, since show keeps its
            // initial false.
            if (!show)
            {
                return false;
            }
            return CheckAdditionalRules(context);
        }
    }
}
