/*
 * Checks whether the objects selected for a presentation action fit what the action's selector
 * allows, and turns a failed check into a message event. ValidateSelection first works out which
 * instances the selection will be applied to. It then checks the selection either against the
 * range rules of the queried reference property or against the selector's selectable classes. A
 * failed range check leaves its exception on the event; CreateValidationMessageEvent builds the
 * message from that exception or else from the selectable classes, and stops the event with a
 * pending Message_Show event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Exceptions;
using PrideRen.InplaceEditing;
using MibeNor;

namespace PrideRen.PresentationEventHandlers
{
    /// <summary>
    /// More encapsuated helper on SelectionValidatorService.cs
    /// </summary>
    public class SelectionValidationHelper
    {
        private readonly IUserSessionModelSourceAccessor _msAccessor;
        private readonly PropertyRangeHelper _propertyRangeHelper;

        private AlfaModelSource ms => _msAccessor.UserModelSource;

        public SelectionValidationHelper(IUserSessionModelSourceAccessor msAccessor, PropertyRangeHelper propertyRangeHelper)
        {
            _msAccessor = msAccessor;
            _propertyRangeHelper = propertyRangeHelper;
        }

        /// <summary>
        /// Adds a PresentationEvent to show a validation message
        /// </summary>
        public void CreateValidationMessageEvent(PresentationEvent e)
        {
            string message = string.Empty;
            if (e.Exception != null)
            {
                message = e.Exception.Message;
                // The exception is consumed: its message is taken and the event no longer carries
                // it.
                e.Exception = null;
            }
            else if (e.ActionInfo?.SelectorInfo?.SelectableClasses is { } selectableClasses)
            {
                var classNames = selectableClasses.ToCommaString();
                // The exact list "ALFA_IDOCUMENT" gets its own translated text; any other
                // comma-joined list is inserted into the general invalid-class message.
                message = classNames == "ALFA_IDOCUMENT"
                    ? Tr.Translate(AlfaError.Action_InvalidSelection_IDocument)
                    : string.Format(Tr.Translate(AlfaError.Action_InvalidSelection_Class), classNames);
            }
            else
            {
                // With neither an exception nor selectable classes there is nothing to report, and
                // the event is left unchanged.
                return;
            }

            e.PendingEvent = new PresentationEvent(e.Sender, PresentationEventType.Message_Show)
            {
                EventMessage = new EventMessage(message)
            };

            // The original event is halted and marked as not needing a rescan, and the message
            // event is attached as its pending event.
            e.Stop = true;
            e.NeedRescan = false;
        }

        /// <summary>
        /// Validates the selection of the event, based on event actioninfo and a passed TorlafenRefArray
        /// returns true if passed, false if not passed validation
        /// </summary>
        public bool ValidateSelection(PresentationEvent e, AlfaRefArray aSelection, IPresentationObject sender)
        {
            var instanceRefsToApplySelection = new AlfaRefArray();

            // For a view, the target is the base reference of the control whose id is the event's
            // button id, if that reference is set; other sender types leave the list empty.
            if (sender is AlfaView aView)
            {
                var control = aView.FindControlById(e.ButtonId);
                if (!AlfaReference.IsNullOrEmpty(control?.BaseReference))
                {
                    instanceRefsToApplySelection.Add(control?.BaseReference!);
                }
            }
            else if (sender is AlfaPresentationDataSet ds)
            {
                var actionInfo = e.ActionInfo;
                // For a dataset, the action's own reference is always added; extra row ids are
                // resolved through FindRowByRowID, ids with no row are dropped, and each found
                // row's reference is added.
                instanceRefsToApplySelection.Add(actionInfo.Reference!);
                if (actionInfo.AdditionalRowIdsToApplyTo?.Count > 0)
                {
                    var uiDataSet = ds.DataSet;
                    var additionalInstanceRefsToApplySelection = actionInfo.AdditionalRowIdsToApplyTo
                        .Select(rowID => uiDataSet.FindRowByRowID(rowID))
                        .WhereNotNull()
                        .Select(row => row.Reference).ToArray();
                    foreach (var instanceRef in additionalInstanceRefsToApplySelection)
                    {
                        instanceRefsToApplySelection.Add(instanceRef);
                    }
                }
            }

            return ValidateSelection(e, aSelection, instanceRefsToApplySelection!);
        }

        /// <summary>
        /// Validates the selection of the event, based on event actioninfo and a passed TorlafenRefArray
        /// returns true if passed, false if not passed validation
        /// </summary>
        public bool ValidateSelection(PresentationEvent e, AlfaRefArray aSelection, IEnumerable<AlfaReference> instanceRefsToApplySelection)
        {
            // empty selection is valid and should apply filter in all cases
            // backend is supposed to not allow applying it to full dataset
            if (aSelection.Count == 0)
            {
                return true;
            }

            var uiSelectorInfo = e.ActionInfo?.SelectorInfo;
            if (uiSelectorInfo is null)
            {
                return true;
            }

            // Only a query property of type "Property" triggers the range check; any other
            // selector is checked against its selectable classes.
            if (uiSelectorInfo.QueryProperty?.Type == "Property")
            {
                try
                {
                    ValidateByPropertyRestrictions(uiSelectorInfo.QueryProperty, aSelection, instanceRefsToApplySelection);
                }
                catch (PropertyRangeValidationException rangeEx)
                {
                    // The range exception is kept on the event so that
                    // CreateValidationMessageEvent can turn it into a message.
                    e.Exception = rangeEx;
                    return false;
                }
                return true;
            }

            return ValidateBySelectorSelectableClasses(uiSelectorInfo.SelectableClasses, aSelection);
        }

        private void ValidateByPropertyRestrictions(
            AlfaQueryProperty queryProperty,
            AlfaRefArray selection,
            IEnumerable<AlfaReference> instanceRefsToApplySelection)
        {
            // Preconditions: non-null arguments, a "Property" query type and a non-empty
            // selection; each violation throws.
            ArgumentNullException.ThrowIfNull(queryProperty, nameof(queryProperty));
            ArgumentNullException.ThrowIfNull(selection, nameof(selection));
            ArgumentNullException.ThrowIfNull(instanceRefsToApplySelection, nameof(instanceRefsToApplySelection));
            if (queryProperty.Type != "Property")
            {
                throw new ArgumentException($"{nameof(queryProperty)} must be of type {"Property"} and not {queryProperty.Type}.");
            }
            if (selection.Count == 0)
            {
                throw new ArgumentException("Selection is empty.");
            }
            var instanceRefsToApplySelectionArray = instanceRefsToApplySelection.ToArray();

            var ms = _msAccessor.UserModelSource;
            var property = queryProperty.GetProperty(ms);
            // An unknown property, or one that is not of a reference kind, is not range-checked
            // and counts as valid.
            if (property == null)
            {
                return;
            }

            var isReferenceSelection = AlfaProperty.IsRerefenceKindPropertyType(property.Type);
            if (!isReferenceSelection)
            {
                return;
            }

            // An exception thrown here propagates; ValidateSelection catches
            // PropertyRangeValidationException and reports failure.
            _propertyRangeHelper.ValidateReferenceValuesAgainstRangeDefinitions(
                selection,
                queryProperty.Name,
                instanceRefsToApplySelection
            );
        }

        private bool ValidateBySelectorSelectableClasses(AlfaStrArray selectableClasses, AlfaRefArray selection)
        {
            // The selection fails only when no reference passed and at least one failed. Example:
            // references of classes A and B with the selectable list ["A"] give one pass and one
            // fail, so the result is true. B alone gives false. Only null references or unknown
            // classes give neither, so the result is true.
            var hasPassedValidation = false;
            var hasFailedValidation = false;

            for (var i = 0; i < selection.Count; i++)
            {
                var passedValidation = false;
                var reference = (AlfaReference)selection[i]!;
                // Null or empty references, and references whose class is unknown, count as
                // neither passed nor failed.
                if (AlfaReference.IsNullOrEmpty(reference))
                {
                    continue;
                }
                var cls = ms.FindClassById(reference.ClassId);
                if (cls is null)
                {
                    continue;
                }

                for (var j = 0; j < selectableClasses.Count; j++)
                {
                    var selectableClassName = selectableClasses[j];
                    // Only the first part of the parsed name is used for the class lookup.
                    var (className, _) = AlfaClass.ParseClassName(selectableClasses[j]);
                    var allowedClass = ms.FindClassByName(className);

                    if (allowedClass != null && reference.ClassId == allowedClass.Id)
                    {
                        // An entry containing ':' also requires the reference's
                        // class-and-stereotype name to equal the entry exactly; on a mismatch the
                        // loop tries the remaining entries instead of failing.
                        if (selectableClassName.Contains(':'))
                        {
                            if (ms.Context!.GetClassAndStereotypeName(reference) != selectableClassName)
                            {
                                continue;
                            }
                            passedValidation = true;
                            break;
                        }

                        passedValidation = true;
                        break;
                    }
                }

                if (!passedValidation)
                {
                    hasFailedValidation = true;
                    continue;
                }

                hasPassedValidation = true;
            }

            if (!hasPassedValidation && hasFailedValidation)
            {
                return false;
            }

            return true;
        }
    }
}
