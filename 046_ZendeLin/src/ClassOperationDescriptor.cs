/*
 * Backs a property-grid view of one class operation: it wires a ClassOperation and its owning
 * AlfaClass into the generic object descriptor, using ClassOperationTemplate for the member
 * layout. The constructor tunes the View member from the Type_Design value held at that moment.
 * ChangeMember guards names and maps Type_Design display text back to enum member names. The three
 * collection overrides decide which members get a dropdown, whether it is restricted to its
 * values, and what it lists. The View list depends on the operation's type and source class, and
 * RelationProp on RelationClass, so every call builds a fresh list from the current state.
 */
using QuanoLix;
using AlfaCore;
using QuanoLix.Utilities;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using static PrideRen.AlfaMemberDescriptor;

namespace ZendeLin
{
  public class ClassOperationDescriptor : AlfaObjDescriptor
  {
    /// <summary>
    /// Owning class; its Operations list is searched for name clashes, and its Name filters the
    /// edit views offered for View.
    /// </summary>
    private AlfaClass   baseClass;
    /// <summary>
    /// The operation being edited, the same object handed to the base as the described object; its
    /// Type, SourceClass, ContextClass, TargetClass and RelationClass drive the dropdown contents.
    /// </summary>
    private ClassOperation classOper;

    public ClassOperationDescriptor (IAlfaPropertyGrid aGrid, AlfaClass aClass, ClassOperation aClassOper) 
      : base (aGrid, aClassOper, "Class Operation",  "ZendeLin.ClassOperationTemplate,ZendeLin")
    {
      this.baseClass = aClass;
      this.classOper = aClassOper;
      // The constructor casts both members to TorlafenObjPropDescriptor, so the template must
      // declare "Type_Design" and "View" as object properties. FindMember returning null or
      // another descriptor type fails here.
      AlfaMemberDescriptor md    = FindMember ("Type_Design");
      AlfaMemberDescriptor mDesc = FindMember ("View");
      string description = "";
      // The hint is computed once, from the Type_Design value held at construction; ChangeMember
      // in this class does not recompute it.
      switch (((AlfaObjPropDescriptor)md).Data.ToString())
      {
        case nameof(ButtonOperation.WizardEdit): description = "Select a wizard."; break;
        case nameof(ButtonOperation.Navigate)  : description = "Select a item to navigate."; break;
        default:
          description = "Provide a parameter value."; break;
      }
      ((AlfaObjPropDescriptor)mDesc).ChangeDescription (description);
      // For Navigate, View gets the view-source editor. Because HasMemberCollection returns false
      // for any member whose editor type is not None, View then shows that editor instead of a
      // dropdown.
      if (((AlfaObjPropDescriptor)md).Data.ToString() == nameof(ButtonOperation.Navigate))
      {
        FindMember ("View").MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.ViewSourceEditor;
      }
    }
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      // Renaming is rejected when another operation of the owning class already has exactly that
      // name, since == is case-sensitive. The operation itself is excluded, so re-entering its
      // current name passes. Example: with operations "Save" and "Load", renaming "Load" to "Save"
      // throws, but renaming "Load" to "Load" does not.
      if (md.Name == "Name" && this.baseClass.Operations.Find ((oper) => oper != this.classOper && oper.Name == (string)aVal) != null)
      {
        throw new AlfaException (string.Format (AlfaCore.Tr.Translate("Operation with the name {0} already exists"), (string)aVal));
      }
      // The grid hands back the display text of the chosen option. This loop maps it to the
      // ButtonOperation member whose GetDescription matches and stores that member's name instead.
      // Text that matches no description falls through and is stored unchanged.
      if (md.Name == "Type_Design")
      {
        foreach (ButtonOperation svc in EnumCommonExtensions.ToEnumerable<ButtonOperation>())
        {
          if (svc.GetDescription() == aVal as string)
          {
            return base.ChangeMember(md, svc.ToString());
          }
        }
      }
      return base.ChangeMember(md, aVal);
    }
    public override bool HasMemberCollection (AlfaMemberDescriptor md)
    {
      // A member with its own designer editor never gets a dropdown, whatever its name; this check
      // runs first, so it wins over every name test below.
      if (md.MemberAttribute.DesignEditorType != AlfaPropGridEditorTypes.None)
      {
        return false;
      }
      if (md.Name == "View")
      {
        AlfaMemberDescriptor md1 = FindMember ("Type_Design");
        // View gets a list only when the stored Type_Design text equals one of these four strings.
        // Three are description texts and the fourth is the WizardEdit member name.
        if (((AlfaObjPropDescriptor)md1).Data.ToString().Equals (ButtonOperation.ADIF_Operation.GetDescription()) ||
            ((AlfaObjPropDescriptor)md1).Data.ToString().Equals (ButtonOperation.AEMF_TriggerEvent.GetDescription()) ||
            ((AlfaObjPropDescriptor)md1).Data.ToString().Equals (ButtonOperation.Workflow_Create.GetDescription()) ||
            ((AlfaObjPropDescriptor)md1).Data.ToString().Equals (nameof(ButtonOperation.WizardEdit)))
        {
          return true;
        }
        return false;
      }
      if (md.Name == "Type_Design")
      {
        return true;
      }
      if (md.Name == "SourceClass" ||
          md.Name == "TargetClass" ||
          md.Name == "ContextClass")
      {
        return true;
      }
      if (md.Name == "RelationClass" ||
          md.Name == "RelationProp")
      {
        return true;
      }
      return base.HasMemberCollection (md);
    }
    public override bool IsMemberCollectionExclusive (AlfaMemberDescriptor md)
    {
      // Returning true restricts the member to the listed values; View is restricted only when
      // Type_Design holds one of the four strings tested below.
      if (md.Name == "Type_Design")
      {
        return true;
      }
      if (md.Name == "SourceClass" ||
          md.Name == "TargetClass" ||
          md.Name == "ContextClass")
      {
        return true;
      }
      if (md.Name == "View")
      {
        AlfaMemberDescriptor md1 = FindMember ("Type_Design");
        if (((AlfaObjPropDescriptor)md1).Data.ToString().Equals ("ADIF_Operation") ||
            ((AlfaObjPropDescriptor)md1).Data.ToString().Equals ("AEMF_TriggerEvent") ||
            ((AlfaObjPropDescriptor)md1).Data.ToString().Equals (ButtonOperation.Workflow_Create.GetDescription()) ||
            ((AlfaObjPropDescriptor)md1).Data.ToString().Equals(nameof(ButtonOperation.WizardEdit)))
        {
          return true;
        }
        return false;
      }
      if (md.Name == "RelationClass" ||
          md.Name == "RelationProp")
      {
        return true;
      }
      return base.IsMemberCollectionExclusive (md);
    }
    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "Type_Design")
      {
        // Type_Design offers ClassOperation.AvaiableOperations as given, with no sorting and no
        // blank entry.
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(AlfaCore.ClassOperation.AvaiableOperations);
      }
      if (md.Name == "SourceClass" ||
          md.Name == "TargetClass" ||
          md.Name == "ContextClass")
      {
        // Class names are sorted and get a leading empty string, which lets the user select no
        // class.
        AlfaStrArray arr = ms.GetAllClassNames(true, this.IsDesignLight, true, false);
        arr.Sort();
        arr.Insert (0, "");
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
      }
      if (md.Name == "View")
      {
        AlfaStrArray arr = new AlfaStrArray();
        // The View contents follow the operation's Type, not the Type_Design member. For a type
        // not handled here arr stays empty, so the result is just the blank entry.
        switch(classOper.Type)
        {
          case ButtonOperation.OpenView: case 
               ButtonOperation.Edit: case
               ButtonOperation.Create:
          {
            AlfaViewDefArray views = ms.ViewManager.EditViews;
            for (int i = 0; i < views.Count; i++)
            {
              AlfaViewDef viewDef = views[i];
              // Only edit views defined on the owning class or on the operation's source class are
              // offered, and context-dependent ones are skipped.
              if (viewDef.ClassName == baseClass.Name || viewDef.ClassName == classOper.SourceClass)
              {
                if (!viewDef.ContextDependent) /* filter out */ 
                {
                  arr.Add (viewDef.Name);
                }
              }
            }
          }
          break;
          case ButtonOperation.OpenReport:
          {
            foreach (var report in ms.ReportManager.Reports)
            {
              arr.Add (report.Name);
            }
          }
          break;
          case ButtonOperation.Workflow_Create:
          {
            foreach (AlfaWorkflowTemplate wf in ms.WorkflowManager.DesignTimeTemplates)
            {
              arr.Add (wf.Name);
            }
          }
          break;
          case ButtonOperation.AEMF_TriggerEvent:
            foreach (var ev in ms.EventManager.EventTemplates)
            {
              arr.Add (ev.Name);
            }
          break;
          case ButtonOperation.ADIF_Operation:
          {
            // A new scheme manager reads the schemes from the database on every call, and import
            // schemes that require import data are left out.
            ADIF_SchemeManager smm = new ADIF_SchemeManager (ms);
            smm.ReadFromDatabase();
            foreach (var sch in smm.Schemes)
            {
              ADIF_ImportScheme isch = sch as ADIF_ImportScheme;
              if (isch != null && isch.ImportDataRequired)
              {
                continue;
              }
              arr.Add (sch.Name);
            }
          }
          break;
          case ButtonOperation.WizardEdit:
          {
            AlfaViewManager viewManager = grid.ModelSource.ViewManager;
            // Wizards come from the grid's model source rather than from the view manager used for
            // edit views above; the array starts with the wizard count as its size.
            arr = new AlfaStrArray(viewManager.Wizards.Count);
            for (int i = 0; i < viewManager.Wizards.Count; i++)
            {
              arr.Add (viewManager.Wizards[i].Name);
            }
          }
          break;
        }
        // Every branch ends the same way: sorted, with an empty string at index 0.
        arr.Sort();
        arr.AddAt ("", 0);
        return new System.ComponentModel.TypeConverter.StandardValuesCollection (arr);
      }
      if (md.Name == "RelationClass")
      {
        AlfaStrArray arr = new AlfaStrArray();
        // Offers the class part (Item1 of ParseClassName) of whichever of context, source and
        // target class are set. Duplicates are removed, so if source and target parse to the same
        // class it appears once, after the blank entry.
        if (QuanoLix.Utilities.StringExtensions.IsDefined (classOper.ContextClass))
        {
          arr.Add (AlfaClass.ParseClassName (classOper.ContextClass).Item1);
        }
        if (QuanoLix.Utilities.StringExtensions.IsDefined (classOper.SourceClass))
        {
          arr.Add (AlfaClass.ParseClassName (classOper.SourceClass).Item1);
        }
        if (QuanoLix.Utilities.StringExtensions.IsDefined (classOper.TargetClass))
        {
          arr.Add (AlfaClass.ParseClassName (classOper.TargetClass).Item1);
        }
        arr.RemoveDuplications();
        arr.Sort();
        arr.Insert (0, "");
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
      }
      if (md.Name == "RelationProp")
      {
        AlfaStrArray arr = new AlfaStrArray();
        // Lists the reference and shadow properties among the relation class's global properties;
        // when no class with that name is found, only the blank entry is returned.
        AlfaClass relCd = ms.FindClassByName (classOper.RelationClass);
        if (relCd != null)
        {
          foreach (AlfaProperty prop in relCd.GlobalProperties)
          {
            if (prop.IsReference() || prop.IsShadow)
            {
              arr.Add (prop.Name);
            }
          }
        }
        arr.Sort();
        arr.AddAt ("", 0);
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
      }
      return base.GetMemberCollection (md);
    }
    public override System.Collections.IList GetObjectsForCollectionEditor (AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
    {
      // The collection editor gets an empty list, and in the next method its result is discarded
      // with null handed back.
      return new AlfaStrArray();
    }
    public override object SetObjectsFromCollectionEditor (AlfaObjPropDescriptor pd, System.Collections.IList resArray)
    {
      return null;
    }
    public override AlfaIcon GetIconForValue (string anIconName, AlfaObjPropDescriptor pd)
    {
      // The icon is looked up by name alone; pd is not used.
      return base.GetDefaultIcon (anIconName);
    }
  }
}
