/*
 * Links the instances selected in the details view to a target object when the create-group or
 * add-to-group button is pressed. Both handlers read the class name, class property and group
 * property that the details view stored in the activator globals. When a class property is set,
 * each selected instance points to the target and the target points back through that property's
 * back reference. Otherwise the target is related to each instance through the group property and
 * through ConsistsOf. Errors are shown as a warning on the presentation object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// This class contains event hander methods relating to action buttons.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class AugmentedReportsDetailsObjectAction : AlfaExecutable

    {
        /// <summary>
        /// These fields are refreshed from the globals on every call, so values from an earlier
        /// action never carry over.
        /// </summary>
        string AIClassName;
        string AIClassProperties;
        string AIGroupProperty;

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AIClassName = anObject.Activator.Globals["AIClassName"] as String;
                AIClassProperties = anObject.Activator.Globals["AIClassProperties"] as String;
                AIGroupProperty = anObject.Activator.Globals["AIGroupProperty"] as String;
                // Only the CreateObjectGroup action is handled; any other action name does
                // nothing.
                if (anInfo.Name == "CreateObjectGroup")
                {
                    AlfaRefArray selection = anObject.GetSelection();
                    // An empty selection returns before any relation is written.
                    if (selection.Count == 0)
                    {
                        return;
                    }
                    for (int i = 0; i < selection.Count; i++)
                    {
                        if (!String.IsNullOrEmpty(AIClassProperties))
                        {
                            Cntx.AddRelation(selection[i], AIClassProperties, anInfo.Reference);
                            AlfaProperty anProperty = Cntx.FindProperty(AIClassName, AIClassProperties);
                            // If the back relation fails, the error is logged and the loop moves
                            // on. The forward relation already added for this instance is kept.
                            try
                            {
                                Cntx.AddRelation(anInfo.Reference, anProperty.BackReference, selection[i]);
                            }
                            catch (Exception ex)
                            {
                                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
                                continue;
                            }
                        }
                        else if (!String.IsNullOrEmpty(AIGroupProperty))
                        {
                            // A group property is used only when no class property is set. When
                            // neither is set, the selected instances are skipped without a
                            // message.
                            Cntx.AddRelation(anInfo.Reference, AIGroupProperty, selection[i]);
                            Cntx.AddRelation(anInfo.Reference, "ConsistsOf", selection[i]);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Errors outside the back-relation step end the loop early. Relations already
                // added stay in place, and the error is reported as a warning.
                anObject.ErrorState.Set(ex, AppError.Warning);
            }

        }

        /// <summary>
        /// Takes the same steps as OnCreateInstance, but for the AddObjectGroup button. It is
        /// virtual, so a subclass can replace it.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AIClassName = anObject.Activator.Globals["AIClassName"] as String;
                AIClassProperties = anObject.Activator.Globals["AIClassProperties"] as String;
                AIGroupProperty = anObject.Activator.Globals["AIGroupProperty"] as String;
                if (anInfo.Name == "AddObjectGroup")
                {
                    AlfaRefArray selection = anObject.GetSelection();
                    if (selection.Count == 0)
                    {
                        return;
                    }
                    for (int i = 0; i < selection.Count; i++)
                    {
                        // The class property is checked first. The group property is the fallback,
                        // in the same order as in OnCreateInstance.
                        if (!String.IsNullOrEmpty(AIClassProperties))
                        {
                            Cntx.AddRelation(selection[i], AIClassProperties, anInfo.Reference);
                            AlfaProperty anProperty = Cntx.FindProperty(AIClassName, AIClassProperties);
                            try
                            {
                                Cntx.AddRelation(anInfo.Reference, anProperty.BackReference, selection[i]);
                            }
                            catch (Exception ex)
                            {
                                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
                                continue;
                            }
                        }
                        else if (!String.IsNullOrEmpty(AIGroupProperty))
                        {
                            Cntx.AddRelation(anInfo.Reference, AIGroupProperty, selection[i]);
                            Cntx.AddRelation(anInfo.Reference, "ConsistsOf", selection[i]);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are reported as a warning on the presentation object and are not
                // rethrown.
                anObject.ErrorState.Set(ex, AppError.Warning);
            }
        }
    }
}
