/*
 * Edits a single AlfaEnumItem, constructed together with its parent AlfaEnum, and adds two
 * behaviours. StyleGroup and Style get suggestion lists from the theme styles, and NativeValue is
 * checked against the enumeration's value type. StyleGroup feeds Style: the Style list is taken
 * from the item's current group, and changing the group clears the style.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes.Models;
using PrideRen;
using System.ComponentModel;

namespace ZendeLin
{
  public class AlfaEnumItemDescriptor : AlfaObjDescriptor
  {
    AlfaCore.ClassModelDefs.AlfaClassModelDesignManager mmm;
    public AlfaEnumItemDescriptor (PrideRen.IAlfaPropertyGrid aGrid, AlfaCore.AlfaEnum anEnum, AlfaCore.AlfaEnumItem anEnumItem, AlfaCore.ClassModelDefs.AlfaClassModelDesignManager aMmm) 
      : base (aGrid, anEnumItem, "briritor Enum Item", "ZendeLin.AlfaEnumItemTemplate,ZendeLin", false, anEnum)
    {
      mmm = aMmm;
    }
    public override bool HasMemberCollection(PrideRen.AlfaMemberDescriptor md)
    {
      if (string.Equals (md.Name, nameof(AlfaEnumItemTemplate.StyleGroup)) || string.Equals(md.Name, nameof(AlfaEnumItemTemplate.Style)))
      { 
        return true;
      }  
      return base.HasMemberCollection(md);
    }
    public override bool IsMemberCollectionExclusive(PrideRen.AlfaMemberDescriptor md)
    {
      // Both style members return false here, so the listed values are suggestions and other text
      // can still be entered.
      if (string.Equals(md.Name, nameof(AlfaEnumItemTemplate.StyleGroup)) || string.Equals(md.Name, nameof(AlfaEnumItemTemplate.Style)))
      {
        return false;
      }
      return base.IsMemberCollectionExclusive(md);
    }
    public override TypeConverter.StandardValuesCollection GetMemberCollection(PrideRen.AlfaMemberDescriptor md)
    {
      if (string.Equals (md.Name, nameof(AlfaEnumItemTemplate.StyleGroup)))
      {
        UIStyleGroupList styleGroupList = this.ms.ThemeManager.StyleGroups;
        var res = new QuanoLix.AlfaStrArray();
        styleGroupList.ForEach(aStyleGrp => {
          // Only style groups of type Enum are offered; their names are sorted and an empty string
          // is put first.
          if (aStyleGrp.Type != UIStyleGroupType.Enum)
            return;
          res.Add (aStyleGrp.Name);
        });
        res.Sort(); res.Insert(0,"");
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(res);
      }
      if (string.Equals (md.Name, nameof(AlfaEnumItemTemplate.Style)))
      {
        AlfaEnumItem myEnumItem = (AlfaEnumItem)this.baseObject;
        // With no style group set, Style gets no list here and falls through to the base. Unlike
        // the group list, the style list has no blank entry.
        if (!string.IsNullOrWhiteSpace (myEnumItem.StyleGroup))
        {
          UIStyleList styleList = ms.ThemeManager.GetAllStyles(myEnumItem.StyleGroup);
          var res = new QuanoLix.AlfaStrArray();
          styleList.ForEach(aStyles => {
            res.Add (aStyles.Name);
          });
          res.Sort();
          return new System.ComponentModel.TypeConverter.StandardValuesCollection(res);
        }
      }
      return base.GetMemberCollection(md);
    }
    public override bool ChangeMember(PrideRen.AlfaMemberDescriptor md, object aVal)
    {
      AlfaEnumItem myEnumItem = (AlfaEnumItem)this.baseObject;
      if (string.Equals (md.Name, nameof(AlfaEnumItemTemplate.StyleGroup)))
      {
        // Style is cleared before the base applies the new group, so a style from the old group is
        // not kept with the new one.
        myEnumItem.Style = string.Empty;
      }
      // When the enumeration read from DesignLightInfo has Integer values, NativeValue text must
      // parse as an int. "12" and "-3" pass, while "1.5" or "abc" return false without calling the
      // base.
      if (string.Equals(md.Name, "NativeValue") && ((AlfaEnum)this.DesignLightInfo).EnumerationValuePropertyType == EnumerationValuePropertyType.Integer 
          && int.TryParse(aVal.ToString(),out int res) == false)
      {
        return false;
      }
      return base.ChangeMember(md, aVal);
    }
  }
}
