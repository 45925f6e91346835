/*
 * Builds the class-operation buttons of a presentation object's menu. For each generic operation
 * of the class it fills a ButtonFactoryContext and asks the permission strategy for that operation
 * type whether the button is allowed. If it is, the matching factory creates the button, which
 * goes on the root menu or under a New group created when first needed. GetBaseClass picks which
 * base-class name an operation's declared class is compared with.
 */
using AlfaCore;
using QuanoLix;
using AlfaCore.ModelSource;
using System.Collections.Generic;
using System.Linq;
using AlfaCore.ModelSource.ModelSourceServices;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public static class ClassOperationHelpers
    {
        /// <summary>
        /// Types in this set go directly on the root button; every other allowed type is placed
        /// under the New group.
        /// </summary>
        private static readonly HashSet<ButtonOperation> rootButtonOperations = new HashSet<ButtonOperation>
        {
            ButtonOperation.Close,
            ButtonOperation.APPLY_FILTER_REFRESH,
            ButtonOperation.SelectObjects,
            ButtonOperation.Edit,
            ButtonOperation.REFRESH_ELEMENTS,
            ButtonOperation.Delete,
            ButtonOperation.Show,
            ButtonOperation.Print,
            ButtonOperation.CLOSE_LINE_EDITION,
            ButtonOperation.OPEN_IN_NEW_TAB,
            ButtonOperation.UNMARK_ALL,
            ButtonOperation.CLEAR_FILTERS,
            ButtonOperation.SEPARATOR
        };
        /// <summary>
        /// Returns the set of operation types that produced a button; types that were skipped or
        /// refused are absent.
        /// </summary>
        public static IEnumerable<ButtonOperation> CreateButtonsForClassOperation(this AlfaPresentationObject po, string aFullClassName, string aStereotype,
            string aClassName, string curObject, AlfaClass operClass, string baseClassFullName, string baseClassName)
        {
            // The model source and the base and context references are read once and shared by
            // every context built in the loop.
            AlfaModelSource ms = po.ModelSource;
            AlfaButton rootButton = po.RootButton;

            AlfaButton newBtnGroup = null;

            // Creates the New group on first use only, so a class whose buttons all sit on the
            // root gets no New group.
            AlfaButton GetOrCreateNewGroup()
            {
                if (newBtnGroup == null)
                {
                    newBtnGroup = po.RootButton.CreateChildButton();
                    newBtnGroup.IsStandard = true;
                    newBtnGroup.Name = "&New";
                    newBtnGroup.Caption = Tr.TranslateMM("New");
                    newBtnGroup.Picture = "torlafen torlafen-icon-new";
                    newBtnGroup.Type = AlfaButtonType.Action;
                    newBtnGroup.Operation = ButtonOperation.Create;
                    newBtnGroup.ApplyTo = "System";
                    newBtnGroup.Tag = new ClassOperation { Name = "NewGroup" };
                }

                return newBtnGroup;
            }

            var consideredOperations = new HashSet<ButtonOperation>();
            AlfaReference baseRef = po.BaseReference;
            AlfaReference contextRef = po.ContextReference;
            foreach (ClassOperation classOperation in operClass.Operations)
            {
                // Non-generic operations get no button here.
                if (classOperation.Generic == false)
                    continue;

                if (ms.User.CurrentProfile.Type == UserProfileType.DESIGNER &&
                        (classOperation.Type == ButtonOperation.Add ||
                         classOperation.Type == ButtonOperation.Create ||
                         classOperation.Type == ButtonOperation.Copy ||
                         classOperation.Type == ButtonOperation.Edit ||
                         classOperation.Type == ButtonOperation.Delete ||
                         classOperation.Type == ButtonOperation.Show))
                {
                    // If designer - these data operations are not offered
                    continue;
                }

                // Classes selection for this operation
                var context = new ButtonFactoryContext()
                {
                    FullClassName = aFullClassName,
                    BaseReference = baseRef,
                    ContextReference = contextRef,
                    CurrentObject = curObject,
                    Stereotype = aStereotype,
                    ClassName = aClassName,
                    ButtonOperation = classOperation.Type,
                    ClassOperation = classOperation,
                    BaseClassFullName = baseClassFullName,
                    OperationClass = operClass,
                    BaseClassName = baseClassName
                };
                var userSessionModelSource = ms.ServiceProvider.GetRequiredService<IUserSessionModelSourceAccessor>();
                var buttonPermissionFactories = ms.ServiceProvider.GetRequiredService<IButtonPermissionStrategyFactory>();
                // The strategy is chosen by operation type, and a factory is asked to create a
                // button only when the strategy allows it.
                var isAllowed = buttonPermissionFactories.CreateButtonPermissionStrategy(context.ButtonOperation).IsAllowed(context);

                // Choose the correct factory for the operation
                var classOperationButton = ms.ServiceProvider.GetRequiredService<IClassOperationButtonFactoryProvider>().CreateClassOperationButtonFactory(context.ButtonOperation);

                AlfaButton button = null;
                if (isAllowed)
                {
                    button = classOperationButton.Create(context);

                    if (rootButtonOperations.Contains(classOperation.Type))
                        rootButton.MenuItems.Add(button);
                    else
                        GetOrCreateNewGroup().MenuItems.Add(button);
                    
                    // Because this is a set, several operations of the same type count once.
                    consideredOperations.Add(classOperation.Type);
                }
            }

            if (newBtnGroup != null)
            {
                // The New group is hidden when every button in it is hidden; it always has at
                // least one item, because it is created only when a button is added to it.
                if (newBtnGroup.MenuItems.All(m => m.Visible == false))
                {
                    newBtnGroup.Visible = false;
                }
            }
            return consideredOperations;
        }
        /// <summary>
        /// Example: "Sales:Order" splits into two parts and yields baseClassFullName, while
        /// "Order", a blank value or null yields baseClassName.
        /// </summary>
        public static string GetBaseClass(string className, string baseClassFullName, string baseClassName)
        {
            // If CONTEXT is declared as "Assembly:Class"
            if (string.IsNullOrWhiteSpace(className) ||
                className.Split(':').Length <= 1)
                return baseClassName;

            return baseClassFullName;
        }
    }
}
