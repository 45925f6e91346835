/*
 * ArrayList of ObjectPropValue entries with a typed indexer, a lookup by property name, and a test
 * of one data set row against the entries.
 */
using AlfaCore;
using System.Collections;

namespace ITPlanSolution
{
    public class ObjectPropValueArray : ArrayList
    {
        public ObjectPropValueArray() 
        {                               
        }

        public ObjectPropValueArray(int aSize) : base(aSize){}

        public new ObjectPropValue this[int index]
        {
            get { return ((ObjectPropValue)(((ArrayList)this)[index])); }
            set { ((ArrayList)this)[index] = value; }
        }
        
        /// <summary>
        /// Linear search that returns the first entry with that property name, or null.
        /// </summary>
        public ObjectPropValue Find(string aPropName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].PropName == aPropName)
                {
                    return (this[i]);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true as soon as any entry's ContainsValue accepts the row's value for that
        /// entry's property. An empty list gives false.
        /// </summary>
        public bool IsEnabled(AlfaDataSet ds, int rowIndex)
        {
            bool IsEnabled = false;
            for (int i = 0; i < this.Count; i++)
            {
                ObjectPropValue objValue = this[i];


                AlfaValue val = (AlfaValue)ds.GetValue(rowIndex, objValue.PropName);

                if (objValue.ContainsValue(val))
                {
                    IsEnabled = true;
                    break;
                }
            }

            return IsEnabled;
        }
    }
}
