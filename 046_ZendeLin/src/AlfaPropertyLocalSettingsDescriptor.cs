/*
 * Shows and edits an AlfaPropertyLocalSettings object for a given class and property in a property
 * grid. The template's attributed fields choose the members and their captions. The descriptor
 * keeps the class, the property and the settings object so it can check edits against them. The
 * constructor decides which members are enabled or visible, based on the property. ChangeMember
 * validates property groups and the rich-text switch before the base class applies them. Three
 * members are offered as exclusive lists whose first entry is empty.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System.ComponentModel;

namespace ZendeLin
{
  #region Attribute Set

  [AlfaClassAttribute("AlfaDesignTemplate")]
  public class AlfaPropertyLocalSettingsTemplate
  {
    [AlfaDMemberAttribute("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, 
      Description = "Enter a name for the property. This is the default caption that is displayed in the solution interface. " +
      "If no caption is defined, the value defined for the Name attribute is used.")]
    public string caption;

    [AlfaDMemberAttribute("Hint", "Hint", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, 
      Description = "Specifies the tooltip displayed for the property in the Attributes section of object views. A maximum of 600 characters is allowed." )]
    public string hint;

    /// <summary>
    /// GetMemberCollection offers an empty value, True or False for this member.
    /// </summary>
    [AlfaDMemberAttribute("Enable for Data Capture Templates", "EnableForDataCaptureTemplates_DesignTime", EditInExpand = ExpandEditModes.All, HasConverter = true)]
    public string bEnableForDataCaptureTemplates;
    [AlfaDMemberAttribute("Can Change Enable for Data Capture Templates", "CanEnableDataCaptureTemplates", ShowInExpand = false)]
    public bool bCanEnableForDataCaptureTemplates;

    [AlfaDMemberAttribute("Can Have Rich Text Content", "HasRichText_DesignTime", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true, 
      Description = "For property type Text. Specifies if the property can have a formatted content.")]
    public bool HasRichText_DesignTime;

    [AlfaDMemberAttribute("Access in User Interface", "AccessRight_DesignTime", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true, 
      Description = "Specify whether the property should be hidden in data workbenches (No Access), be visible but not editable (Read Access), or be editable (Write Access)")]
    public PropAccessRight accessRight;

    /// <summary>
    /// Arrives in ChangeMember as a comma-separated string of group names, which is checked against
    /// the model's property groups.
    /// </summary>
    [AlfaDMemberAttribute("Property Group", "Group", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg,
      Description = "Specify the property group which is intended to be shown on the attribute section of object details")]
    public AlfaStrArray group;
  }

  public class AlfaPropertyLocalSettingsDescriptor : AlfaObjDescriptor
  {
    /// <summary>
    /// The class and the property are kept for the rich-text checks in ChangeMember. The settings
    /// object supplies the class name used for the column check.
    /// </summary>
    AlfaClass alfaClass;
    AlfaProperty alfaProp;
    AlfaPropertyLocalSettings propSet;

    public AlfaPropertyLocalSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClass aClass, AlfaProperty aProp, AlfaPropertyLocalSettings propSet)
      : base(aGrid, propSet, "Briritor Class Property", "ZendeLin.AlfaPropertyLocalSettingsTemplate,ZendeLin")
    {
      alfaClass = aClass;
      alfaProp = aProp;
      this.propSet = propSet;
      // In light design mode the data capture switch is editable only when the settings allow it
      // and the property is not private.
      if (IsDesignLight)
      {
        SetMemberEnabled("EnableForDataCaptureTemplates_DesignTime", propSet.CanEnableDataCaptureTemplates && !aProp.IsPrivate);
      }
      // The rich-text member is shown or hidden by a rule on the property, whatever the design
      // mode.
      bool isRichTextVisible = AlfaPropDescriptor.IsRichTextPropertyDescriptorVisible(alfaProp);
      this.SetMemberVisible("HasRichText_DesignTime", isRichTextVisible);
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      // A string value is split at commas, and every part must name an existing property group or
      // the whole edit is rejected. Duplicates are removed after the check and the array replaces
      // the string, so "A,B,A" is stored as A and B. A value that is not a string reaches the base
      // unchanged.
      if (md.Name == "Group")
      {
        string tmpVal = aVal as string;
        if (tmpVal != null)
        {
          AlfaPropertyGroupArray propGrps = ms.ClassModelManager.PropertyGroups;
          AlfaStrArray parts = new AlfaStrArray(tmpVal, ",");
          for (int i = 0; i < parts.Count; i++)
          {
            if (propGrps.Find(p => p.Name == parts[i]) == null)
              throw new AlfaException(string.Format(Tr.Translate(AlfaError.MM_INVALID_PROPERTY_GROUP), parts[i]));
          }
          parts.RemoveDuplications();
          aVal = parts;
        }
      }

      // Only switching rich text to "True" is checked. Any other value, including the empty one,
      // passes straight through.
      if (md.Name == "HasRichText_DesignTime" && aVal is string && ((string)aVal) == "True")
      {
        // The technical name may have at most 27 characters, or 23 when the class translates
        // instance data and the property is translatable. A 25-character name therefore passes on
        // its own but fails with translation.
        int maxTechNameLength = 27;
        string msgFormatForTooLongTechName = Tr.Translate("Technical name {0} is too long for property enabled for rich text.");
        if (alfaClass.EnableInstanceTranslation && alfaProp.DataTranslation != AlfaProperty.DataTranslatableOption.None)
        {
          maxTechNameLength = maxTechNameLength - 4;
          msgFormatForTooLongTechName = Tr.Translate("Technical name {0} is too long for property enabled for data translation and rich text.");
        }

        if (alfaProp.TechName.Length > maxTechNameLength)
          throw new AlfaException(AlfaError.AE_NAME_TOO_LONG,
            String.Format(msgFormatForTooLongTechName, alfaProp.TechName) + "\r\n" + string.Format(Tr.Translate("{0} characters are allowed"), maxTechNameLength));

        // Rich text needs one extra DB column, plus one per data culture when translation applies.
        // With three data cultures that makes 4 columns.
        int numColumns = 1; // representation for rich text
        if (alfaClass.EnableInstanceTranslation && alfaProp.DataTranslation != AlfaProperty.DataTranslatableOption.None)
          numColumns = numColumns + ms.MultiCultureManager.DataCultures.Count; // representation for data translation: column for rich text for every culture
        if (propSet != null)
        {
          // This local holds the class named in the settings, not the constructor's class. If no
          // class has that name, the column check is skipped. Otherwise the edit fails when the
          // current column count plus the new columns exceeds the allowed maximum.
          AlfaClass alfaClass = ms.FindClassByName(propSet.ClassName);
          if (alfaClass != null && (alfaClass.CalculateDBColumns(ms, false) + numColumns) > AlfaClass.GetMaxNumDBColumns(ms))
            throw new AlfaException(string.Format(Tr.Translate("The number of DB columns for class {0} exceeds the number of DB columns permissible for a DB table."), alfaClass.Name));
        }
      }

      if (!base.ChangeMember(md, aVal))
        return false;
      return true;
    }

    /// <summary>
    /// Each of the three members gets a value list, and IsMemberCollectionExclusive limits input to
    /// that list.
    /// </summary>
    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "EnableForDataCaptureTemplates_DesignTime")
        return true;
      if (md.Name == "HasRichText_DesignTime")
        return true;
      if (md.Name == "AccessRight_DesignTime")
        return true;
      return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "EnableForDataCaptureTemplates_DesignTime")
        return true;
      if (md.Name == "HasRichText_DesignTime")
        return true;
      if (md.Name == "AccessRight_DesignTime")
        return true;
      return base.IsMemberCollectionExclusive(md);
    }

    /// <summary>
    /// Shared lists, built once and reused on every call, each starting with an empty entry.
    /// </summary>
    private static readonly TypeConverter.StandardValuesCollection _nullableBoolValues = new TypeConverter.StandardValuesCollection(new string[] { string.Empty, "True", "False" });
    private static readonly TypeConverter.StandardValuesCollection _nullableAccessRights = new TypeConverter.StandardValuesCollection(new string[] { string.Empty, PropAccessRight.NoAccess.ToString(), PropAccessRight.ReadAccess.ToString(), PropAccessRight.WriteAccess.ToString() });

    public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "EnableForDataCaptureTemplates_DesignTime")
      {
        // Builds a new list on every call, with the same entries as _nullableBoolValues.
        AlfaStrArray vals = new AlfaStrArray();
        vals.Add("");
        vals.Add("True");
        vals.Add("False");
        TypeConverter.StandardValuesCollection col = new TypeConverter.StandardValuesCollection(vals);
        return col;
      }
      if (md.Name == "HasRichText_DesignTime")
        return _nullableBoolValues;
      if (md.Name == "AccessRight_DesignTime")
        return _nullableAccessRights;
      return base.GetMemberCollection(md);
    }
  }
  #endregion
}
