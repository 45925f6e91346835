/*
 * Turns a class operation into a workflow-start button, or vetoes it through Allowed when no
 * usable template applies to this class. The template is named by classOperation.View, which
 * Create has already resolved. The button works on the selection and carries an AlfaWorkflowInfo
 * as its tag in place of the operation.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class WorkflowCreateButtonFactory : ClassOperationButtonFactory
    {
        public WorkflowCreateButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                           AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            AlfaWorkflowTemplate template = _ms.WorkflowManager.GetWorkflowTemplate(classOperation.View);
            // A missing template, or one whose workspaces do not match an empty workspace name,
            // removes the button.
            if (template == null || !_ms.Solution.IsMatchWorkspaces(template, ""))
            {
                buttonConfig.Allowed = false;
                return;
            }

            bool hasPermissions = false;
            if (_ms.RightsManager != null)
            {
                // Without a rights manager, the user counts as having no edit rights on the base
                // object.
                hasPermissions = _ms.RightsManager.HasEditRights(_baseReference);
            }

            if (!hasPermissions && template.ObjectPermission != AlfaWorkflowTemplate.Permissions.Anonymous)
            {
                buttonConfig.Allowed = false;
                return;
            }

            // && binds tighter than ||, so the class must be the start class of a template that
            // starts on existing objects, or the source class of one that starts on new objects.
            // Both comparisons accept either the full or the short class name.
            if (template.CanStartForExistingObject && (template.StartBaseClass.Equals(_fullClassName) || template.StartBaseClass.Equals(_className)) ||
                template.CanStartForNewObject && (template.SourceBaseClass.Equals(_fullClassName) || template.SourceBaseClass.Equals(_className)))
            {
                AlfaWorkflowInfo workflowInfo = new AlfaWorkflowInfo(template, template.CanStartForNewObject) { ClassOperation = classOperation };
                // A template that can start on existing objects uses that caption, even when it
                // can also start on new ones.
                string caption = template.CanStartForExistingObject ? Tr.TranslateMM(template.CaptionForExistingObject) : Tr.TranslateMM(template.CaptionForNewObject);

                buttonConfig.Id = template.Reference.ToSqlString();
                buttonConfig.Picture = "Workflow";
                buttonConfig.Caption = caption;
                buttonConfig.DisableInShowMode = false;
                buttonConfig.ApplyTo = ClassOperSources.Selection.ToString();
                buttonConfig.Location = ButtonLocation.RightUnderTable;
                buttonConfig.ApplyToClass = null;
                buttonConfig.Tag = workflowInfo;
            }
            else
            {
                buttonConfig.Allowed = false;
            }
        }
    }
}
