/*
 * Declares five small templates, each wrapping one collection of a wizard step: actions on enter,
 * exit and cancel, plus post- and pre-conditions. It also declares a descriptor that carries the
 * cancel actions between an AlfaWizardStep and a collection editor. The descriptor copies the
 * step's CancelActions into a plain list for editing. From an edited list it builds a new
 * AlfaWizardActionArray tagged StepCanceled. Both directions act only when the property name
 * equals "CancelActions", the key on AlfaWizardStepCancelActionsTemplate.actions.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardStepPreActionsTemplate
  {
    public AlfaWizardStepPreActionsTemplate()
    {
    }
        [AlfaDMember("Actions On Enter Step", "PreActions", Description = "Defines an ordered list of actions.", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, IsEditable = false)]
        public QuanoLix.AlfaWizardActionArray actions;
  }

  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardStepPostActionsTemplate
  {
    public AlfaWizardStepPostActionsTemplate()
    {
    }
    [AlfaDMember("Actions On Exit Step", "PostActions", Description = "Defines an ordered list of actions.", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, IsEditable = false)]
    public QuanoLix.AlfaWizardActionArray actions;
  }

  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardStepCancelActionsTemplate
  {
    public AlfaWizardStepCancelActionsTemplate()
    {
    }
    [AlfaDMember("Actions On Cancel Step", "CancelActions", Description = "Defines an ordered list of actions.", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, IsEditable = false)]
    public QuanoLix.AlfaWizardActionArray actions;
  }

  public class AlfaWizardStepCancelActionsDescriptor : PrideRen.AlfaObjDescriptor
  {
    /// <summary>
    /// The string passed to the base names AlfaWizardStepCancelActionsTemplate in this assembly as
    /// plain text, so renaming that class means editing this text too.
    /// </summary>
    public AlfaWizardStepCancelActionsDescriptor(IAlfaPropertyGrid aGrid, QuanoLix.AlfaWizardStep aStep)
      : base(aGrid, aStep, "Wizard Actions", "ZendeLin.AlfaWizardStepCancelActionsTemplate,ZendeLin")
    { }

    public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
    {
      // The hard cast throws InvalidCastException when BaseObject is not an AlfaWizardStep. A null
      // passes the cast and fails only on the CancelActions branch.
      QuanoLix.AlfaWizardStep aStep = (QuanoLix.AlfaWizardStep)BaseObject;
      // This is a case-sensitive ordinal comparison against the template's key. Any other name
      // falls through to a new AlfaStrArray rather than null.
      if ( pd.Name == "CancelActions")
      {
         System.Collections.ArrayList resArray = new System.Collections.ArrayList();
          // Entries are copied in index order, so three cancel actions at 0, 1 and 2 give a
          // three-item ArrayList in that order. A step with none gives an empty list.
          for ( int i = 0 ; i < aStep.CancelActions.Count ; i++)
          {
            resArray.Add(aStep.CancelActions[i]);
          }
        return resArray;
      }

      return new QuanoLix.AlfaStrArray();
    }

    public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
    {
      QuanoLix.AlfaWizardStep aStep = (QuanoLix.AlfaWizardStep)BaseObject;
      if ( pd.Name == "CancelActions")
      {
        // The step's CancelActions is not edited in place; a fresh array tagged StepCanceled is
        // returned to the caller instead.
        QuanoLix.AlfaWizardActionArray actArray = new QuanoLix.AlfaWizardActionArray( QuanoLix.WizardActionEventType.StepCanceled);
        for ( int i = 0 ; i < resArray.Count ; i++)
        {
          // The cast throws InvalidCastException if the edited list holds anything other than an
          // AlfaWizardAction, and an empty list yields an empty array.
          QuanoLix.AlfaWizardAction act = (QuanoLix.AlfaWizardAction)resArray[i];
          actArray.Add(act);
        }
        return actArray;
      }

      // Unlike the get method, which returns a new array for unknown names, other property names
      // get null here.
      return null;
    }
  }

  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardStepPostConditionsTemplate
  {
    public AlfaWizardStepPostConditionsTemplate()
    {
    }
        [AlfaDMember("Post-Conditions", "CheckEntries", Description = "Define the sequence of the wizard step post-conditions.", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, IsEditable = false, EditInExpand=ExpandEditModes.ReadOnly)]
        public QuanoLix.AlfaWizardCheckArray checkEntires;
  }

  [AlfaClass("AlfaDesignTemplate")]
  public class AlfaWizardStepPreConditionsTemplate
  {
    public AlfaWizardStepPreConditionsTemplate()
    {
    }
        [AlfaDMember("Pre-Conditions", "PreConditions", Description = "Define the sequence of the wizard step pre-conditions that are checked before enter wizard step.", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, IsEditable = false, EditInExpand=ExpandEditModes.ReadOnly)]
        public QuanoLix.AlfaWizardConditionArray conditions;
  }
}
