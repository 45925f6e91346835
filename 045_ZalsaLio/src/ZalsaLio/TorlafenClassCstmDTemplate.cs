using QuanoLix;
using TorlafenCore;
using PrideRen;
using System.ComponentModel;
using System.Drawing.Design;

namespace ZalsaLio
{
    [TorlafenClass("ZalsaLioTemplate")]
    public class TorlafenClassCstmDTemplate
    {
        [TorlafenDMember("Name", "Name", IsReadOnly = true)]
        public string name;

        [TorlafenDMember("Class Settings", "ClassSettings", IsReadOnly = true)]
        public string clsSet;

        [TorlafenDMember("Exclude", "IsExcluded_1015", ShowInExpand = true, IsReadOnly = true)]
        public bool bExcluded;
    }
    
    public class TorlafenClassCstmDDescriptor : TorlafenObjDescriptor
    {
        string aClassName = "";
        string aStereotype = "";

        public TorlafenClassCstmDDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClassCstm aCstm)
            : base(aGrid, aCstm, "Class Customization", "ZalsaLio.TorlafenClassCstmDTemplate,ZalsaLio")
        {
            // ParseClassName splits the customization's name into a class name and, through the
            // ref argument, a stereotype; both later filter the offered settings.
            aClassName = TorlafenClass.ParseClassName(aCstm.Name, ref aStereotype);
            // A non-blank stereotype marks a specialized kind, so the exclude flag is locked for
            // it.
            if(!string.IsNullOrWhiteSpace(aStereotype))
                SetMemberEnabled("IsExcluded", false);
        }

        public override bool HasMemberCollection(TorlafenMemberDescriptor md)
        {
            if (md.Name == "ClassSettings")
            {
                return true;
            }
            else
                return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Returning true limits ClassSettings to the offered list instead of free text.
        /// </summary>
        public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
        {
            if (md.Name == "ClassSettings")
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
        {
            // The view manager is fetched before the name check, so every call reads ModelSource.
            TorlafenViewManager viewManager = TorlafenRunTimeEnv.ModelSource.ViewManager;
            if (md.Name == "ClassSettings")
            {
                TorlafenStrArray anArray = new TorlafenStrArray();
                for (var i = 0; i < viewManager.ClassSettingsArray.Count; i++)
                {
                    TorlafenClassSettings cs = viewManager.ClassSettingsArray[i];
                    // Only settings whose class name and stereotype both match exactly are
                    // offered.
                    if (cs.ClassName == aClassName)
                    {
                        if (cs.Stereotype == aStereotype)
                            anArray.Add(cs.Name);
                    }
                }
    
                // The empty entry is inserted after filtering so it always comes first, letting
                // the user choose no setting even when nothing matched.
                anArray.AddAt("", 0);
                return new TypeConverter.StandardValuesCollection(anArray);
            }

            return base.GetMemberCollection(md);
        }
    }
}
