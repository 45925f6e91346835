using AlfaCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZalraNo.DB.MSSQL
{
    /// <summary>
    /// Collection for column description.
    /// Key is a Column Name, value is a column Data Type.
    /// </summary>
    public class ColumnDescriptionCollection : DictionaryBase
    {

        #region Indexer Methods

        /// <summary>
        /// Enable get and set of values by a key.
        /// </summary>
        /// <param name="key">A column name</param>
        /// <value>A data type of the column.</value>
        /// <returns>A data type of the column.</returns>
        public string this[string key]
        {
            // A column name that is not in the collection returns null rather than throwing.
            get
            {
                return (string)Dictionary[key];
            }
            set
            {
                // Assigning to a new column name adds it. Assigning to an existing name replaces
                // its data type without raising a duplicate error.
                Dictionary[key] = value;
            }
        }

        /// <summary>
        /// Get a collection of column names. Read only.
        /// </summary>
        public ICollection Keys
        {
            get
            {
                return Dictionary.Keys;
            }
        }


        /// <summary>
        /// Get a collection of data types. Read only.
        /// </summary>
        public ICollection Values
        {
            get
            {
                return Dictionary.Values;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Add a pair of column name and data type to the collection. 
        /// </summary>
        /// <param name="key">Column name</param>
        /// <param name="value">Column data type</param>
        public void Add(string key, string value)
        {
            // Adding a column name that is already present throws ArgumentException. Names are
            // compared case-sensitively, so "Id" and "ID" are separate entries.
            Dictionary.Add(key, value);
        }

        /// <summary>
        /// Checks if a collection has a column.
        /// </summary>
        /// <param name="key">Column name</param>
        /// <returns><c>true</c> if a column is in the a collection, otherwise <c>false</c></returns>
        public bool Contains(string key)
        {
            return Dictionary.Contains(key);
        }

        /// <summary>
        /// Remove a column from the collection.
        /// </summary>
        /// <param name="key">Column name to remove.</param>
        public void Remove(string key)
        {
            // Removing a column name that is not present does nothing.
            Dictionary.Remove(key);
        }
        #endregion

        #region Dictionary Methods

        /// <summary>
        /// DictionaryBase runs OnValidate before this hook, so these checks repeat them. A null key
        /// or value is never stored, because calling GetType on null throws.
        /// </summary>
        protected override void OnInsert(object key, object value)
        {
            if (key.GetType() != typeof(System.String))
            {
                throw new ArgumentException(Tr.Translate("Key must be of type String."), "key");
            }
            if (value.GetType() != typeof(System.String))
            {
                throw new ArgumentException(Tr.Translate("Value must be of type String."), "value");
            }
        }
        protected override void OnRemove(object key, object value)
        {
            if (key.GetType() != typeof(System.String))
            {
                throw new ArgumentException(Tr.Translate("Key must be of type String."), "key");
            }
        }
        protected override void OnSet(object key, object oldValue, object newValue)
        {
            if (key.GetType() != typeof(System.String))
            {
                throw new ArgumentException(Tr.Translate("Key must be of type String."), "key");
            }
            if (newValue.GetType() != typeof(System.String))
            {
                throw new ArgumentException(Tr.Translate("The new value must be valid for the property type String."), "newValue");
            }
        }
        /// <summary>
        /// This also runs on Remove, so the stored value must still be a string when it is removed.
        /// </summary>
        protected override void OnValidate(object key, object value)
        {
            if (key.GetType() != typeof(System.String))
            {
                throw new ArgumentException(Tr.Translate("Key must be of type String."), "key");
            }
            if (value.GetType() != typeof(System.String))
            {
                throw new ArgumentException(Tr.Translate("Value must be of type String."), "value");
            }
        }
        #endregion
    }
}
