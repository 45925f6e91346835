/*
 * Supplies the design-time property-grid support for a workflow step's action lists, condition
 * lists, single checks, single actions and buttons. Each small template class carries one
 * annotated member whose name, such as "ActionsOnExit", is the name that the matching descriptor
 * compares with pd.Name. Each list descriptor is built for one step and names its template through
 * a "Namespace.Type,Assembly" string. It hands the step's list to the collection editor as a new
 * ArrayList and turns the editor's result back into a typed array. Edit access in every descriptor
 * follows the owning workflow template's IsPlan flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing;
using System.Linq;
using PrideRen;
using AlfaCore;
using QuanoLix;

namespace ZendeLin
{
#region Helper classes

    /// <summary>
    /// Design template for the post-condition list of a step; its single field is shown through the
    /// "PostConditions" member that AlfaWorkflowStepPostConditionsDescriptor reads and writes.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaWorkflowStepPostConditionsTemplate
    {
        /// <summary>
        /// IsEditable = false with a CollectionEditor means the list is not typed in place; it is
        /// changed only through the collection editor and the descriptor's Get/Set pair.
        /// </summary>
        [AlfaDMember  ("Post-Conditions", "PostConditions", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence that the post-conditions defined for workflow step should be executed.")]
        public AlfaWorkflowCheckArray actions;
    }

    /// <summary>
    /// Design template for the list of actions run when a step expires, exposed as
    /// "ActionsOnExpire" for AlfaWorkflowStepExpireActionsDescriptor.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaWorkflowStepExpireActionsTemplate
    {
        [AlfaDMember("On Expire Actions", "ActionsOnExpire", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on expiring the step.")]
        public AlfaWorkflowStepActionArray actions;
    }

    /// <summary>
    /// Design template for the delegate-action list, exposed as "ActionsOnDelegate" and named by
    /// AlfaWorkflowStepDeleagetActionsDescriptor.
    /// </summary>
    public class AlfaWorkflowStepDelegateActionsTemplate
    {
        [AlfaDMember("On Delegate Actions", "ActionsOnDelegate", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on delegating the step.")]
        public AlfaWorkflowStepActionArray actions;
    }

    /// <summary>
    /// Design template for the pre-condition list, exposed as "PreConditions"; it holds
    /// AlfaWorkflowCheckArray items rather than step actions.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaWorkflowStepPreConditionsTemplate
    {
        [AlfaDMember  ("Pre-Conditions", "PreConditions", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence that the pre-conditions defined for workflow step should be executed.")]
        public AlfaWorkflowCheckArray actions;
    }

    /// <summary>
    /// Design template for the enter-action list, exposed as "ActionsOnEnter" for
    /// AlfaWorkflowStepEnterActionsDescriptor.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaWorkflowStepEnterActionsTemplate
    {
        [AlfaDMember  ("On Enter Actions", "ActionsOnEnter", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on entering the step.")]
        public AlfaWorkflowStepActionArray actions;
    }

    /// <summary>
    /// Design template for the exit-action list, exposed as "ActionsOnExit" for
    /// AlfaWorkflowStepExitActionsDescriptor.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
        public class AlfaWorkflowStepExitActionsTemplate
    {
        [AlfaDMember  ("On Exit Actions", "ActionsOnExit", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on exiting the step.")]
        public AlfaWorkflowStepActionArray actions;
    }

    /// <summary>
    /// Design template for the refuse-action list, exposed as "ActionsOnRefuse" for
    /// AlfaWorkflowStepRefuseActionsDescriptor.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaWorkflowStepRefuseActionsTemplate
    {
        [AlfaDMember("On Refuse Actions", "ActionsOnRefuse", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Specifies the sequence of actions to be executed on refusing the step.")]
        public AlfaWorkflowStepActionArray actions;
    }
#endregion

#region Descriptors

    /// <summary>
    /// Property-grid descriptor that lets the delegate actions of one step be edited as a
    /// collection, grouped under "Workflow Actions".
    /// </summary>
    public class AlfaWorkflowStepDeleagetActionsDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The last base argument is the type name of the helper template, so the grid shows the
        /// single "ActionsOnDelegate" member declared there.
        /// </summary>
        public AlfaWorkflowStepDeleagetActionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.AlfaWorkflowStepDelegateActionsTemplate,ZendeLin")
        {
            // Edit access is taken from the owning workflow template's IsPlan flag when the
            // descriptor is built; a later change to IsPlan is not picked up by this instance.
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Copies the step's delegate actions into a new ArrayList in their current order. Adding
        /// or removing entries in the editor therefore leaves the step's own collection unchanged
        /// until SetObjectsFromCollectionEditor returns a replacement.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnDelegate")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                // Example: a step with 3 delegate actions yields an ArrayList of those 3 entries
                // at indexes 0 to 2.
                for(int i = 0; i < ent.ActionsOnDelegate.Count; i++)
                    actionsArray.Add(ent.ActionsOnDelegate[i]);
                return actionsArray;
            }
            // Any other property name gets an empty list instead of null, so the editor opens with
            // no items.
            return new AlfaStrArray();
        }

        /// <summary>
        /// Builds a new typed array from the editor result, keeping its order. Every item must be a
        /// TorlafenWorkflowStepAction, or the cast throws InvalidCastException.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnDelegate")
            {
                AlfaWorkflowStepActionArray actions = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaWorkflowStepAction action = (AlfaWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            // Returns null for property names this descriptor does not handle.
            return null;
        }    
    }

    /// <summary>
    /// Exit-action descriptor; same Get/Set pattern as the delegate one, bound to the
    /// "ActionsOnExit" member and the step's ActionsOnExit list.
    /// </summary>
    public class AlfaWorkflowStepExitActionsDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Builds the grid entries from AlfaWorkflowStepExitActionsTemplate and groups them under
        /// "Workflow Actions".
        /// </summary>
        public AlfaWorkflowStepExitActionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.AlfaWorkflowStepExitActionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Returns a fresh ArrayList of the step's exit actions in order, or an empty AlfaStrArray
        /// when pd is another property.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnExit")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.ActionsOnExit.Count; i++)
                    actionsArray.Add(ent.ActionsOnExit[i]);
                return actionsArray;
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Builds a new AlfaWorkflowStepActionArray in the editor's order. Every item is cast to
        /// AlfaWorkflowStepAction, so any other type in resArray throws InvalidCastException before
        /// anything is returned.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnExit")
            {
                AlfaWorkflowStepActionArray actions = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaWorkflowStepAction action = (AlfaWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    /// <summary>
    /// Enter-action descriptor, bound to "ActionsOnEnter" and the step's ActionsOnEnter list.
    /// </summary>
    public class AlfaWorkflowStepEnterActionsDescriptor : AlfaObjDescriptor
    {
        public AlfaWorkflowStepEnterActionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.AlfaWorkflowStepEnterActionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Hands the editor a new ArrayList holding the step's enter actions in order; unmatched
        /// names get an empty AlfaStrArray.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnEnter")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.ActionsOnEnter.Count; i++)
                    actionsArray.Add(ent.ActionsOnEnter[i]);
                return actionsArray;
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Rebuilds a typed action array from the editor's result in the same order; an item of
        /// another type makes the cast throw.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnEnter")
            {
                AlfaWorkflowStepActionArray actions = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaWorkflowStepAction action = (AlfaWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    /// <summary>
    /// Expire-action descriptor, bound to "ActionsOnExpire" and the step's ActionsOnExpire list.
    /// </summary>
    public class AlfaWorkflowStepExpireActionsDescriptor : AlfaObjDescriptor
    {
        public AlfaWorkflowStepExpireActionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.AlfaWorkflowStepExpireActionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Copies the expire actions into a new list so the editor works on its own list.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnExpire")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.ActionsOnExpire.Count; i++)
                    actionsArray.Add(ent.ActionsOnExpire[i]);
                return actionsArray;
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Turns the edited list back into an AlfaWorkflowStepActionArray; null is returned for
        /// names other than "ActionsOnExpire".
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnExpire")
            {
                AlfaWorkflowStepActionArray actions = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaWorkflowStepAction action = (AlfaWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    /// <summary>
    /// Refuse-action descriptor, bound to "ActionsOnRefuse" and the step's ActionsOnRefuse list.
    /// </summary>
    public class AlfaWorkflowStepRefuseActionsDescriptor : AlfaObjDescriptor
    {    
        public AlfaWorkflowStepRefuseActionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.AlfaWorkflowStepRefuseActionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Returns the refuse actions as a new ArrayList, or an empty AlfaStrArray for any other
        /// property.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnRefuse")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.ActionsOnRefuse.Count; i++)
                    actionsArray.Add(ent.ActionsOnRefuse[i]);
                return actionsArray;
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Builds a new typed array from the editor result; an empty result gives an empty array,
        /// which differs from the null returned for unhandled names.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnRefuse")
            {
                AlfaWorkflowStepActionArray actions = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaWorkflowStepAction action = (AlfaWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    /// <summary>
    /// Condition descriptors work like the action ones, but their items are TorlafenWorkflowCheck
    /// and they are grouped under "Workflow Conditions".
    /// </summary>
    public class AlfaWorkflowStepPreConditionsDescriptor : AlfaObjDescriptor
    {
        public AlfaWorkflowStepPreConditionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Conditions", "ZendeLin.AlfaWorkflowStepPreConditionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Offers the step's pre-conditions to the editor as a new ArrayList in their stored order.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "PreConditions")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.PreConditions.Count; i++)
                    actionsArray.Add(ent.PreConditions[i]);
                return actionsArray;
            }
            return new AlfaStrArray();            
        }

        /// <summary>
        /// Casts each edited item to AlfaWorkflowCheck and collects it into a new
        /// AlfaWorkflowCheckArray in the editor's order.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if(pd.Name == "PreConditions")
            {
                AlfaWorkflowCheckArray actions = new AlfaWorkflowCheckArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaWorkflowCheck action = (AlfaWorkflowCheck)resArray[i];
                    actions.Add(action);
                }
                return actions; 
            }
            return null;
        }
    }

    /// <summary>
    /// Post-condition descriptor, identical in shape to the pre-condition one but bound to
    /// "PostConditions" and the step's PostConditions list.
    /// </summary>
    public class AlfaWorkflowStepPostConditionsDescriptor : AlfaObjDescriptor
    {
        public AlfaWorkflowStepPostConditionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Conditions", "ZendeLin.AlfaWorkflowStepPostConditionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Returns the post-conditions as a new ArrayList, or an empty AlfaStrArray for other
        /// names.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "PostConditions")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.PostConditions.Count; i++)
                    actionsArray.Add(ent.PostConditions[i]);
                return actionsArray;
            }
            return new AlfaStrArray();            
        }

        /// <summary>
        /// Rebuilds a typed check array from the edited list; a non-check item throws on the cast.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
        {
            AlfaWorkflowStepTemplate ent = (AlfaWorkflowStepTemplate)BaseObject;
            if(pd.Name == "PostConditions")
            {
                AlfaWorkflowCheckArray actions = new AlfaWorkflowCheckArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaWorkflowCheck action = (AlfaWorkflowCheck)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    /// <summary>
    /// Descriptor for editing one workflow check in the grid. It keeps the owning step so that
    /// assembly information, the start base class and edit access can be read from that step's
    /// workflow template.
    /// </summary>
    public class AlfaWorkflowCheckDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Set in the constructor and used by every override below; the descriptor depends on it
        /// being non-null.
        /// </summary>
        private AlfaWorkflowStepTemplate step;

        /// <summary>
        /// The step's workflow template is passed as the last base argument alongside the check
        /// itself.
        /// </summary>
        public AlfaWorkflowCheckDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowCheck anObj, AlfaWorkflowStepTemplate aStep) : 
            base(aGrid, anObj, "Workflow Definition", "ZendeLin.AlfaWorkflowCheckDesignTemplate,ZendeLin", false, aStep.WorkflowTemplate)
        {
            step = aStep;

            // Members and methods are both enabled or disabled by the workflow template's IsPlan
            // flag.
            SetMemberEnabled("",step.WorkflowTemplate.IsPlan);
            SetMethodEnabled("",step.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Assembly name and class come from the workflow template rather than the check, so a
        /// check uses the same code assembly as its workflow.
        /// </summary>
        protected override string GetAssemblyName()
        {
            return step.WorkflowTemplate.AssemblyName;
        }

        protected override string GetAssemblyClass()
        {
            return step.WorkflowTemplate.AssemblyClass;
        }

        /// <summary>
        /// An edit to "Sql" goes through AlfaSql.CheckSql with the session before base.ChangeMember
        /// stores the value, so storing happens only after CheckSql returns. The value is cast to
        /// string, so a non-string value throws before the check.
        /// </summary>
        override public bool  ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if(md.Name == "Sql")
            {
                string s = (string)aVal;
                AlfaSql.CheckSql(ms, s, false);
                return base.ChangeMember(md, aVal);
            } 
            else
                return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// StartBaseClass and Group get a drop-down list of values; everything else is left to the
        /// base class.
        /// </summary>
        override public bool  HasMemberCollection(AlfaMemberDescriptor md)
        {
            if(md.Name == "StartBaseClass" || md.Name == "Group")
                return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Group's list is marked non-exclusive and StartBaseClass's list exclusive, so only
        /// StartBaseClass is restricted to its listed values.
        /// </summary>
        override public bool  IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if(md.Name == "Group")
                return false;
            if(md.Name == "StartBaseClass")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// For "FirstStep" this reads baseObject as an AlfaWorkflowTemplate and offers the names
        /// from its StepTemplates.
        /// </summary>
        override public TypeConverter.StandardValuesCollection  GetMemberCollection(AlfaMemberDescriptor md)
        {
            if(md.Name == "FirstStep")
            {
                return new TypeConverter.StandardValuesCollection(((AlfaWorkflowTemplate)baseObject).StepTemplates.GetNames());
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// For "Sql" it prepares the object for the SQL builder instead of handing over the raw
        /// string; other properties get iniObject back unchanged.
        /// </summary>
        public override object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
        {
            if(pd.Name == "Sql")
            {
                string initSql = (string)iniObject;
                string sourceClass = "";
                // ParseClassName splits the workflow's StartBaseClass; the class part is returned
                // and sourceClass is filled through ref but not used further.
                string className = AlfaClass.ParseClassName(step.WorkflowTemplate.StartBaseClass, ref sourceClass);
                // The label defaults to the translated "Start Base Class" and is replaced by the
                // master property's display name when pd has one.
                string friendlyClassName = AlfaCore.Tr.Translate("Start Base Class");
                AlfaObjPropDescriptor slave = pd.GetMasterProperty();
                if(slave != null)
                    friendlyClassName = slave.DisplayName;
                return AlfaSql.GetSqlForBuilder(initSql, className, friendlyClassName);
            }
            return iniObject;
        }
    }

    /// <summary>
    /// Descriptor for one step action. It shows or hides grid members by the action's Type and
    /// locks editing unless the workflow template IsPlan.
    /// </summary>
    public class AlfaWorkflowStepActionDescriptor : AlfaObjDescriptor
    {
        private AlfaWorkflowStepTemplate step;
        /// <summary>
        /// Cached copy of IsPlan, set in the constructor; EnableMembers uses it for every member
        /// and for SetMemberEnabled and SetMethodEnabled.
        /// </summary>
        private bool  bTemplEditable = true;

        public AlfaWorkflowStepActionDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepAction anObj, AlfaWorkflowStepTemplate aStep) : base(aGrid, anObj, "Workflow Definition", "ZendeLin.AlfaWorkflowStepActionDesignTemplate,ZendeLin", false, aStep.WorkflowTemplate)
        {
            step = aStep;
            bTemplEditable = step.WorkflowTemplate.IsPlan;
            // Runs after the base constructor has filled Members, so the first display already
            // matches the action's current type.
            EnableMembers(anObj.Type);
        }

        protected override string GetAssemblyName()
        {
            return step.WorkflowTemplate.AssemblyName;
        }

        protected override string GetAssemblyClass()
        {
            return step.WorkflowTemplate.AssemblyClass;
        }

        /// <summary>
        /// Sets visibility for each member, then applies edit access and refreshes the grid. Type,
        /// Name and TechComment are always visible. Each remaining member is hidden unless its name
        /// belongs to the chosen type.
        /// </summary>
        protected void EnableMembers(AlfaWorkflowStepAction.Types aType)
        {
            for (int i = 0; i < Members.Count; i++)
            {
                AlfaMemberDescriptor md = (AlfaMemberDescriptor)Members[i];

                // Enabled state is set the same for every member, visible or hidden, so hiding
                // does not depend on edit access.
                md.IsEnabled = bTemplEditable;

                if (md.Name == "Type" ||  md.Name == "Name" || md.Name == "TechComment")
                    md.Visible = true;
                else
                {
                    md.Visible = false;
                    // Example: for Notification the grid shows Type, Name, TechComment, Sql,
                    // TextTemplate, CcSql and BccSql; an unlisted type reaches default and shows
                    // only the first three.
                    switch(aType)
                    {
                        case AlfaWorkflowStepAction.Types.TriggerWorkflow:
                            md.Visible = md.Name == "Sql" || md.Name == "WorkflowTemplate" || md.Name == "WaitForTrigerredWorkflows";
                            break;
                        case AlfaWorkflowStepAction.Types.Notification:
                            md.Visible = md.Name == "Sql" || md.Name == "TextTemplate" || md.Name == "CcSql" || md.Name == "BccSql";
                            break;
                        case AlfaWorkflowStepAction.Types.Script:
                            md.Visible = md.Name == "Statements";
                            break;
                        case AlfaWorkflowStepAction.Types.SQL:
                            md.Visible = md.Name == "Sql";
                            break;
                        case AlfaWorkflowStepAction.Types.TriggerEvent:
                            md.Visible = md.Name == "EventTemplate";
                            break;
                        default:
                            break;
                    }
                }
            }
            SetMemberEnabled("",bTemplEditable);
            SetMethodEnabled("",bTemplEditable);

            // Refresh redraws the grid so the new visibility and enabled state appear at once, for
            // instance right after the type changes.
            grid.Refresh();
        }

        /// <summary>
        /// Changing "Type" first blanks Parameters, Sql, CcSql and BccSql, so text written for the
        /// old type is not kept under the new one.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Type")
            {
                AlfaWorkflowStepAction.Types mdType = (AlfaWorkflowStepAction.Types)(aVal);
                AlfaWorkflowStepAction action = (AlfaWorkflowStepAction)baseObject;
                action.Parameters = "";
                action.Sql = "";
                action.CcSql = "";
                action.BccSql = "";
                // The new type comes from aVal, because action.Type is not updated until
                // base.ChangeMember runs on the next line.
                EnableMembers(mdType);
                return base.ChangeMember(md, aVal);
            }
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// StartBaseClass, Group, WorkflowTemplate, TextTemplate and EventTemplate each offer a
        /// drop-down list.
        /// </summary>
        public override bool  HasMemberCollection(AlfaMemberDescriptor md)
        {
            if(md.Name == "StartBaseClass" || md.Name == "Group" || md.Name == "WorkflowTemplate" || md.Name == "TextTemplate" || 
            md.Name == "EventTemplate" )
                return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// All five listed collections are non-exclusive, so a value outside the offered list can
        /// still be entered.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if(md.Name == "Group")
                return false;
            if(md.Name == "StartBaseClass")
                return false;
            if(md.Name == "WorkflowTemplate" || md.Name == "TextTemplate" || md.Name == "EventTemplate")
                return false;
            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection  GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaWorkflowStepAction action = (AlfaWorkflowStepAction)baseObject;
            // Workflow template names are queried from the "WorkflowTemplate" data through the
            // session, taken from the "Name" column and sorted before being offered.
            if(md.Name == "WorkflowTemplate")
            {
                AlfaStrArray list  = new AlfaStrArray ();
                AlfaSql sq = new AlfaSql("WorkflowTemplate", "Name");
                AlfaStrArray names = ms.GetDataSet(sq).GetColumnStrArray("Name", false);
                names.Sort();
            return new TypeConverter.StandardValuesCollection(names); 
            }
            else  if(md.Name == "TextTemplate")
            {
                // Only text templates whose Group is "WF" are offered.
                AlfaStrArray outList = new AlfaStrArray();
                AlfaViewManager vm = ms.ViewManager;
                for (int i = 0; i < vm.TextTemplates.Count; i++)
                {
                    AlfaTextTemplate tt = (AlfaTextTemplate)vm.TextTemplates[i];
                    if (tt.Group == "WF")
                        outList.Add(tt.Name);
                }
                // The blank entry is added before sorting, so Sort decides where it ends up.
                outList.AddAt("", 0);
                outList.Sort();
                return new TypeConverter.StandardValuesCollection(outList);
            }
            else if(md.Name == "EventTemplate")
            {
                AlfaStrArray res = new AlfaStrArray ();
                // Any exception while reading event templates is swallowed, so the list then holds
                // only the blank entry.
                try
                {
                    res.AddRange(ms.EventManager.EventTemplates.GetAllNames());
                }
                catch
                {}
                // Inserted after the names and not sorted afterwards, so the blank entry always
                // sits at index 0.
                res.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(res); 
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// "DynamicCode" is reported as owning its value; all other members follow the base rule.
        /// </summary>
        public override bool  OwnsValue(AlfaMemberDescriptor md)
        {
            if(md.Name == "DynamicCode")
                return true;
            return base.OwnsValue(md);
        }
   }
#endregion 

#region Button

    /// <summary>
    /// Design template for one workflow button in the grid: visibility, caption and icon.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class WorkflowButtonInfoTemplate
    {
        /// <summary>
        /// Shown as a string through a converter and not editable in place or in expanded form; per
        /// its description, 'Inherited' takes the value from the workflow template.
        /// </summary>
        [AlfaDMember("Visibility", "VisibilityAsString", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = false, HasConverter = true,  Description = "Specifies whether the button is available for the workflow step. If 'Inherited' is selected, the definition of the Visibility attribute for the workflow step is derived from the Visibility attribute of the workflow template.")]
        public string visibility;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, Description = "Specify a short caption to display on the button.")]
        public string caption;

        /// <summary>
        /// Stored as an int and edited through the IconSelector drop-down rather than typed.
        /// </summary>
        [AlfaDMember("Icon", "Picture", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.IconSelector, Description = "Specifies the image (22x22) from a preconfigured button library to display on the button.")]
        public int largePic;
    }
#endregion
}
