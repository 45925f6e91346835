using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;

using QuanoLix;
using QType = QuanoLix.QueryInfo.QueryType;

namespace PrideRen
{
    /// <summary>
    /// The last entry added is the top of the stack. Keys give named access and indexes give order.
    /// </summary>
    public class AlfaParamStack : OrderedDictionary
    {
        public const string BaseKey = "BASE";

        private AlfaNameValueCollection auxParams;

        public AlfaParamStack()
            : this(new AlfaNameValueCollection())
        {
        }

        public AlfaParamStack(AlfaNameValueCollection auxParams)
        {
            this.auxParams = auxParams;
        }

        // push a key-value (references)
        public void Push(string aKey, AlfaReference aVal)
        {
            // OrderedDictionary.Add throws on a duplicate key, so each key can be pushed only once
            // until it is popped.
            this.Add(aKey, aVal);
        }

        // pop a reference from the stack
        public AlfaReference Pop()
        {
            // obtain the index of the last element
            int ind = this.Count - 1;

            // obtain the reference within the last element
            AlfaReference al = (AlfaReference)this[ind];

            // remove the reference
            this.RemoveAt(ind);

            // return the reference
            return al;
        }

        // peek the top-most reference (top-down)
        public AlfaReference Peek()
        {
            // obtain the index of the last element
            int ind = this.Count - 1;

            // return the reference present within the element
            return (AlfaReference)this[ind];
        }

        // indexer (int)
        public new AlfaReference this[int index]
        {
            get { return (AlfaReference)base[index]; }
            set { base[index] = value; }
        }

        // indexer (key)
        public new AlfaReference this[string aKey]
        {
            get { return (AlfaReference)base[aKey]; }
            set { base[aKey] = value; }
        }

        // Auxiliary parameters
        public AlfaNameValueCollection AuxiliaryParameters
        {
            get { return auxParams; }
        }

        #region Methods to prepare a list of Sql parameters

        public NameValueCollection GetSqlParamList(QType aType)
        {
            // invoke the method to obtain a list
            // excluding BASE references
            return GetSqlParamList(aType, false);
        }

        public NameValueCollection GetSqlParamList(QType aType, bool bIncludeBASE)
        {
            string sqlGroupingKey;

            // The prefix is chosen once here, and both the stack keys and the auxiliary keys get
            // it, so the duplicate check compares like with like.
            if (aType == QType.Oracle)
                sqlGroupingKey = ":";
            else if (aType == QType.SQLServer)
                sqlGroupingKey = "@";
            else
                sqlGroupingKey = string.Empty;

            // create a collection to obtain Names and Sql strings
            NameValueCollection list = new NameValueCollection(this.Count);

            // create an enumerator
            IDictionaryEnumerator et = this.GetEnumerator();

            // iterate in all elements
            while (et.MoveNext())
            {
                // proceed only with non-null elements
                if (et.Value != null)
                {
                    // include all references, except BASE (if so indicated)
                    if (bIncludeBASE || !et.Key.Equals(BaseKey))
                    {
                        // Parameter names are the prefix plus the stack key, so key "ID" becomes
                        // ":ID" for Oracle, "@ID" for SQL Server, and stays "ID" for any other
                        // type.
                        list.Add(sqlGroupingKey + et.Key, ((AlfaReference)et.Value).ToSqlString());
                    }
                }
            }

            // add auxiliary parameters that do not exist in the stack
            if (auxParams != null)
            {
                // A null auxiliary collection adds nothing. The default constructor always
                // supplies an empty one.
                string[] allKeys = auxParams.AllKeys;
                foreach (string auxParams_key in allKeys)
                {
                    string sql_name = sqlGroupingKey + auxParams_key;

                    // check the existence of the sql-parameter name in the stack
                    if (!list.AllKeys.Contains(sql_name))
                    {
                        string auxParams_value = auxParams[auxParams_key];

                        list.Add(sql_name, auxParams_value);
                    }
                }
            }

            return list;
        }

        #endregion
    }
}
