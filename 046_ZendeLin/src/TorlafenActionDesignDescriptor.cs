/*
 * Defines the design template and the grid descriptor for an AlfaActionDef. The descriptor keeps
 * the definition and shows the SQL or event template member depending on the action's Type. It
 * does this once at construction and again after every accepted change, then refreshes the grid.
 * It also marks the event and workflow template members as list-backed and exclusive. For the
 * event template it fills the list from the event manager's template names.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZendeLin
{
    //Torlafen Design Template
    //The template for design actions; 
    #region Template
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaActionDesignTemplate
    {
        [AlfaDMember("Technical Name", "Name", Description = "")]
        public string name;

        [AlfaDMember("Technical Comment", "TechComment",
            DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            Description = "Enter technical information regarding the action.")]
        public string comment;

        /// <summary>
        /// Appears only when the action's Type is SQL, as set by EnableFields.
        /// </summary>
        [AlfaDMember("Check via Native Query", "NativeSql_Design", IsEditable = true, Group = "Condition",
                    EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.AlfaObjRefEdit,
                    Description = "Define an native SQL query using the Briritor Query Builder.")]
        public string nativeSql;

        /// <summary>
        /// Its drop-down values come from GetMemberCollection in the descriptor.
        /// </summary>
        [AlfaDMember("Event Template", "EventTemplate_Design", HasConverter = true)] 
        public string eventTempl;

        [AlfaDMember("Workflow Template", "WorkflowTemplate_Design", HasConverter = true)]
        public string wfTempl;

        [AlfaDMember("Group", "Group", HasConverter = true)]
        public string group;

        [AlfaDMember("Type", "Type")]
        public AlfaActionDef.Types type;

        [AlfaDMember("Action State", "State",     
                    IsEditable = false, IsReadOnly = true, Description = "The object state of the action.")]
        public DefStates state;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types")]
        public Visibility visibility;

        /// <summary>
        /// Nested editor is resolved by name through IxviDexInfoTemplate.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
            Description = "Contains information about the implementation.")]
        public int techInfo;
    }

    #endregion

    public class AlfaActionDesignDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Kept typed so EnableFields can read Type directly instead of casting baseObject.
        /// </summary>
        private AlfaActionDef actionDef;


        /// <summary>
        /// The field must be assigned before EnableFields, which reads actionDef.Type.
        /// </summary>
        public AlfaActionDesignDescriptor(IAlfaPropertyGrid aGrid, AlfaActionDef aDef)
            : base(aGrid, aDef, "Wizard Action Definition", typeof(AlfaActionDesignTemplate).FullName + "," + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Assembly.GetName().Name)
        {
            this.actionDef = aDef;
            EnableFields();
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // If the base rejects the change, visibility and the grid are left untouched.
            if (!base.ChangeMember(md, aVal))
            {
                return false;
            }

            // Re-evaluating after every change means a switch, for example from SQL to Event,
            // hides NativeSql_Design and shows EventTemplate_Design at once. Refresh makes the
            // grid show that.
            EnableFields();
            this.grid.Refresh();

            return true;
        }

        protected void EnableFields()
        {
            // At most one of the three members is visible. For example, Event shows only
            // EventTemplate_Design.
            switch (actionDef.Type)
            {
                case AlfaActionDef.Types.SQL:
                    SetMemberVisible("NativeSql_Design", true);
                    SetMemberVisible("EventTemplate_Design", false);
                    SetMemberVisible("WorkflowTemplate_Design", false);
                    break;
                case AlfaActionDef.Types.Event:
                    SetMemberVisible("NativeSql_Design", false);
                    SetMemberVisible("EventTemplate_Design", true);
                    SetMemberVisible("WorkflowTemplate_Design", false);
                    break;
                // Any type other than SQL or Event hides all three members.
                default:
                    SetMemberVisible("NativeSql_Design", false);
                    SetMemberVisible("EventTemplate_Design", false);
                    SetMemberVisible("WorkflowTemplate_Design", false);
                    break;
            }
        }

        #region Member collections

        /// <summary>
        /// Both template members report a value list, and exclusivity is set the same way below.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "WorkflowTemplate_Design")
            {
                return true;
            }
            if (md.Name == "EventTemplate_Design")
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "WorkflowTemplate_Design")
            {
                return true;
            }
            if (md.Name == "EventTemplate_Design")
            {
                return true;
            }
            return base.IsMemberCollectionExclusive(md);
        }


        /// <summary>
        /// Only EventTemplate_Design builds its list here, and every other member falls through to
        /// the base.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "EventTemplate_Design")
            {
                List<string> lStrings = new List<string>();
                // Any exception while reading the event templates is swallowed, leaving a list
                // that holds only the blank entry.
                try
                {
                    lStrings.AddRange(
                        from t in ms.EventManager.EventTemplates
                        select t.Name);
                    lStrings.Sort();
                }
                catch
                {
                }
                // The blank entry is inserted after sorting, so it stays first and gives a way to
                // clear the choice.
                lStrings.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(lStrings);
            }

            return base.GetMemberCollection(md);
        }

        #endregion
    }
}
