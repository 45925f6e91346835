using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing;
using System.Windows.Forms.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using PrideRen;
using TorlafenCore;
using QuanoLix;

namespace ZendeLin
{
#region Helper classes

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenWorkflowStepPostConditionsTemplate
    {
        [TorlafenDMember  ("Post-Conditions", "PostConditions", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.cedCollExpand, Description = "Specifies the sequence that the post-conditions defined for workflow step should be executed.")]
        public TorlafenWorkflowCheckArray actions;
    }

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenWorkflowStepExpireActionsTemplate
    {
        [TorlafenDMember("On Expire Actions", "ActionsOnExpire", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.cedCollExpand, Description = "Specifies the sequence of actions to be executed on expiring the step.")]
        public TorlafenWorkflowStepActionArray actions;
    }

    public class TorlafenWorkflowStepDelegateActionsTemplate
    {
        [TorlafenDMember("On Delegate Actions", "ActionsOnDelegate", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.cedCollExpand, Description = "Specifies the sequence of actions to be executed on delegating the step.")]
        public TorlafenWorkflowStepActionArray actions;
    }

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenWorkflowStepPreConditionsTemplate
    {
        [TorlafenDMember  ("Pre-Conditions", "PreConditions", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.cedCollExpand, Description = "Specifies the sequence that the pre-conditions defined for workflow step should be executed.")]
        public TorlafenWorkflowCheckArray actions;
    }

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenWorkflowStepEnterActionsTemplate
    {
        [TorlafenDMember  ("On Enter Actions", "ActionsOnEnter", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.cedCollExpand, Description = "Specifies the sequence of actions to be executed on entering the step.")]
        public TorlafenWorkflowStepActionArray actions;
    }

    [TorlafenClass("TorlafenDesignTemplate")]
        public class TorlafenWorkflowStepExitActionsTemplate
    {
        [TorlafenDMember  ("On Exit Actions", "ActionsOnExit", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.cedCollExpand, Description = "Specifies the sequence of actions to be executed on exiting the step.")]
        public TorlafenWorkflowStepActionArray actions;
    }

    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenWorkflowStepRefuseActionsTemplate
    {
        [TorlafenDMember("On Refuse Actions", "ActionsOnRefuse", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.cedCollExpand, Description = "Specifies the sequence of actions to be executed on refusing the step.")]
        public TorlafenWorkflowStepActionArray actions;
    }
#endregion

#region Descriptors

    /// <summary>
    /// Delegate actions editor for one step. The type name passed to the base is
    /// "namespace.class,assembly", so renaming the template class or its namespace breaks the
    /// lookup. The other step descriptors below follow the same pattern.
    /// </summary>
    public class TorlafenWorkflowStepDeleagetActionsDescriptor : TorlafenObjDescriptor
    {
        public TorlafenWorkflowStepDeleagetActionsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.TorlafenWorkflowStepDelegateActionsTemplate,ZendeLin")
        {
            // Whether the step can be edited follows the IsPlan flag of the step's workflow
            // template. With IsPlan false, the collection is shown but stays read-only.
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Hands the editor a fresh ArrayList that holds the same action objects. Adding or
        /// removing items in the editor then leaves the step's own collection alone until the
        /// result is set back.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnDelegate")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for(int i = 0; i < ent.ActionsOnDelegate.Count; i++)
                    actionsArray.Add(ent.ActionsOnDelegate[i]);
                return actionsArray;
            }
            // Any other property name gets an empty list rather than null, so the editor always
            // has something to enumerate.
            return new TorlafenStrArray();
        }

        /// <summary>
        /// Builds a new typed array from the editor result, keeping its order. Every item must be a
        /// TorlafenWorkflowStepAction, or the cast throws InvalidCastException.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList resArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnDelegate")
            {
                TorlafenWorkflowStepActionArray actions = new TorlafenWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    TorlafenWorkflowStepAction action = (TorlafenWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            // Null is returned for property names this descriptor does not handle.
            return null;
        }    
    }

    public class TorlafenWorkflowStepExitActionsDescriptor : TorlafenObjDescriptor
    {
        public TorlafenWorkflowStepExitActionsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.TorlafenWorkflowStepExitActionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnExit")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.ActionsOnExit.Count; i++)
                    actionsArray.Add(ent.ActionsOnExit[i]);
                return actionsArray;
            }
            return new TorlafenStrArray();
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList resArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnExit")
            {
                TorlafenWorkflowStepActionArray actions = new TorlafenWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    TorlafenWorkflowStepAction action = (TorlafenWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    /// <summary>
    /// Same pattern as the delegate descriptor, bound to the step's ActionsOnEnter.
    /// </summary>
    public class TorlafenWorkflowStepEnterActionsDescriptor : TorlafenObjDescriptor
    {
        public TorlafenWorkflowStepEnterActionsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.TorlafenWorkflowStepEnterActionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnEnter")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.ActionsOnEnter.Count; i++)
                    actionsArray.Add(ent.ActionsOnEnter[i]);
                return actionsArray;
            }
            return new TorlafenStrArray();
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList resArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnEnter")
            {
                TorlafenWorkflowStepActionArray actions = new TorlafenWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    TorlafenWorkflowStepAction action = (TorlafenWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    public class TorlafenWorkflowStepExpireActionsDescriptor : TorlafenObjDescriptor
    {
        public TorlafenWorkflowStepExpireActionsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.TorlafenWorkflowStepExpireActionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnExpire")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.ActionsOnExpire.Count; i++)
                    actionsArray.Add(ent.ActionsOnExpire[i]);
                return actionsArray;
            }
            return new TorlafenStrArray();
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList resArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnExpire")
            {
                TorlafenWorkflowStepActionArray actions = new TorlafenWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    TorlafenWorkflowStepAction action = (TorlafenWorkflowStepAction)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    public class TorlafenWorkflowStepRefuseActionsDescriptor : TorlafenObjDescriptor
    {    
        public TorlafenWorkflowStepRefuseActionsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Actions", "ZendeLin.TorlafenWorkflowStepRefuseActionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if (pd.Name == "ActionsOnRefuse")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.ActionsOnRefuse.Count; i++)
                    actionsArray.Add(ent.ActionsOnRefuse[i]);
                return actionsArray;
            }
            return new TorlafenStrArray();
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList resArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if(pd.Name == "ActionsOnRefuse")
            {
                TorlafenWorkflowStepActionArray actions = new TorlafenWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    TorlafenWorkflowStepAction action = (TorlafenWorkflowStepAction)resArray[i];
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
    public class TorlafenWorkflowStepPreConditionsDescriptor : TorlafenObjDescriptor
    {
        public TorlafenWorkflowStepPreConditionsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Conditions", "ZendeLin.TorlafenWorkflowStepPreConditionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if (pd.Name == "PreConditions")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.PreConditions.Count; i++)
                    actionsArray.Add(ent.PreConditions[i]);
                return actionsArray;
            }
            return new TorlafenStrArray();            
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList resArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if(pd.Name == "PreConditions")
            {
                TorlafenWorkflowCheckArray actions = new TorlafenWorkflowCheckArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    // A non-check item in the editor result makes this cast throw.
                    TorlafenWorkflowCheck action = (TorlafenWorkflowCheck)resArray[i];
                    actions.Add(action);
                }
                return actions; 
            }
            return null;
        }
    }

    public class TorlafenWorkflowStepPostConditionsDescriptor : TorlafenObjDescriptor
    {
        public TorlafenWorkflowStepPostConditionsDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowStepTemplate aStep) : base(aGrid, aStep, "Workflow Conditions", "ZendeLin.TorlafenWorkflowStepPostConditionsTemplate,ZendeLin")
        {
            SetMemberEnabled("",aStep.WorkflowTemplate.IsPlan);
        }

        public override System.Collections.IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList attrArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if (pd.Name == "PostConditions")
            {
                System.Collections.ArrayList actionsArray = new System.Collections.ArrayList();
                for (int i = 0; i < ent.PostConditions.Count; i++)
                    actionsArray.Add(ent.PostConditions[i]);
                return actionsArray;
            }
            return new TorlafenStrArray();            
        }

        public override object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, System.Collections.IList resArray)
        {
            TorlafenWorkflowStepTemplate ent = (TorlafenWorkflowStepTemplate)BaseObject;
            if(pd.Name == "PostConditions")
            {
                TorlafenWorkflowCheckArray actions = new TorlafenWorkflowCheckArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    TorlafenWorkflowCheck action = (TorlafenWorkflowCheck)resArray[i];
                    actions.Add(action);
                }
                return actions;
            }
            return null;
        }
    }

    /// <summary>
    /// Editor for a single pre- or post-condition. The workflow template is passed to the base as
    /// the context object, and both members and methods are locked unless the template IsPlan.
    /// </summary>
    public class TorlafenWorkflowCheckDescriptor : TorlafenObjDescriptor
    {
        private TorlafenWorkflowStepTemplate step;

        public TorlafenWorkflowCheckDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowCheck anObj, TorlafenWorkflowStepTemplate aStep) : 
            base(aGrid, anObj, "Workflow Definition", "ZendeLin.TorlafenWorkflowCheckDesignTemplate,ZendeLin", false, aStep.WorkflowTemplate)
        {
            step = aStep;

            SetMemberEnabled("",step.WorkflowTemplate.IsPlan);
            SetMethodEnabled("",step.WorkflowTemplate.IsPlan);
        }

        /// <summary>
        /// Assembly name and class come from the owning workflow template, not from the check
        /// itself.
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
        /// SQL is checked before the base stores it. If CheckSql throws, base.ChangeMember is never
        /// reached and the old value stays.
        /// </summary>
        override public bool  ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            if(md.Name == "Sql")
            {
                string s = (string)aVal;
                TorlafenSql.CheckSql(ms, s, false);
                return base.ChangeMember(md, aVal);
            } 
            else
                return base.ChangeMember(md, aVal);
        }

        override public bool  HasMemberCollection(TorlafenMemberDescriptor md)
        {
            // StartBaseClass and Group both offer a choice list.
            if(md.Name == "StartBaseClass" || md.Name == "Group")
                return true;
            return base.HasMemberCollection(md);
        }

        override public bool  IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            // Group accepts free text as well as the listed values.
            if(md.Name == "Group")
                return false;
            // StartBaseClass accepts only values from its list.
            if(md.Name == "StartBaseClass")
                return true;
            return base.IsMemberCollectionExclusive(md);
        }

        override public TypeConverter.StandardValuesCollection  GetMemberCollection(TorlafenMemberDescriptor md)
        {
            if(md.Name == "FirstStep")
            {
                return new TypeConverter.StandardValuesCollection(((TorlafenWorkflowTemplate)baseObject).StepTemplates.GetNames());
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Only Sql gets special handling; every other property is passed through unchanged.
        /// </summary>
        public override object GetObjectForEditor(TorlafenObjPropDescriptor pd, object iniObject)
        {
            if(pd.Name == "Sql")
            {
                string initSql = (string)iniObject;
                string sourceClass = "";
                // The SQL builder is bound to the class parsed out of the workflow template's
                // StartBaseClass.
                string className = TorlafenClass.ParseClassName(step.WorkflowTemplate.StartBaseClass, ref sourceClass);
                string friendlyClassName = TorlafenCore.Tr.Translate("Start Base Class");
                // When the property has a master property, the builder shows that property's
                // display name. Otherwise it shows the translated "Start Base Class".
                TorlafenObjPropDescriptor slave = pd.GetMasterProperty();
                if(slave != null)
                    friendlyClassName = slave.DisplayName;
                return TorlafenSql.GetSqlForBuilder(initSql, className, friendlyClassName);
            }
            return iniObject;
        }
    }

    /// <summary>
    /// Editor for one step action. Which members are shown depends on the action Type, and all
    /// editing is gated by the workflow template's IsPlan flag.
    /// </summary>
    public class TorlafenWorkflowStepActionDescriptor : TorlafenObjDescriptor
    {
        private TorlafenWorkflowStepTemplate step;
        /// <summary>
        /// Cached in the constructor before EnableMembers runs, because EnableMembers reads it.
        /// </summary>
        private bool  bTemplEditable = true;

        public TorlafenWorkflowStepActionDescriptor(ITorlafenPropertyGrid aGrid, TorlafenWorkflowStepAction anObj, TorlafenWorkflowStepTemplate aStep) : base(aGrid, anObj, "Workflow Definition", "ZendeLin.TorlafenWorkflowStepActionDesignTemplate,ZendeLin", false, aStep.WorkflowTemplate)
        {
            step = aStep;
            bTemplEditable = step.WorkflowTemplate.IsPlan;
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
        /// Sets visibility per member for the given action type, then re-applies the enabled state
        /// and redraws the grid. It runs on construction and on every Type change.
        /// </summary>
        protected void EnableMembers(TorlafenWorkflowStepAction.Types aType)
        {
            for (int i = 0; i < Members.Count; i++)
            {
                TorlafenMemberDescriptor md = (TorlafenMemberDescriptor)Members[i];

                // Enabled state is the same for every member; only visibility varies by type.
                md.IsEnabled = bTemplEditable;

                // Type, Name and TechComment stay visible for every type, so the user can always
                // switch the type back.
                if (md.Name == "Type" ||  md.Name == "Name" || md.Name == "TechComment")
                    md.Visible = true;
                else
                {
                    // Hidden by default. A type not listed in the switch shows only the three
                    // common members.
                    md.Visible = false;
                    switch(aType)
                    {
                        case TorlafenWorkflowStepAction.Types.actTrigerWorkflow:
                            // Example: a trigger-workflow action shows Type, Name, TechComment,
                            // Sql, WorkflowTemplate and WaitForTrigerredWorkflows, six rows in
                            // all.
                            md.Visible = md.Name == "Sql" || md.Name == "WorkflowTemplate" || md.Name == "WaitForTrigerredWorkflows";
                            break;
                        case TorlafenWorkflowStepAction.Types.actSendMessage:
                            md.Visible = md.Name == "Sql" || md.Name == "TextTemplate" || md.Name == "CcSql" || md.Name == "BccSql";
                            break;
                        case TorlafenWorkflowStepAction.Types.actExecScript:
                            md.Visible = md.Name == "Statements";
                            break;
                        case TorlafenWorkflowStepAction.Types.actBlockAndExecSql:
                            md.Visible = md.Name == "Sql";
                            break;
                        case TorlafenWorkflowStepAction.Types.actTriggerEvent:
                            md.Visible = md.Name == "EventTemplate";
                            break;
                        default:
                            break;
                    }
                }
            }
            SetMemberEnabled("",bTemplEditable);
            SetMethodEnabled("",bTemplEditable);

            // Without the refresh, the grid keeps showing the old set of rows after a type change.
            grid.Refresh();
        }

        public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
        {
            // A new type clears the SQL and parameter fields before the base stores the type, so
            // no stale value from the old type stays in a hidden member.
            if (md.Name == "Type")
            {
                TorlafenWorkflowStepAction.Types mdType = (TorlafenWorkflowStepAction.Types)(aVal);
                TorlafenWorkflowStepAction action = (TorlafenWorkflowStepAction)baseObject;
                action.Parameters = "";
                action.Sql = "";
                action.CcSql = "";
                action.BccSql = "";
                // Visibility is switched before the base applies the new value.
                EnableMembers(mdType);
                return base.ChangeMember(md, aVal);
            }
            return base.ChangeMember(md, aVal);
        }

        public override bool  HasMemberCollection(TorlafenMemberDescriptor md)
        {
            // These five members get a drop-down list.
            if(md.Name == "StartBaseClass" || md.Name == "Group" || md.Name == "WorkflowTemplate" || md.Name == "TextTemplate" || 
            md.Name == "EventTemplate" )
                return true;
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if(md.Name == "Group")
                return false;
            if(md.Name == "StartBaseClass")
                return false;
            // All lists on an action allow free text, so a name not yet in the list can still be
            // typed.
            if(md.Name == "WorkflowTemplate" || md.Name == "TextTemplate" || md.Name == "EventTemplate")
                return false;
            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection  GetMemberCollection(TorlafenMemberDescriptor md)
        {
            TorlafenWorkflowStepAction action = (TorlafenWorkflowStepAction)baseObject;
            // Workflow names are read from the WorkflowTemplate data through ms and sorted. This
            // list has no blank entry, unlike the text and event template lists.
            if(md.Name == "WorkflowTemplate")
            {
                TorlafenStrArray list  = new TorlafenStrArray ();
                TorlafenSql sq = new TorlafenSql("WorkflowTemplate", "Name");
                TorlafenStrArray names = ms.GetDataSet(sq).GetColumnStrArray("Name", false);
                names.Sort();
            return new TypeConverter.StandardValuesCollection(names); 
            }
            else  if(md.Name == "TextTemplate")
            {
                TorlafenStrArray outList = new TorlafenStrArray();
                TorlafenViewManager vm = ms.ViewManager;
                for (int i = 0; i < vm.TextTemplates.Count; i++)
                {
                    TorlafenTextTemplate tt = (TorlafenTextTemplate)vm.TextTemplates[i];
                    // Only text templates in group "WF" are offered.
                    if (tt.Group == "WF")
                        outList.Add(tt.Name);
                }
                // A blank entry lets the user clear the value. It is added before Sort, so its
                // final place depends on how Sort orders the empty string.
                outList.AddAt("", 0);
                outList.Sort();
                return new TypeConverter.StandardValuesCollection(outList);
            }
            else if(md.Name == "EventTemplate")
            {
                TorlafenStrArray res = new TorlafenStrArray ();
                // Any failure reading event templates is swallowed, so the list still opens with
                // just the blank entry.
                try
                {
                    res.AddRange(ms.EventManager.EventTemplates.GetAllNames());
                }
                catch
                {}
                // Blank stays first here because it is inserted after the names are added and no
                // sort follows.
                res.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(res); 
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// DynamicCode's value is owned by this descriptor rather than handled by the base.
        /// </summary>
        public override bool  OwnsValue(TorlafenMemberDescriptor md)
        {
            if(md.Name == "DynamicCode")
                return true;
            return base.OwnsValue(md);
        }
   }
#endregion 

#region Button

    /// <summary>
    /// Design template for a workflow button shown in the grid.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class WorkflowButtonInfoTemplate
    {
        /// <summary>
        /// Not typed directly; the value is chosen through its converter. "Inherited" takes the
        /// setting from the workflow template.
        /// </summary>
        [TorlafenDMember("Visibility", "VisibilityAsString", EditInExpand = ExpandEditModes.Wide, IsEditable = false, HasConverter = true,  Description = "Specifies whether the button is available for the workflow step. If 'Inherited' is selected, the definition of the Visibility attribute for the workflow step is derived from the Visibility attribute of the workflow template.")]
        public string visibility;

        [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.Wide, Description = "Specify a short caption to display on the button.")]
        public string caption;

        /// <summary>
        /// Stored as an int index into the picture list, edited with a drop-down.
        /// </summary>
        [TorlafenDMember("Icon", "Picture", EditInExpand = ExpandEditModes.Wide, IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = TorlafenPropGridEditorTypes.cedPicList, Description = "Specifies the image (22x22) from a preconfigured button library to display on the button.")]
        public int largePic;
    }
#endregion
}
