/*
 * Carries the details of a change on a described object to event handlers: the object descriptor,
 * the property and field descriptors involved, the old value and, optionally, the new one. All of
 * these are read-only after construction.
 */
using System;

namespace PrideRen
{
    public class AlfaDEventArgs : System.EventArgs
    {
        AlfaObjDescriptor descriptor;
        AlfaObjPropDescriptor property;
        AlfaObjPropDescriptor field;
        object oldValue;
        object newValue;

        /// <summary>
        /// Leaves NewValue null, so a handler cannot tell this case from a change whose new value
        /// really is null.
        /// </summary>
        public AlfaDEventArgs(AlfaObjDescriptor anObjDescr, AlfaObjPropDescriptor aProp, AlfaObjPropDescriptor aField, object anOldValue)
        {
            descriptor = anObjDescr;
            property = aProp;
            field = aField;
            oldValue = anOldValue;
        }

        /// <summary>
        /// Every value is set once here and no setters exist, so a handler cannot alter the args.
        /// </summary>
        public AlfaDEventArgs(AlfaObjDescriptor anObjDescr, AlfaObjPropDescriptor aProp,AlfaObjPropDescriptor aField, object anOldValue, object aNewValue)
        {
            descriptor = anObjDescr;
            property = aProp;
            field = aField;
            oldValue = anOldValue;
            newValue = aNewValue;
        }

        public AlfaObjDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public AlfaObjPropDescriptor Property
        {
            get { return property; }
        }

        public AlfaObjPropDescriptor Field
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
