/*
 * Model types for things a chat request can point at: a class or stereotype, a concrete object,
 * and a view (aspect) of one. They share the empty IEntity base type. Constructors that take an
 * AlfaModelSource fill captions through Utilities lookups, and copy constructors duplicate fields
 * from an existing instance. The Aspect factories each fix a ViewType and a translated caption for
 * that kind of view.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
  public class IEntity
  {

  }
  public class ClassOrStereotype : IEntity
  {
    public string ClassName { get; set; }
    public string StereotypeName { get; set; }

    public string Caption { get; set; }
    public string CaptionPlural { get; set; }
    public ArtifactCreationType Type { get; set; }
    public ClassOrStereotype()
    {

    }
    /// <summary>
    /// GetObjectClassAndStereotype returns the stereotype name and passes the class name out. Both
    /// are stored before the caption lookups, which read them back from the properties. Type is not
    /// set here and keeps its default enum value.
    /// </summary>
    public ClassOrStereotype(AlfaModelSource ms, AlfaReference objRef)
    {
      string stereotypeName = Utilities.GetObjectClassAndStereotype(ms, objRef, out string className);
      ClassName = className;
      StereotypeName = stereotypeName;
      Caption = Utilities.GetClassOrStereotypeCaption(ms, ClassName, StereotypeName);
      CaptionPlural = Utilities.GetClassOrStereotypeCaptionPlural(ms, ClassName, StereotypeName);
    }
    public ClassOrStereotype(AlfaModelSource ms, string className, string stereotypeName = "")
    {
      this.ClassName = className;
      this.StereotypeName = stereotypeName;
      Caption = Utilities.GetClassOrStereotypeCaption(ms, ClassName, StereotypeName);
      CaptionPlural = Utilities.GetClassOrStereotypeCaptionPlural(ms, ClassName, StereotypeName);

    }
    public ClassOrStereotype(ClassOrStereotype cs)
    {
      this.ClassName = cs.ClassName;
      this.StereotypeName = cs.StereotypeName;
      Caption = cs.Caption;
      CaptionPlural = cs.CaptionPlural;
      Type = cs.Type;
    }

    /// <summary>
    /// Compares only the class and stereotype names, ignoring captions and Type. This overloads
    /// rather than overrides object.Equals, so collections using default equality still compare by
    /// reference.
    /// </summary>
    public bool Equals(ClassOrStereotype csToCheck)
    {
      if (this.StereotypeName == csToCheck.StereotypeName &&  this.ClassName == csToCheck.ClassName) 
      {
        return true;
      }
      return false;
    }
  }
  public class AlfaObject:IEntity
  {
    public string Caption { get; set; }
    public ClassOrStereotype ClassOrStereotype { get; set; } = new ClassOrStereotype();
    public AlfaReference Ref { get; set; } = new AlfaReference();

    public AlfaObject()
    {

    }
    /// <summary>
    /// The given ClassOrStereotype is stored as the same instance and must be non-null, because its
    /// names feed the caption lookup.
    /// </summary>
    public AlfaObject(AlfaModelSource ms, AlfaReference objRef, ClassOrStereotype classOrStereotype)
    {
      Ref = objRef;
      this.ClassOrStereotype = classOrStereotype;
      Caption = Utilities.GetObjRefImage(ms, objRef, this.ClassOrStereotype.ClassName, this.ClassOrStereotype.StereotypeName);
    }

    /// <summary>
    /// Builds new ClassOrStereotype and AlfaReference instances, so the copy does not share those
    /// objects with the source.
    /// </summary>
    public AlfaObject(AlfaObject alfaObj)
    {
      this.ClassOrStereotype = new ClassOrStereotype(alfaObj.ClassOrStereotype);
      this.Ref = new AlfaReference(alfaObj.Ref);
      this.Caption = alfaObj.Caption;
    }
  }

  public class Aspect : IEntity
  {
    //Technical name of cockpit, graphic view or report
    public string ViewName { get; set; }

    //Display name of cockpit, graphic view or report
    public string ViewCaption { get; set; }
    public AlfaReference ViewRef { get; set; } = new AlfaReference();

    //Is it a graphic view or cockpit or report? 
    public ObjectViewType ViewType { get; set; }

    public string ClassName { get; set; }
    public string StereotypeName { get; set; }

    public string ViewTypeCaption { get; set; }
    public string PresObjectName { get; set; }
    public List<string> CreateButtons { get; set; } = new List<string>();

    public Aspect()
    {

    }
    /// <summary>
    /// ViewRef is rebuilt as a new AlfaReference, but CreateButtons is assigned by reference, so
    /// both aspects share one button list.
    /// </summary>
    public Aspect(Aspect aspect)
    {
      ViewName = aspect.ViewName;
      ViewCaption = aspect.ViewCaption;
      ViewRef = new AlfaReference(aspect.ViewRef);
      ViewType = aspect.ViewType;
      ClassName = aspect.ClassName;
      StereotypeName = aspect.StereotypeName;
      ViewTypeCaption = aspect.ViewTypeCaption;
      CreateButtons = aspect.CreateButtons;
    }
    /// <summary>
    /// The view caption goes through Tr.TranslateMM, and the type caption comes from ExtensionsTr.
    /// The cockpit factory below uses Tr.TranslateMM for both captions.
    /// </summary>
    public static Aspect CreateGraphicViewAspect(string viewName, string viewCaption, AlfaReference viewRef, string className, string stereotypeName)
    {
      return new Aspect
      {
        ViewName = viewName,
        ViewCaption = Tr.TranslateMM(viewCaption),
        ViewRef = viewRef,
        ViewType = ObjectViewType.GraphicView,
        ClassName = className,
        StereotypeName = stereotypeName,
        ViewTypeCaption = Helpers.ExtensionsTr.Translate("Object View", true)
      };
    }
    public static Aspect CreateCockpitViewAspect(string viewName, string viewCaption, AlfaReference viewRef, string className, string stereotypeName)
    {
      return new Aspect
      {
        ViewName = viewName,
        ViewCaption = Tr.TranslateMM(viewCaption),
        ViewRef = viewRef,
        ViewType = ObjectViewType.Cockpit,
        ClassName = className,
        StereotypeName = stereotypeName,
        ViewTypeCaption = Tr.TranslateMM("Cockpit")
      };
    }
    public static Aspect CreateReportViewAspect(string viewName, string viewCaption, AlfaReference viewRef, string className, string stereotypeName)
    {
      return new Aspect
      {
        ViewName = viewName,
        ViewCaption = Tr.TranslateMM(viewCaption),
        ViewRef = viewRef,
        ViewType = ObjectViewType.Report,
        ClassName = className,
        StereotypeName = stereotypeName,
        ViewTypeCaption = Helpers.ExtensionsTr.Translate("Report View", true)
      };
    }
    /// <summary>
    /// No view reference is given, so ViewRef keeps the empty AlfaReference set by the property
    /// initializer.
    /// </summary>
    public static Aspect CreateWizardStepAspect(string step, string stepCaption, string className, string stereotypeName)
    {
      return new Aspect
      {
        ViewName = step,
        ViewCaption = Tr.TranslateMM(stepCaption),
        ViewType = ObjectViewType.WizardStep,
        ClassName = className,
        StereotypeName = stereotypeName,
        ViewTypeCaption = Helpers.ExtensionsTr.Translate("Wizard View", true)
      };
    }
  }
}
