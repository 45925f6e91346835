/*
 * Describes one class in a hierarchy by its class name and stereotype, plus the parent, child and
 * shown property names that link and display its instances. Every name goes through
 * AlfaClass.ParseClassName, which returns the class name and writes the stereotype through a ref
 * argument. An entry's identity is the pair of name and stereotype: Equals, GetHashCode and
 * ToString use only those two, and ClassEntryCollection looks entries up by a class name string.
 */
using System;
using QuanoLix;

namespace AlfaCore.DataStructures
{
    public class ClassEntry
    {
        #region Fields

        internal AlfaValueType[] valueTypes;

        /// <summary>
        /// Text fields start empty rather than null, so Equals, GetHashCode and ToString can use
        /// them without null checks.
        /// </summary>
        internal string className = "";

        internal string stereotype = "";

        internal string parentProp = "";

        internal string childProp = "";

        internal AlfaStrArray showProps = new AlfaStrArray();

        #endregion

        #region Constructors

        public ClassEntry()
        {
        }

        public ClassEntry(string aClassName, string aChildProps, string aShowProps)
        {
            className = AlfaClass.ParseClassName(aClassName, ref stereotype);
            childProp = aChildProps;
            // The comma-separated aShowProps text becomes the list of shown properties.
            showProps = new AlfaStrArray(aShowProps, ',');
        }

        /// <summary>
        /// An entry whose instances hang under the instance that aParentProp names.
        /// </summary>
        public ClassEntry(string aClassName, string aParentProp)
        {
            // The child property stays empty and the shown properties stay an empty array.
            className = AlfaClass.ParseClassName(aClassName, ref stereotype);
            parentProp = aParentProp;
        }

        public ClassEntry(string aClassName, string aParentProp, string aChildProps, string aShowProps)
        {
            className = AlfaClass.ParseClassName(aClassName, ref stereotype);
            parentProp = aParentProp;
            childProp = aChildProps;
            showProps = new AlfaStrArray(aShowProps, ',');
        }

        #endregion

        #region Properties

        public string ClassName
        {
            get { return className; }
            set
            {
                // Assigning a new name parses it again, and that parse may replace the stereotype
                // held so far.
                className = AlfaClass.ParseClassName(value, ref stereotype);
            }
        }

        public string Stereotype
        {
            get { return stereotype; }
            set
            {
                stereotype = value;
            }
        }

        public string ParentProperty
        {
            get { return parentProp; }
            set
            {
                parentProp = value;
            }
        }

        public string ChildProperty
        {
            get { return childProp; }
            set
            {
                childProp = value;
            }
        }

        public AlfaStrArray ShowProperties
        {
            get { return showProps; }
            set
            {
                showProps = value;
            }
        }
        #endregion

        #region Operators
        public override bool Equals(object obj)
        {
            // A string is parsed the same way as a constructor argument, so it matches only when
            // both its class name and its stereotype match.
            if (obj is string)
            {
                string s = "";
                string p = AlfaClass.ParseClassName((string)obj, ref s);
                return className.Equals(p) && stereotype.Equals(s);
            }
            else
            {
                // Only name and stereotype count here, so two entries with different parent, child
                // or shown properties are still equal.
                ClassEntry c = (ClassEntry)obj;
                return className.Equals(c.className) && stereotype.Equals(c.Stereotype);
            }
        }

        public override int GetHashCode()
        {
            // Hashes the same text that ToString returns, so entries that are equal by name and
            // stereotype hash alike; for example, class Order with stereotype Main hashes
            // "Order:Main".
            if (stereotype != "")
                return (className + ":" + stereotype).GetHashCode();
            else
                return className.GetHashCode();
        }

        public override string ToString()
        {
            if (stereotype != "")
                return className + ":" + stereotype;
            else
                return className;
        }

        #endregion


    }

    public class ClassEntryCollection : AlfaObjectArray
    {
        #region Constructors

        public ClassEntryCollection()
        {
        }

        #endregion

        public new ClassEntry this[int index]
        {
            get { return (ClassEntry)base[index]; }
            set
            {
                base[index] = (object)value;
            }
        }

        public ClassEntry FindByClass(string aClassName)
        {
            // IndexOf receives the raw name string, and a negative result means no match, so the
            // method returns null.
            int i = IndexOf(aClassName);
            if (i >= 0)
                return this[i];
            return null;
        }
    }
}
