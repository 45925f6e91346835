/*
 * Edits an AlfaEnum in the property grid using AlfaEnumTemplate. Successful changes are reported
 * through change flags, and the Items member is served to a collection editor as a separate list
 * that comes back as a new item array.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModelDefs;
using PrideRen;
using System.Collections;

namespace ZendeLin
{
  public class AlfaEnumDescriptor : AlfaObjDescriptor
  {
    private AlfaClassModelDesignManager mmm;
    public AlfaEnumDescriptor (IAlfaPropertyGrid aGrid, AlfaEnum anEnum, AlfaClassModelDesignManager aMmm) 
      : base (aGrid, anEnum, "Briritor Enum", "ZendeLin.AlfaEnumTemplate,ZendeLin")
    {
      mmm = aMmm;
    }
    public override bool ChangeMember(PrideRen.AlfaMemberDescriptor md, object aVal)
    {
      if (md.Name == "Name")
      {
        // The name check runs before the base applies the value.
        this.mmm.CheckEnumName ((string)aVal);
      }
      // The change flags are raised only when the base reports that the value was applied.
      if (!base.ChangeMember(md, aVal))
      {
        return false;
      }
      ms.ExpandManager.Changed = true;
      mmm.EnumChanged          = true;
      return true;
    }
    public override System.Collections.IList GetObjectsForCollectionEditor (PrideRen.AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
    {
      AlfaEnum myObject = (AlfaEnum)this.BaseObject;
      if (pd.Name == "Items")
      {
        // The editor gets a new list holding the items in their current order, so reordering that
        // list does not change Items itself.
        ArrayList arr = new ArrayList();
        for (int i = 0; i < myObject.Items.Count; i++)
        {
          arr.Add (myObject.Items[i]);
        }
        return arr;
      }
      return new ArrayList();
    }
    public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
    {
      AlfaEnum myObject = (AlfaEnum)this.BaseObject;
      if (pd.Name == "Items")
      {
        // Every returned element must be a TorlafenEnumItem, or the cast throws.
        AlfaEnumItemArray items = new AlfaEnumItemArray();
        // The returned array keeps the order the editor produced.
        for (int i = 0; i < resArray.Count; i++)
        {
          items.Add ((AlfaEnumItem)resArray[i]);
        }
        return items;
      }
      return null;
    }
  }
}
