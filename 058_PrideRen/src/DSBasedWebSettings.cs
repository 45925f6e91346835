/*
 * Holds the UI state of a dataset-based web view: the selected item, the expanded items, and the
 * sort column and order. Only the selected and expanded items are data contract members, so they
 * are the only values carried through serialization.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography;
using AlfaCore;

namespace PrideRen
{
    [DataContract]
    public class DSBasedWebSettings
    {
        [DataMember]protected string selectedItem = "";
        [DataMember]protected string expandedItems = "";
        /// <summary>
        /// Sort column and order have no DataMember attribute, so they are not part of the
        /// serialized contract.
        /// </summary>
        protected string sortColumn = "";
        protected SqlSortOrder sortOrder;

        public DSBasedWebSettings()
        {
        }
        public static string CreateHashKey(AlfaPresentationObject aPO)
        {
            return "";
        }

		/// <summary>
		/// Forwards to AlfaPresentationObject.CreateHashKey, passing the dataset cast to a
		/// presentation object along with the tag.
		/// </summary>
		protected static string CreateHashKey(AlfaPresentationDataSet aPO, string poTag)
        {
            return AlfaPresentationObject.CreateHashKey((AlfaPresentationObject)aPO, poTag);
        }

        public string SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                this.selectedItem = value;
            }
        }
        public string ExpandedItems
        {
            get
            {
                return this.expandedItems;
            }
            set
            {
                this.expandedItems = value;
            }
        }

        public string SortColumn
        {
            get
            {
                return this.sortColumn;
            }
            set
            {
                this.sortColumn = value;
            }
        }

        public SqlSortOrder SortOrder
        {
            get
            {
                return this.sortOrder;
            }
            set
            {
                this.sortOrder = value;            
            }            
        }
    }
}
