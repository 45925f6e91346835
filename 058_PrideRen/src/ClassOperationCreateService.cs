/*
 * Adds the default Create, Edit and Delete operations to model classes looked up by name, and
 * repairs them. CreateDefaultClassOperations adds each missing operation type and marks the class
 * changed. UpdateDefaultClassOperations clears operation sources and restores the Create and
 * Delete selection modes. Names that resolve to no class are skipped in both.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen
{
    public class ClassOperationCreateService : IClassOperationCreateService
    {
        private readonly IAlfaClassesService _classesService;

        /// <summary>
        /// Uses the administrative model source as the class lookup service.
        /// </summary>
        public ClassOperationCreateService(IAdministrativeModelSourceAccessor msAccessor) : this(msAccessor.AdministrativeModelSource)
        {

        }
        public ClassOperationCreateService(IAlfaClassesService classOperationService)
        {
            _classesService = classOperationService;
        }

        /// <summary>
        /// Repeat calls add nothing new, since each Add method returns early when an operation of
        /// its type already exists; the class is still marked changed.
        /// </summary>
        public void CreateDefaultClassOperations(IEnumerable<string> classes) 
        {
            foreach (var classFound in classes)
            {
                AlfaClass aClass = _classesService.FindClassByName(classFound);
                if (aClass == null)
                    continue;

                this.AddCreateOperation(aClass);
                this.AddEditOperation(aClass);
                this.AddDeleteOperation(aClass);

                aClass.Changed = true;
            }
        }

        private void AddCreateOperation(AlfaClass aClass)
        {
            // The check is by type only, so an existing Create operation with any name blocks the
            // default one.
            if (aClass.Operations.Find(o => o.Type == ButtonOperation.Create) != null)
                return;

            // Create names the class as TargetClass with FORM selection and takes the class
            // caption; for class Order the name becomes CreateOrder.
            ClassOperation operCreate = new ClassOperation()
            {
                Generic = true,
                Access = ButtonAccessRight.Access,
                Type = ButtonOperation.Create,
                Name = "Create" + aClass.Name,
                Caption = aClass.Caption,
                TargetClass = aClass.Name,
                Accessibility = AlfaAccessibility.Standard,
                SelectionBasedMode = ClassOperSelectionModes.FORM
            };
            aClass.Operations.Add(operCreate);
        }
        private void AddEditOperation(AlfaClass aClass)
        {
            if (aClass.Operations.Find(o => o.Type == ButtonOperation.Edit) != null)
                return;

            // Edit works on a single selected object of the class, given as SourceClass, in
            // DISTRIBUTED object-based mode.
            ClassOperation operEdit = new ClassOperation()
            {
                Generic = true,
                Access = ButtonAccessRight.Access,
                Type = ButtonOperation.Edit,
                Name = "Edit" + aClass.Name,
                Caption = "Edit",
                SourceClass = aClass.Name,
                ObjectBasedMode = ClassOperObjectBasedModes.DISTRIBUTED,
                Accessibility = AlfaAccessibility.Standard,
                SelectionBasedMode = ClassOperSelectionModes.Single
            };
            aClass.Operations.Add(operEdit);
        }
        private void AddDeleteOperation(AlfaClass aClass)
        {
            if (aClass.Operations.Find(o => o.Type == ButtonOperation.Delete) != null)
                return;

            // Delete names the class as TargetClass, like Create, and allows Multiple selection.
            ClassOperation operDelete = new ClassOperation()
            {
                Generic = true,
                Access = ButtonAccessRight.Access,
                Type = ButtonOperation.Delete,
                Name = "Delete" + aClass.Name,
                Caption = "Delete",
                TargetClass = aClass.Name,
                Accessibility = AlfaAccessibility.Standard,
                SelectionBasedMode = ClassOperSelectionModes.Multiple
            };
            aClass.Operations.Add(operDelete);
        }

        /// <summary>
        /// Clears Source on every operation and resets the create and delete selection modes to
        /// FORM and Multiple, the same values CreateDefaultClassOperations uses. Classes that are
        /// missing or have no operations are skipped.
        /// </summary>
        public void UpdateDefaultClassOperations(IEnumerable<string> classes)
        {
            foreach (var classFound in classes)
            {
                AlfaClass aClass = _classesService.FindClassByName(classFound);
                // A class with no operations is skipped entirely; default operations are not
                // created here.
                if (aClass == null || aClass.Operations.Count == 0)
                    continue;

                // Changed is set inside the loop for every operation, even one whose Source was
                // already null, so every class that reaches this point ends up marked changed.
                aClass.Operations.ForEach(op =>
                {
                    if (op.Source != null)
                        op.Source = null;
                    aClass.Changed = true;
                });

                // restore default selection based mode for create & delete
                ClassOperation createOper = aClass.Operations.Find(o => o.Type == ButtonOperation.Create);
                if (createOper != null)
                {
                    createOper.SelectionBasedMode = ClassOperSelectionModes.FORM;
                    aClass.Changed = true;
                }

                ClassOperation deleteOper = aClass.Operations.Find(o => o.Type == ButtonOperation.Delete);
                if (deleteOper != null)
                {
                    deleteOper.SelectionBasedMode = ClassOperSelectionModes.Multiple;
                    aClass.Changed = true;
                }
            }
        }
    }
}
