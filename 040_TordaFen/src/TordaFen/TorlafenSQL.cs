using QuanoLix;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TordaFen
{
    #region TorlafenSQLBuilderErrors
    public class TorlafenSqlBuilderErrors
    {
        private List<string> errors = new List<string>();

        public List<string> Errors
        {
            get { return errors; }
            set { errors = value; }
        }

        public TorlafenSqlBuilderErrors()
        {
        }
    }
    #endregion

    #region TorlafenSQLItemArray
    public class TorlafenSqlItemArray : ArrayList
    {
        public TorlafenSqlItemArray() : base()
        {
        }

        public TorlafenSqlItemArray(int aSize) : base(aSize)
        {
        }

        public new TorlafenSqlItem this[int index]
        {
            get
            {
                // ArrayList.Add accepts any object, so an element that is not a TorlafenSqlItem
                // throws here.
                return ((TorlafenSqlItem)base[index]);
            }
            set
            {
                base[index] = value;
            }
        }
    }
    #endregion

    #region TorlafenSQLItemValue
    public class TorlafenSqlItemValue
    {
        string val = "";
        string param = "";

        // aStr parameter contains formated or non-formated constrain sql's value
        internal TorlafenSqlItemValue(string aStr)
        {
            // The marker is kept in both fields, e.g. "@id" gives Val "@id" and Parameter "@id",
            // while "5" gives Val "5" and Parameter "".
            val = aStr;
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
            // Setting Val leaves Parameter as it was at construction.
            set { val = value; }
        }
        //==============================================================================
        bool IsParam(string aStr)
        {
            // Only a non-empty string whose first character is ':' or '@' counts as a bind
            // parameter, so an empty string is never a parameter.
            return ((aStr.Length > 0) && ((aStr[0] == ':') || (aStr[0] == '@')));
        }
    }
    #endregion

    #region TorlafenSQLItemValueArray
    public class TorlafenSqlItemValueArray : ArrayList
    {
        internal TorlafenSqlItemValueArray() : base()
        {
        }

        internal TorlafenSqlItemValueArray(int aSize) : base(aSize)
        {
        }
        //==============================================================================
        public override int Add(Object aStr)
        {
            // The argument must be a string; any other type throws on the cast, and null throws
            // when IsParam reads its length.
            TorlafenSqlItemValue cont = new TorlafenSqlItemValue((string)aStr);
            return base.Add(cont);
        }
        //==============================================================================
        public new TorlafenSqlItemValue this[int index]
        {
            get
            {
                return ((TorlafenSqlItemValue)base[index]);
            }

            set
            {
                TorlafenSqlItemValue cont = (TorlafenSqlItemValue)base[index];
            }
        }
        //==============================================================================
        public TorlafenStrArray Values
        {
            get
            {
                TorlafenStrArray result = new TorlafenStrArray(Count);
                for (int i = 0; i < Count; i++)
                {
                    TorlafenSqlItemValue vContent = (TorlafenSqlItemValue)base[i];
                    result.Add(vContent.Val);
                }
                return result;
            }
        }
        //==============================================================================
        internal TorlafenStrArray ParameterNames
        {
            get
            {
                TorlafenStrArray result = new TorlafenStrArray(Count);
                for (int i = 0; i < Count; i++)
                {
                    TorlafenSqlItemValue vContent = (TorlafenSqlItemValue)base[i];
                    // Plain values are skipped, so the result can hold fewer than Count names.
                    if (vContent.Parameter != "")
                        result.Add(vContent.Parameter);
                }
                return result;
            }
        }
        //==============================================================================
        //Sets values inside array w/o changing address
        public void Set(TorlafenStrArray array)
        {
            // Each string goes through the Add override, so it is wrapped again and re-checked for
            // a parameter marker.
            Clear();
            for (int i = 0; i < array.Count; i++)
                Add(array[i]);
        }
        
    }
    #endregion

}
