/*
 * Attribute that marks a method for the property grid, with a category, a method type, a getter
 * name, a description and read-only and editable flags. The category, type and getter come from
 * the constructor. Getter and MethodType have no setters, so they stay as constructed.
 */
using System;

namespace QuanoLix
{
    /// <summary>
    /// Summary description for TorlafenDMethodAttribute.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.All)]
    public class AlfaDMethodAttribute : System.Attribute
    {
        private string category = "";
        private string type = "";
        /// <summary>
        /// Has no initializer; the constructor always assigns it.
        /// </summary>
        private readonly string getter;
        private string description = "";
        private bool isReadOnly = false;
        private bool isEditable = true;

        /// <summary>
        /// aType is stored in the type field and exposed as MethodType.
        /// </summary>
        public AlfaDMethodAttribute(string aCategory, string aType, string aGetter)
        {
            category = aCategory;
            type = aType;
            getter = aGetter;
        }


        public virtual string Getter
        {
            get { return getter; }
        }

        public virtual string Category
        {
            get { return category; }
            set { category = value; }
        }

        public virtual string MethodType
        {
            get { return type; }
        }

        public virtual string Description
        {
            get { return description; }
            set { description = value; }
        }

        public virtual bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }

        public virtual bool IsEditable
        {
            get { return isEditable; }
            set { isEditable = value; }
        }
    }
}
