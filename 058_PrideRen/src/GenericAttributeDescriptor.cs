/*
 * Presents one GenericAttribute as a member of an owner descriptor. The constructor builds the
 * member's AlfaDMemberAttribute: it sets the group and, for three attribute types, the converter,
 * edit and picture settings, then takes the category from that group. Values are read and written
 * through the owner's GenericAttributeContainer when the owner's BaseObject is one, and through
 * the attribute itself otherwise. SetValue passes changes through the owner's ChangeMember and
 * change event.
 */
using System;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class GenericAttributeDescriptor : AlfaMemberDescriptor
    {
        private GenericAttribute attr;

        public GenericAttributeDescriptor(IAlfaObjDescriptor anOwner, string anId, string aGetter, GenericAttribute anAttr)
            : base(anOwner, anId, aGetter)
        {
            attr = anAttr;
            // Must run before the next line, which reads the group from the attribute it creates.
            CreateMemberAttribute();
            category = attribute.Group;
        }

        protected void CreateMemberAttribute()
        {
            attribute = new AlfaDMemberAttribute(attr.Name, attr.TechName);
            // A blank group and the literal "Common" both become the translated "Common", so both
            // end up in one category.
            attribute.Group = !String.IsNullOrWhiteSpace(attr.Group) && attr.Group != "Common"? attr.Group :  Tr.Translate("Common");
            // Types not listed keep the defaults of TorlafenDMemberAttribute.
            switch (attr.Type)
            {
                case AttributeType.text_html:
                case AttributeType.dictionary:
                    attribute.HasConverter = true;
                    attribute.IsEditable = false;
                    break;

                case AttributeType.text_red:
                    attribute.HasConverter = true;
                    attribute.IsEditable = true;

                    attribute.HasPicture = true;
                    attribute.EditStyle = "DropDown";
                    attribute.DesignEditorType = AlfaPropGridEditorTypes.etDropDownList;

                    break;
            }
        }

        /// <summary>
        /// The component argument is not used; the owner's BaseObject decides where the value comes
        /// from.
        /// </summary>
        public override object GetValue(object component)
        {
            if (owner.BaseObject is GenericAttributeContainer) return (owner.BaseObject as GenericAttributeContainer).GetValue(attr);
            return attr.GetValue();
        }

        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// An equal value returns without any call. Otherwise the owner's ChangeMember decides: on
        /// success the change event fires with the old and new values, and on refusal a
        /// PrideRenException with a translated message is thrown.
        /// </summary>
        public override void SetValue(object component, object aVal)
        {
            object oldVal = GetValue(component);
            if (oldVal.Equals(aVal)) return;
            if (owner.ChangeMember(this, aVal))
            {
                owner.CallOnMemberChangeEvent(this, oldVal, aVal);
                return;
            }
            throw new PrideRenException(Tr.Translate("Invalid value"));
        }

        /// <summary>
        /// Same routing as GetValue, but with no comparison and no change event.
        /// </summary>
        public override void SetValueInternal(object aVal)
        {
            if (owner.BaseObject is GenericAttributeContainer) (owner.BaseObject as GenericAttributeContainer).SetValue(attr, aVal);
            else attr.SetValue(aVal);
        }

        public override System.Type PropertyType
        {
            get
            {
                return GetPropertyType(attr);
            }
        }

        public override string DisplayName
        {
            get { return attr.Name; }
        }

        /// <summary>
        /// Read-only attributes, text_html and dictionary are never editable; the setter discards
        /// its value.
        /// </summary>
        public override bool IsEditable
        {
            get
            {

                if (attr.isReadOnly) return false;
                return (attr.Type != AlfaCore.AttributeType.text_html) && (attr.Type != AlfaCore.AttributeType.dictionary);
            }
            set
            {
            }
        }

        /// <summary>
        /// Only Boolean, Color and DateTime map to non-string types. Every other type, listed or
        /// not, is edited as string; Real values, for example, are edited as text.
        /// </summary>
        private static System.Type GetPropertyType(AlfaCore.GenericAttribute anAttr)
        {
            System.Type retVal = typeof(string);
            switch (anAttr.Type)
            {
                case AlfaCore.AttributeType.Boolean:
                    retVal = typeof(bool);
                    break;
                case AlfaCore.AttributeType.Color:
                    retVal = typeof(System.Drawing.Color);
                    break;
                case AlfaCore.AttributeType.DateTime:
                    retVal = typeof(System.DateTime);
                    break;
                case AlfaCore.AttributeType.Real:
                    retVal = typeof(string);
                    break;
                case AlfaCore.AttributeType.Range:
                    retVal = typeof(string);
                    break;
                case AlfaCore.AttributeType.flag:
                    retVal = typeof(string);
                    break;
                case AlfaCore.AttributeType.text_html:
                    retVal = typeof(string);
                    break;
                case AlfaCore.AttributeType.dictionary:
                case AlfaCore.AttributeType.text_red:
                    retVal = typeof(string);
                    break;
            }
            return retVal;
        }


    }
}
