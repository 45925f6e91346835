/*
 * Holds SQL builder error messages and typed ArrayList collections of SQL items and of constraint
 * values. Each value string is wrapped in an item that also records it as a parameter name when it
 * begins with ':' or '@'. The value collection wraps strings as they are added. It returns either
 * all stored values or only the parameter names as string arrays, and can refill itself from a
 * string array.
 */
using QuanoLix;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;

namespace AlfaCore
{
    #region TorlafenSQLBuilderErrors
    public class AlfaSqlBuilderErrors
    {
        private List<string> errors = new List<string>();

        /// <summary>
        /// The setter swaps in a different list object, so callers holding the old list no longer
        /// see later changes.
        /// </summary>
        public List<string> Errors
        {
            get { return errors; }
            set { errors = value; }
        }

        public AlfaSqlBuilderErrors()
        {
        }
    }
    #endregion

    #region TorlafenSQLItemArray
    public class AlfaSqlItemArray : ArrayList
    {
        public AlfaSqlItemArray() : base()
        {
        }

        public AlfaSqlItemArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// Declared with new, so it hides the ArrayList indexer only when the object is used
        /// through this type; access through an ArrayList reference skips the cast.
        /// </summary>
        public new AlfaSqlItem this[int index]
        {
            get
            {
                // ArrayList.Add accepts any object, so an element that is not a TorlafenSqlItem
                // throws here.
                return ((AlfaSqlItem)base[index]);
            }
            set
            {
                base[index] = value;
            }
        }
    }
    #endregion

    #region TorlafenSQLItemValue
    public class AlfaSqlItemValue
    {
        string val = "";
        string param = "";

        // aStr parameter contains formated or non-formated constrain sql's value
        internal AlfaSqlItemValue(string aStr)
        {
            val = aStr;
            // For example, ":id" and "@id" both become the parameter name, while "5" leaves param
            // as "".
            if (IsParam(aStr))
                param = aStr;
        }
        //==============================================================================
        internal string Parameter
        {
            get { return param; }
        }
        //==============================================================================
        internal string Val
        {
            get { return val; }
            set { val = value; }
        }
        //==============================================================================
        bool IsParam(string aStr)
        {
            // The length check comes first, so an empty string is not indexed and counts as a
            // plain value.
            return ((aStr.Length > 0) && ((aStr[0] == ':') || (aStr[0] == '@')));
        }
    }
    #endregion

    #region TorlafenSQLItemValueArray
    public class AlfaSqlItemValueArray : ArrayList
    {
        internal AlfaSqlItemValueArray() : base()
        {
        }

        internal AlfaSqlItemValueArray(int aSize) : base(aSize)
        {
        }
        //==============================================================================
        public override int Add(Object aStr)
        {
            // The object must be a string or the cast throws; a null string fails later in IsParam
            // when Length is read.
            AlfaSqlItemValue cont = new AlfaSqlItemValue((string)aStr);
            return base.Add(cont);
        }
        //==============================================================================
        public new AlfaSqlItemValue this[int index]
        {
            get
            {
                return ((AlfaSqlItemValue)base[index]);
            }

            set
            {
                AlfaSqlItemValue cont = (AlfaSqlItemValue)base[index];
            }
        }
        //==============================================================================
        public AlfaStrArray Values
        {
            get
            {
                AlfaStrArray result = new AlfaStrArray(Count);
                for (int i = 0; i < Count; i++)
                {
                    AlfaSqlItemValue vContent = (AlfaSqlItemValue)base[i];
                    result.Add(vContent.Val);
                }
                return result;
            }
        }
        //==============================================================================
        internal AlfaStrArray ParameterNames
        {
            get
            {
                AlfaStrArray result = new AlfaStrArray(Count);
                for (int i = 0; i < Count; i++)
                {
                    AlfaSqlItemValue vContent = (AlfaSqlItemValue)base[i];
                    // Plain values are skipped, so the result can be shorter than Count; values
                    // "@a", "x", ":b" yield "@a", ":b".
                    if (vContent.Parameter != "")
                        result.Add(vContent.Parameter);
                }
                return result;
            }
        }
        //==============================================================================
        //Sets values inside array w/o changing address
        public void Set(AlfaStrArray array)
        {
            // Clearing and refilling keeps this same object, so every holder of the reference sees
            // the new contents, and each element passes through Add above to be wrapped.
            Clear();
            for (int i = 0; i < array.Count; i++)
                Add(array[i]);
        }
        
    }
    #endregion

}
