/*
 * Holds one button's settings and picks the factory that builds a button for a given operation.
 * ButtonConfig only stores values and has no behaviour of its own. GetFactory maps a
 * ButtonOperation value to one of the operation-specific factory types. It passes every one of
 * them the same model source, class names, references, current object and stereotype, and throws
 * for any operation it has no case for.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen.SubViews;

namespace PrideRen.Model
{
    /// <summary>
    /// Every property except Allowed is nullable and starts as null, so a reader can tell an option
    /// that was never set from an explicit false or empty value.
    /// </summary>
    public class ButtonConfig
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Caption { get; set; }
        public ButtonOperation? Operation { get; set; }
        public bool? Visible { get; set; }
        public bool? Enabled { get; set; }
        /// <summary>
        /// Allowed is the only non-nullable flag and defaults to true, so it reads as true unless
        /// something sets it to false.
        /// </summary>
        public bool Allowed { get; set; } = true;
        public bool? IsStandard { get; set; }
        public bool? EditAfterCreate { get; set; }
        public bool? DisableInShowMode { get; set; }
        public bool? Transaction { get; set; }
        public bool? MultiSelect { get; set; }
        public string? View { get; set; }
        public string? ApplyTo { get; set; }
        public string? ApplyToClass { get; set; }
        public string? ClassName { get; set; }
        public string? ObjectSelector { get; set; }
        public string? Shortcut { get; set; }
        public object? Tag { get; set; }
        public string? Picture { get; set; }
        public string? Hint { get; set; }
        public object? Tag1 { get; set; }
        public ButtonLocation? Location { get; set; }
        public AlfaButtonType? Type { get; set; }
        public string? XmlDef { get; set; }
        public string? Parameters { get; set; }
    }
    public class AbstractClassOperationButtonFactory
    {
        /// <summary>
        /// Returns a new factory for buttonType; the other seven arguments go unchanged and in the
        /// same order to whichever constructor the case selects, so each factory receives identical
        /// context. For example, ButtonOperation.Delete yields a DeleteButtonFactory and
        /// ButtonOperation.Navigate yields a NavigateButtonFactory, both returned as
        /// ClassOperationButtonFactory.
        /// </summary>
        public static ClassOperationButtonFactory GetFactory(ButtonOperation buttonType, AlfaModelSource ms,
            string fullClassName, AlfaReference baseReference, AlfaReference cntxReference,
            string currentObject, string stereotype, string className)
        {
            // Each case constructs a fresh instance and nothing is cached, so two calls with the
            // same operation give two distinct factory objects.
            switch (buttonType)
            {
                case ButtonOperation.Create:
                    return new CreateButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.CreateAsCopy:
                    return new CreateAsCopyButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.Action:
                    return new ActionButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.Add:
                    return new AddButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.AddToClipboard:
                    return new AddToClipboardButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.Delete:
                    return new DeleteButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.Detach:
                    return new DetachButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.Edit:
                    return new EditButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.WizardCreate:
                    return new WizardCreateButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.WizardCreateAsCopy:
                    return new WizardCreateAsCopyButtonFactory(ms, fullClassName, baseReference,
                        cntxReference, currentObject, stereotype, className);
                case ButtonOperation.Workflow_Create:
                    return new WorkflowCreateButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.AEMF_TriggerEvent:
                    return new AEMFButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.ADIF_Operation:
                    return new ADIFButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.Navigate:
                    return new NavigateButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                case ButtonOperation.WizardEdit:
                    return new WizardEditButtonFactory(ms, fullClassName, baseReference, cntxReference,
                        currentObject, stereotype, className);
                // The external URL, dynamic web link and report URL variants each get their own
                // factory type, separate from the plain Navigate one.
                case ButtonOperation.NavigateToExternalUrl:
                    return new NavigateToExternalUrlButtonFactory(ms, fullClassName, baseReference,
                        cntxReference, currentObject, stereotype, className);
                case ButtonOperation.NavigateToDynamicWebLink:
                    return new NavigateToDynamicWebLinkButtonFactory(ms, fullClassName, baseReference,
                        cntxReference, currentObject, stereotype, className);
                case ButtonOperation.NavigateToReportUrl:
                    return new NavigateToReportUrlButtonFactory(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className);
                default:
                    // Any ButtonOperation value without a case here, including an integer cast to
                    // the enum, ends in an ArgumentException rather than a null factory.
                    throw new ArgumentException("Unsupported button type");
            }
        }
    }
}
