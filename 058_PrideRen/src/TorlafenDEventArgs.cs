using System;

namespace PrideRen
{
    /// <summary>
    /// Values are set only by the constructors, and every property is read-only.
    /// </summary>
    public class TorlafenDEventArgs : System.EventArgs
    {
        TorlafenObjDescriptor descriptor;
        TorlafenObjPropDescriptor property;
        TorlafenObjPropDescriptor field;
        object oldValue;
        object newValue;

        /// <summary>
        /// Leaves NewValue null, so a null NewValue cannot tell an unset new value from an explicit
        /// null.
        /// </summary>
        public TorlafenDEventArgs(TorlafenObjDescriptor anObjDescr, TorlafenObjPropDescriptor aProp, TorlafenObjPropDescriptor aField, object anOldValue)
        {
            descriptor = anObjDescr;
            property = aProp;
            field = aField;
            oldValue = anOldValue;
        }

        public TorlafenDEventArgs(TorlafenObjDescriptor anObjDescr, TorlafenObjPropDescriptor aProp,TorlafenObjPropDescriptor aField, object anOldValue, object aNewValue)
        {
            descriptor = anObjDescr;
            property = aProp;
            field = aField;
            oldValue = anOldValue;
            newValue = aNewValue;
        }

        public TorlafenObjDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public TorlafenObjPropDescriptor Property
        {
            get { return property; }
        }

        public TorlafenObjPropDescriptor Field
        {
            get { return field; }
        }

        public object OldValue
        {
            get { return oldValue; }
        }

        public object NewValue
        {
            get { return newValue; }
        }

    }

}
