/*
 * Supplies a property grid with the members of a class customization and the values offered for
 * its class settings. The template's attributed fields declare each shown member: a label, a
 * string key and flags. The descriptor binds a customization to that template by its
 * assembly-qualified type name. Its constructor parses the customization's name into a class name
 * and a stereotype. These later filter the class settings offered for the ClassSettings member.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.ComponentModel;
using System.Drawing.Design;

namespace AlfaDesign
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaClassCstmDTemplate
    {
        [AlfaDMember("Name", "Name", IsReadOnly = true)]
        public string name;

        [AlfaDMember("Class Settings", "ClassSettings", IsReadOnly = true)]
        public string clsSet;

        [AlfaDMember("Exclude", "IsExcluded_1015", ShowInExpand = true, IsReadOnly = true)]
        public bool bExcluded;
    }
    
    public class AlfaClassCstmDDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Filled once by the constructor and used as the match keys in GetMemberCollection.
        /// </summary>
        string aClassName = "";
        string aStereotype = "";

        public AlfaClassCstmDDescriptor(IAlfaPropertyGrid aGrid, AlfaClassCstm aCstm)
            : base(aGrid, aCstm, "Class Customization", "AlfaDesign.AlfaClassCstmDTemplate,AlfaDesign")
        {
            aClassName = AlfaClass.ParseClassName(aCstm.Name, ref aStereotype);
            // A stereotype that is null, empty or only whitespace counts as none, so the exclude
            // member stays enabled.
            if(!string.IsNullOrWhiteSpace(aStereotype))
                SetMemberEnabled("IsExcluded_1015", false);
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // Only ClassSettings reports a choice list here; every other member defers to the base
            // descriptor.
            if (md.Name == "ClassSettings")
            {
                return true;
            }
            else
                return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassSettings")
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaViewManager viewManager = AlfaRunTimeEnv.ModelSource.ViewManager;
            if (md.Name == "ClassSettings")
            {
                AlfaStrArray anArray = new AlfaStrArray();
                for (var i = 0; i < viewManager.ClassSettingsArray.Count; i++)
                {
                    AlfaClassSettings cs = viewManager.ClassSettingsArray[i];
                    // An entry is offered only when both its class name and its stereotype equal
                    // the parsed ones, so settings for the same class under another stereotype are
                    // skipped.
                    if (cs.ClassName == aClassName)
                    {
                        if (cs.Stereotype == aStereotype)
                            anArray.Add(cs.Name);
                    }
                }
    
                // The blank choice is inserted at index 0 after filtering, so the list always
                // starts with it, even when no entry matched.
                anArray.AddAt("", 0);
                return new TypeConverter.StandardValuesCollection(anArray);
            }

            return base.GetMemberCollection(md);
        }
    }
}
