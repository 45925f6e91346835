/*
 * Builds the chat bot workflow entries that the user may start for a given class or stereotype,
 * taken from the user's workflow templates. A template qualifies only if it is active, manually
 * startable and open to the bot for new or existing objects, and it then passes an optional
 * caption filter. A template with a SourceBaseClass yields one new-object entry when that class
 * matches. Other templates whose StartBaseClass matches can yield both a new-object and an
 * existing-object entry, so one template may appear twice with different captions.
 */
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public class WorkflowForBaseClassFinder : WorkflowFinder
    {
        private ClassOrStereotype _baseClass;

        public WorkflowForBaseClassFinder(AlfaModelSource ms, ClassOrStereotype baseClass, string wfCaption) : base(ms, wfCaption) 
        {
            _baseClass = baseClass;
        }

        public override List<Workflow> Find()
        {
            List<Workflow> result = new List<Workflow>();
            List<AlfaWorkflowTemplate> templates = AlfaWorkflowManager.GetUserWorkflowTemplates(MS, MS.User, MMUseCaseManager.UseCases.Unspecified);
            foreach (AlfaWorkflowTemplate template in templates)
            {
                // Templates that are inactive, not manually started, or closed to the bot in both
                // modes are skipped before any caption work.
                if (!template.IsActive || !template.ManualStart) continue;
                if (!template.AllowAlfaBotForNew && !template.AllowAlfaBotForExisting) continue;

                //Check if the workflow has same combine caption
                if (!string.IsNullOrEmpty(_wfCaption))
                {
                    // With a caption filter, a template stays only if its main, new-object and
                    // existing-object captions, once translated, all contain the filter text,
                    // compared case-insensitively.
                    if (!Tr.TranslateMM(template.Caption).ToLower().Contains(_wfCaption.ToLower()) ||
                        !Tr.TranslateMM(template.CaptionForNewObject).ToLower().Contains(_wfCaption.ToLower()) ||
                        !Tr.TranslateMM(template.CaptionForExistingObject).ToLower().Contains(_wfCaption.ToLower())) continue;
                }

                // A set SourceBaseClass takes precedence, so such a template is matched only on it
                // and never on StartBaseClass. Class names are compared with the ordinal,
                // case-sensitive string.Equals against the combined caption of the wanted class.
                if (!string.IsNullOrEmpty(template.SourceBaseClass))
                {
                    if (!template.SourceBaseClass.Equals(Utilities.GetClassAndStereotypeCombinedCaption(MS, _baseClass))) continue;

                    if (!template.CanStartForNewObject || !template.AllowAlfaBotForNew) continue;
                    // Without a dedicated caption, the entry uses the translated main caption plus
                    // a translated suffix. For example, a template captioned Approve with an empty
                    // CaptionForNewObject becomes "Approve (New Object)".
                    var wfCaption = string.IsNullOrEmpty(template.CaptionForNewObject) ? Tr.TranslateMM(template.Caption) + " (" + ExtensionsTr.Translate("New Object", true) + ")" : Tr.TranslateMM(template.CaptionForNewObject);

                    var workflow = new Workflow()
                    {
                        Name = template.Name,
                        Caption = wfCaption,
                        SourceBaseClass = Utilities.GetClassOrStereotype(MS, template.SourceBaseClass),
                        ForNewObject = true
                    };

                    result.Add(workflow);

                }
                else if (template.StartBaseClass.Equals(Utilities.GetClassAndStereotypeCombinedCaption(MS, _baseClass)))
                {
                    // The new-object and existing-object checks are independent, so a template
                    // allowed in both modes adds two entries, one with ForNewObject true and one
                    // with it false.
                    if (template.CanStartForNewObject && template.AllowAlfaBotForNew)
                    {
                        var wfCaption = string.IsNullOrEmpty(template.CaptionForNewObject) ? Tr.TranslateMM(template.Caption) + " (" + ExtensionsTr.Translate("New Object", true) + ")" : Tr.TranslateMM(template.CaptionForNewObject);

                        var workflow = new Workflow()
                        {
                            Name = template.Name,
                            Caption = wfCaption,
                            StartBaseClass = Utilities.GetClassOrStereotype(MS, template.StartBaseClass),
                            ForNewObject = true
                        };

                        result.Add(workflow);
                    }

                    if (template.CanStartForExistingObject && template.AllowAlfaBotForExisting)
                    {
                        // Uses the same caption fallback as for new objects, with the
                        // existing-object suffix.
                        var wfCaption = string.IsNullOrEmpty(template.CaptionForExistingObject) ? Tr.TranslateMM(template.Caption) + " (" + ExtensionsTr.Translate("Existing Object", true) + ")" : Tr.TranslateMM(template.CaptionForExistingObject);

                        var workflow = new Workflow()
                        {
                            Name = template.Name,
                            Caption = wfCaption,
                            StartBaseClass = Utilities.GetClassOrStereotype(MS, template.StartBaseClass),
                            ForNewObject = false
                        };

                        result.Add(workflow);
                    }
                }
            }
            return result;
        }
    }
}
