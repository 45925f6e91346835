/*
 * Property-grid descriptors for wizard objects. Each subclass binds a check entry, a precondition,
 * an action, or one of a step's action or condition lists to a design template and overrides the
 * grid hooks it needs. The grid asks GetObjectsForCollectionEditor for a list to edit, then passes
 * the edited result to SetObjectsFromCollectionEditor, which rebuilds the typed value for the
 * named property. ChangeMember overrides validate a new value before base.ChangeMember runs, so a
 * thrown exception stops the change from being stored. Descriptors tied to a private wizard or
 * view disable every member in light design mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Edits a wizard check entry, which can belong either to a wizard or to a view. Lookups try
    /// the wizard definition first and fall back to the view definition.
    /// </summary>
    public class AlfaWizardCheckDescriptor : AlfaObjDescriptor  
	{   
        /// <summary>
        /// The owning wizard. The constructor and every lookup null-check it, so a check owned only
        /// by a view works without it.
        /// </summary>
        AlfaWizardDef wizardDef; 
        /// <summary>
        /// The owning view, consulted only when no wizard is given or the wizard's class is not
        /// found.
        /// </summary>
        AlfaViewDef viewDef; 
         
		public AlfaWizardCheckDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardCheck anObj, AlfaWizardDef aWizardDef, AlfaViewDef aViewDef) 
            : base(aGrid, anObj, "Wizard Check Entry Definition","ZendeLin.AlfaWizardCheckTemplate,ZendeLin" )
		{   
            wizardDef = aWizardDef;
            viewDef = aViewDef;

            // Privacy comes from the wizard if one is given, otherwise from the view. With
            // neither, the entry counts as not private.
            bool bPrivate = false;
            if (wizardDef != null)
                bPrivate = wizardDef.IsPrivate;
            else if(viewDef != null)
                bPrivate = viewDef.IsPrivate;  

            // In light design mode, a private owner makes every member read-only and disabled.
            // This relies on Members already being filled by the base constructor.
            if (IsDesignLight && bPrivate)
            {
                for (int i = 0; i < Members.Count; i++)
                {
                    AlfaMemberDescriptor md = (AlfaMemberDescriptor)Members[i];
                    md.IsEditable = false;
                    md.IsEnabled = false;
                }
            }
		}
        
		/// <summary>
		/// Returns the owner's assembly class, taken from the wizard first, then the view, else an
		/// empty string.
		/// </summary>
		protected override string GetAssemblyClass()	
		{
            if (wizardDef != null)
                return wizardDef.AssemblyClass;
            else if (viewDef != null)
                return viewDef.AssemblyClass;

            return "";
        }

        /// <summary>
        /// Same fallback order as GetAssemblyClass, applied to the assembly name.
        /// </summary>
        protected override string GetAssemblyName()	
		{	
            if (wizardDef != null)
                return wizardDef.AssemblyName;
            else if (viewDef != null)
                return viewDef.AssemblyName;

            return "";
        }

        /// <summary>
        /// For Sql, the stored text is handed to the SQL builder together with the queried class
        /// name and a base-class label. Every other property goes to the editor unchanged.
        /// </summary>
        public override object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)	
		{
            if (pd.Name == "Sql")
            {
                string retVal = (string)iniObject;
                string baseClass = Tr.Translate("Base Class");
                // When a master property exists, its display name replaces the translated default
                // label.
                AlfaObjPropDescriptor master = pd.GetMasterProperty();
                if (master != null)
                    baseClass = master.DisplayName;
                // The class name comes from the wizard, then the view, and is empty when neither
                // is set.
                string className = wizardDef != null ? wizardDef.ClassName : (viewDef != null ? viewDef.ClassName : "");
                return AlfaSql.GetSqlForBuilder(retVal, className, baseClass);
            }
				
			
			return iniObject; 
		}

        /// <summary>
        /// Sql and Name are validated before the base change, so a validation that throws leaves
        /// the old value in place. The result is whatever the base change returns.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)	
		{
            if (md.Name == "Sql")
            {
                AlfaSql.CheckSql(ms, (string)aVal, false);
            }
            if (md.Name == "Name")
            {
                MMDesignUtils.CheckName((string)aVal, false);
            }

            if (!base.ChangeMember(md, aVal))
                return false;

			return true;
		}
       
        /// <summary>
        /// For Property, the names already stored are pushed into attrArray as the current
        /// selection, and the returned list holds the candidates to choose from.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
            if (pd.Name == "Property")
			{
				AlfaWizardCheck wizardCheckObj = (AlfaWizardCheck)BaseObject;
				// Splits the stored comma list. For example, "A,B" adds "A" and "B" to the
				// selection.
				AlfaStrArray excluded = new AlfaStrArray(wizardCheckObj.Property, ',');
				for(int i = 0; i < excluded.Count; i++)
				{
					attrArray.Add(excluded[i]);
				}

                AlfaStrArray userCollection = new AlfaStrArray();
                // The class is looked up from the wizard first, then from the view. If neither
                // resolves, an exception is thrown and the editor gets no list.
                AlfaClass theClass = null;
                if (wizardDef != null)
                    theClass = grid.ModelSource.FindClassByName(wizardDef.ClassName);
                if (theClass == null && viewDef != null)
                    theClass = grid.ModelSource.FindClassByName(viewDef.ClassName);
                if (theClass == null)
                    throw new Exception(Tr.Translate("The class has not been found."));

                AlfaPropertyArray apa = theClass.GlobalProperties;
                for (int i = 0; i < apa.Count; i++)
                {
                    AlfaProperty tp = apa[i];
                    // In full design mode every global property is offered. Otherwise only
                    // properties with Visible visibility are offered.
                    if ((IsDesign) || (tp.Visibility == Visibility.Visible))
                        userCollection.Add(tp.Name);
                }
				
				return userCollection;
			}

			
			// Any property other than Property gets an empty candidate list.
			return new AlfaStrArray();
		}
		
        /// <summary>
        /// Joins the editor's result back into the comma list that GetObjectsForCollectionEditor
        /// splits. For example, ["A","B"] becomes "A,B", and an empty selection becomes "".
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
            if (pd.Name == "Property")
			{
				string newVal = "";

				for (int i=0; i < resArray.Count; i++)
				{	
					if (i>0)
						newVal += ",";
					newVal += (string)resArray[i];
				}
				
				return newVal;
			}
			
			// Returns null for properties this descriptor does not rebuild.
			return null;
		}

        /// <summary>
        /// Together with IsMemberCollectionExclusive, this makes Page a drop-down limited to the
        /// values from GetMemberCollection.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Page")
                return true;
            else
                return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Page")
                return true;
            else
                return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// Page choices are the names of the view's Page controls, with a blank entry first. For
        /// example, pages P1 and P2 give "", "P1", "P2". Without a view, or with no Page controls,
        /// the base list is used.
        /// </summary>
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Page" && viewDef != null)
            {
                AlfaControlDefArray controlDefs = viewDef.GetControlsByType("Page");
                if (controlDefs.Count > 0)
                {
                    AlfaStrArray listToDisplay = new AlfaStrArray(controlDefs.Count);
                    for (int i = 0; i < controlDefs.Count; i++)
                    {
                        string name = controlDefs[i].Name;
                        listToDisplay.Add(name);
                    }
                    if (listToDisplay.Count > 0)
                        listToDisplay.Insert(0, "");
                    return new StandardValuesCollection(listToDisplay);
                }
            }

            return base.GetMemberCollection(md);
        }
    }


    /// <summary>
    /// Edits a wizard precondition. Unlike the check descriptor it knows only the wizard, so the
    /// assembly lookups fall back straight to an empty string.
    /// </summary>
    public class AlfaWizardConditionDescriptor : AlfaObjDescriptor
    {
        AlfaWizardDef wizardDef;
      
        public AlfaWizardConditionDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardCondition anObj, AlfaWizardDef aWizardDef)
            : base(aGrid, anObj, "Wizard Precondition Definition", "ZendeLin.AlfaWizardConditionTemplate,ZendeLin")
        {
            wizardDef = aWizardDef;
            
            // Only the wizard decides privacy. Without one, members stay editable.
            bool bPrivate = false;
            if (wizardDef != null)
                bPrivate = wizardDef.IsPrivate;

            if (IsDesignLight && bPrivate)
            {
                for (int i = 0; i < Members.Count; i++)
                {
                    AlfaMemberDescriptor md = (AlfaMemberDescriptor)Members[i];
                    md.IsEditable = false;
                    md.IsEnabled = false;
                }
            }
        }

        protected override string GetAssemblyClass()
        {
            if (wizardDef != null)
                return wizardDef.AssemblyClass;
            return "";
        }

        protected override string GetAssemblyName()
        {
            if (wizardDef != null)
                return wizardDef.AssemblyName;
            return "";
        }

        public override object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
        {
            if (pd.Name == "Sql")
            {
                string retVal = (string)iniObject;
                string baseClass = Tr.Translate("Base Class");
                AlfaObjPropDescriptor master = pd.GetMasterProperty();
                if (master != null)
                    baseClass = master.DisplayName;
                return AlfaSql.GetSqlForBuilder(retVal, wizardDef.ClassName, baseClass);
            }
            return iniObject;
        }

        /// <summary>
        /// Uses the same order as for check entries: the Sql and Name checks run first, then the
        /// base change.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Sql")
            {
                AlfaSql.CheckSql(ms, (string)aVal, false);
            }
            if (md.Name == "Name")
            {
                MMDesignUtils.CheckName((string)aVal, false);
            }

            if (!base.ChangeMember(md, aVal))
                return false;

            return true;
        }

    }


    /// <summary>
    /// Exposes a step's PreActions list to a collection editor.
    /// </summary>
    public class AlfaWizardStepPreActionsDescriptor : AlfaObjDescriptor  
	{   
		
        public AlfaWizardStepPreActionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardStep aStep)
            : base(aGrid, aStep, "Wizard Actions", "ZendeLin.AlfaWizardStepPreActionsTemplate,ZendeLin")
		{                
        }

        /// <summary>
        /// Copies the step's pre-actions into a new ArrayList for the editor. Other properties get
        /// an empty list.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaWizardStep wizardStepObj = (AlfaWizardStep)BaseObject;

			if (pd.Name == "PreActions")
			{
				ArrayList objArray = new ArrayList();
				for (int i=0; i < wizardStepObj.PreActions.Count; i++)
				{	
					objArray.Add(wizardStepObj.PreActions[i]);
				}

				return objArray;
			}

            
			return new AlfaStrArray();
		}
		
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
            // The discarded cast still throws if BaseObject is not a wizard step.
            _ = (AlfaWizardStep)BaseObject;
			
            if (pd.Name == "PreActions")
			{
				// The rebuilt array is created with the StepEntered event type. Each edited item
				// must be a wizard action, or the cast throws.
				AlfaWizardActionArray objArray = new AlfaWizardActionArray(WizardActionEventType.StepEntered);

				for (int i=0; i < resArray.Count; i++)
				{	
					AlfaWizardAction item = (AlfaWizardAction)resArray[i];

					objArray.Add(item);
				}
				
				return objArray;
			}
			
			return null;
		}
    
    }

    /// <summary>
    /// Post-action counterpart of the pre-action descriptor. It works on PostActions and builds
    /// arrays with the StepExited event type.
    /// </summary>
    public class AlfaWizardStepPostActionsDescriptor : AlfaObjDescriptor  
	{   
        public AlfaWizardStepPostActionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardStep aStep)
            : base(aGrid, aStep, "Wizard Actions", "ZendeLin.AlfaWizardStepPostActionsTemplate,ZendeLin")
		{                
		}

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaWizardStep wizardStepObj = (AlfaWizardStep)BaseObject;
			
			if (pd.Name == "PostActions")
			{
				ArrayList objArray = new ArrayList();
				for (int i=0; i < wizardStepObj.PostActions.Count; i++)
				{	
					objArray.Add(wizardStepObj.PostActions[i]);
				}

				return objArray;
			}

            
			return new AlfaStrArray();
		}
		
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
            _ = (AlfaWizardStep)BaseObject;
			
            if (pd.Name == "PostActions")
			{
				// StepExited marks the rebuilt array as the step's exit actions.
				AlfaWizardActionArray objArray = new AlfaWizardActionArray(WizardActionEventType.StepExited);

				for (int i=0; i < resArray.Count; i++)
				{	
					AlfaWizardAction item = (AlfaWizardAction)resArray[i];

					objArray.Add(item);
				}
				
				return objArray;
			}
			
			return null;
		}
    
    }


    /// <summary>
    /// Edits one wizard action and keeps the visible members in line with its ActionType.
    /// </summary>
    public class AlfaWizardActionDescriptor : AlfaObjDescriptor  
	{   
        AlfaWizardDef wizardDef; 
        /// <summary>
        /// The edited action, read by the member-collection hooks to test its current ActionType.
        /// </summary>
        AlfaWizardAction action;
		public AlfaWizardActionDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardAction anObj, AlfaWizardDef aWizardDef) 
            : base(aGrid, anObj, "Wizard Action Definition","ZendeLin.AlfaWizardActionTemplate,ZendeLin" )
		{   
            wizardDef = aWizardDef;
            action = anObj;

            bool bPrivate = false;
            if( wizardDef != null)
              bPrivate = wizardDef.IsPrivate;
         
            if (IsDesignLight && bPrivate)
            {
                for (int i = 0; i < Members.Count; i++)
                {
                    AlfaMemberDescriptor md = (AlfaMemberDescriptor)Members[i];
                    md.IsEditable = false;
                    md.IsEnabled = false;
                }
            }
            // Applies the member visibility for the action's initial ActionType, after any
            // private-owner lock.
            EnableFields();
		}

        protected override string GetAssemblyClass()
        {

            if (wizardDef != null)
                return wizardDef.AssemblyClass;
            return "";
        }

        protected override string GetAssemblyName()
        {

            if (wizardDef != null)
                return wizardDef.AssemblyName;
            return "";
        }

        public override object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
        {
            return iniObject;
        }

		/// <summary>
		/// Rejects action types that the action's event does not allow. SQL and TriggerEvent are
		/// refused on StepEntered, and UserPrompt is refused on any event other than StepCanceled.
		/// For example, choosing UserPrompt for a StepExited action throws before the value is
		/// stored.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{ 
			AlfaWizardAction obj = (AlfaWizardAction)BaseObject; 

			if (md.Name == "ActionType" && aVal is WizardActionType)
			{
				WizardActionType type = (WizardActionType)aVal;
				if (obj.EventType == WizardActionEventType.StepEntered && type == WizardActionType.SQL)
					throw new Exception(Tr.Translate("The wizard step action of type Action On Entered Step cannot execute direct SQL statements."));
				if (obj.EventType != WizardActionEventType.StepCanceled && type == WizardActionType.UserPrompt)
					throw new Exception(Tr.Translate("User Prompt Action Type is only available for On Cancel Step Actions"));
				if (obj.EventType == WizardActionEventType.StepEntered && type == WizardActionType.TriggerEvent)
					throw new Exception(Tr.Translate("The wizard step action of type Action On Entered Step cannot trigger events."));
			}

			if (!base.ChangeMember(md, aVal))
				return false;

			// After a successful change, visibility is recomputed and the grid refreshed, so the
			// members of the new type appear at once.
			EnableFields();
			grid.Refresh();
			return true;
		}
        

        /// <summary>
        /// Derives member visibility and editor options from the current ActionType. It is called
        /// from the constructor and after every successful change.
        /// </summary>
        protected void EnableFields()
        {
            AlfaWizardAction obj = (AlfaWizardAction)BaseObject;
            AlfaMemberDescriptor prop = this.Members["Parameters"] as AlfaMemberDescriptor;
            if (prop != null)
            {
                // Parameters gets a converter only for TriggerEvent, and then its design editor is
                // switched off. In that case its value is chosen from the event list built in
                // GetMemberCollection.
                prop.MemberAttribute.HasConverter = (obj.ActionType == WizardActionType.TriggerEvent);
                if (prop.MemberAttribute.HasConverter)
                    prop.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.None;
            }
			AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, true, obj.CheckSql, "CheckSql", "CheckAlfaSql_Design", "CheckNativeSql_Design");
            // Each type shows its own members. MiddlewareService shows Statement and Parameters
            // and is the only type that enables OnExecuteAction. FileTransfer hides all five
            // members, TriggerEvent shows only Parameters, UserPrompt shows Buttons and Prompt,
            // and every other type shows Text, Statement and Parameters.
            switch (obj.ActionType)
            {
                case WizardActionType.MiddlewareService:
                    this.SetMemberVisible("Text", false);
                    this.SetMemberVisible("Buttons", false);
                    this.SetMemberVisible("Prompt", false);
                    this.SetMemberVisible("Statement", true);
                    this.SetMemberVisible("Parameters", true);
                    this.SetMethodEnabled("OnExecuteAction", true);  
                    break;
                case WizardActionType.FileTransfer:
                    this.SetMemberVisible("Text", false);
                    this.SetMemberVisible("Buttons", false);
                    this.SetMemberVisible("Prompt", false);
                    this.SetMemberVisible("Statement", false);
                    this.SetMemberVisible("Parameters", false);
                    this.SetMethodEnabled("OnExecuteAction", false);
                    break;
                case WizardActionType.TriggerEvent:
                    this.SetMemberVisible("Text", false);
                    this.SetMemberVisible("Buttons", false);
                    this.SetMemberVisible("Prompt", false);
                    this.SetMemberVisible("Statement", false);
                    this.SetMemberVisible("Parameters", true);
                    this.SetMethodEnabled("OnExecuteAction", false);
                    break;
                case WizardActionType.UserPrompt:
                    this.SetMemberVisible("Text", false);
                    this.SetMemberVisible("Buttons", true);
                    this.SetMemberVisible("Prompt", true);
                    this.SetMemberVisible("Statement", false);
                    this.SetMemberVisible("Parameters", false);
                    this.SetMethodEnabled("OnExecuteAction", false);
                    break;
                default:
                    this.SetMemberVisible("Text", true);
                    this.SetMemberVisible("Buttons", false);
                    this.SetMemberVisible("Prompt", false);
                    this.SetMemberVisible("Statement", true);
                    this.SetMemberVisible("Parameters", true);
                    this.SetMethodEnabled("OnExecuteAction", false);
                    break;
            }
        }

        /// <summary>
        /// Parameters is an exclusive drop-down only while the action triggers an event. Otherwise
        /// the base decides.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Parameters" && action.ActionType == WizardActionType.TriggerEvent)
                return true;
            else
                return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Parameters" && action.ActionType == WizardActionType.TriggerEvent)
                return true;
            else
                return base.IsMemberCollectionExclusive(md);
        }

        /// <summary>
        /// Lists event template names sorted alphabetically, with a blank entry first. A failure
        /// while reading the templates is swallowed, so the list still contains at least the blank
        /// entry.
        /// </summary>
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Parameters" && action.ActionType == WizardActionType.TriggerEvent)
            {
                List<string> s = new List<string>();
                try
                {
                    s.AddRange(ms.EventManager.EventTemplates.Select(t => t.Name));
                    s.Sort();
                }
                catch { }
                s.Insert(0, "");
                return new StandardValuesCollection(s);
            }
            return base.GetMemberCollection(md);
        }
    }


    /// <summary>
    /// Exposes a step's PreConditions to a collection editor. The base constructor also receives
    /// the owning wizard.
    /// </summary>
    public class AlfaWizardStepPreConditionsDescriptor : AlfaObjDescriptor  
	{       
        public AlfaWizardStepPreConditionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardStep aStep, AlfaWizardDef aWizard)
            : base(aGrid, aStep, "Wizard Actions", "ZendeLin.AlfaWizardStepPreConditionsTemplate,ZendeLin", true, aWizard )
		{                
		}

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaWizardStep wizardStepObj = (AlfaWizardStep)BaseObject;
			
			if (pd.Name == "PreConditions")
			{
				ArrayList objArray = new ArrayList();
				for (int i=0; i < wizardStepObj.PreConditions.Count; i++)
				{	
					objArray.Add(wizardStepObj.PreConditions[i]);
				}

				return objArray;
			}

            
			return new AlfaStrArray();
		}
		
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
            _ = (AlfaWizardStep)BaseObject;

			if (pd.Name == "PreConditions")
			{
				// Rebuilds the editor result as a condition array. Each item must be a wizard
				// condition, or the cast throws.
				AlfaWizardConditionArray objArray = new AlfaWizardConditionArray();
				for (int i=0; i < resArray.Count; i++)
				{	
					AlfaWizardCondition item = (AlfaWizardCondition)resArray[i];

					objArray.Add(item);
				}
				
				return objArray;
			}
			
			return null;
		}
    
    }
    
	/// <summary>
	/// Edits a step's post-conditions, which the step stores as CheckEntries of wizard check items.
	/// </summary>
	public class AlfaWizardStepPostConditionsDescriptor : AlfaObjDescriptor  
	{       
        public AlfaWizardStepPostConditionsDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardStep aStep, AlfaWizardDef aWizard)
            : base(aGrid, aStep, "Wizard Actions", "ZendeLin.AlfaWizardStepPostConditionsTemplate,ZendeLin", true, aWizard )
		{                
		}

        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			AlfaWizardStep wizardStepObj = (AlfaWizardStep)BaseObject;

			if (pd.Name == "CheckEntries")
			{
				ArrayList objArray = new ArrayList();
				for (int i=0; i < wizardStepObj.CheckEntries.Count; i++)
				{	
					objArray.Add(wizardStepObj.CheckEntries[i]);
				}

				return objArray;
			}

            
			return new AlfaStrArray();
		}
		
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
            _ = (AlfaWizardStep)BaseObject;
			
            if (pd.Name == "CheckEntries")
			{
				// Each edited item must be a wizard check, or the cast throws.
				AlfaWizardCheckArray objArray = new AlfaWizardCheckArray();

				for (int i=0; i < resArray.Count; i++)
				{	
					AlfaWizardCheck item = (AlfaWizardCheck)resArray[i];

					objArray.Add(item);
				}
				
				return objArray;
			}
			
			return null;
		}
    
    }
}
