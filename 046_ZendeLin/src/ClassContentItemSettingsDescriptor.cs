/*
 * Describes a content item inside a class content area in the property grid, and lets the designer
 * set the order of the item's properties. The Properties member is visible only when the item
 * carries ClassContentItemSettingsDesignData, because listing candidate properties needs that
 * data's class and class settings. GetObjectsForCollectionEditor builds the list the order dialog
 * opens with, and SetObjectsFromCollectionEditor turns the names it returns into property
 * settings. Both methods take CollectGroupProperties as the set of allowed names in their default
 * order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    public class ClassContentItemSettingsTemplate
    {
        [AlfaDMember("Name", "Name", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string name;

        [AlfaDMember("Caption", "Caption", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string caption;

        [AlfaDMember("Access in User Interface", "AccessRight", ShowInExpand = true,
              EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public ViewAccessRight access;

        [AlfaDMember("Properties", "Properties", DesignEditorType = AlfaPropGridEditorTypes.OrderObjectsDlg,
            Description = "Defines properties order.")]
        public AlfaStrArray props;
    }

    public class ClassContentItemSettingsDescriptor : AlfaObjDescriptor
    {
        public ClassContentItemSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, ClassContentAreaSettings caSet, ClassContentItemSettings ciSet)
            : base(aGrid, ciSet, "Content Item Configuration", "ZendeLin.ClassContentItemSettingsTemplate,ZendeLin", false, clsSet)
		{
            ClassContentItemSettingsDesignData dd = ((ClassContentItemSettings)BaseObject).DesignTimeData as ClassContentItemSettingsDesignData;
            SetMemberVisible("Properties", dd != null);
        }
        
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            ClassContentItemSettings ciSet = (ClassContentItemSettings)BaseObject;

            if (pd.Name == "Properties" && ciSet.DesignTimeData is ClassContentItemSettingsDesignData)
            {
                // The saved order is kept, names no longer in the group are dropped and new group
                // properties are appended in group order. With group [A,B,C] and saved [C,X,A]: X
                // is removed giving [C,A], then C and A leave the group list giving [B], so the
                // dialog opens with [C,A,B].
                List<string> propNames = CollectGroupProperties();
                List<string> res = ciSet.Properties.Select(p => p.Name).ToList();
                for (int i = res.Count - 1; i >= 0; i--)
                {
                    string name = res[i];
                    if (!propNames.Contains(name))
                        res.RemoveAt(i);
                }
                res.ForEach(p => propNames.Remove(p));
                res.AddRange(propNames);
                return res;
            }

            // Any other member, or an item without design data, opens the editor with an empty
            // list.
            return new AlfaStrArray(); 
        }

        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "Properties")
            {
                List<ClassContentItemPropertySettings> res = new List<ClassContentItemPropertySettings>();
                List<string> nonColNames = CollectGroupProperties();
                List<string> strArr = new List<string>();
                for (int i = 0; i < resArray.Count; i++)
                {
                    string element = (string)resArray[i];
                    strArr.Add(element);
                }

                // An order identical to the group's default order yields an empty list, so no
                // explicit order is stored. Any other order stores every name as a new settings
                // object carrying only its Name: [A,B,C] stays empty, while [B,A,C] gives three
                // entries.
                if (!nonColNames.SequenceEqual(strArr))
                {
                    for (int i = 0; i < strArr.Count; i++)
                    {
                        string propName = strArr[i];
                        ClassContentItemPropertySettings c = new ClassContentItemPropertySettings { Name = propName };
                        res.Add(c);
                    }
                }
                return res;
            }

            // Members other than Properties return null.
            return null;
        }

        private List<string> CollectGroupProperties()
        {
            ClassContentItemSettings ciSet = (ClassContentItemSettings)BaseObject;
            // Callers need the item's DesignTimeData to be ClassContentItemSettingsDesignData;
            // otherwise dd is null here.
            ClassContentItemSettingsDesignData dd = ciSet.DesignTimeData as ClassContentItemSettingsDesignData;
            var groupProperties = ms.Solution.GetGroupProperties(dd.Class, dd.ClassSettings, ciSet.GroupViewEntry);
            return groupProperties.Select(p => p.Name).ToList();
        }
    }
}
