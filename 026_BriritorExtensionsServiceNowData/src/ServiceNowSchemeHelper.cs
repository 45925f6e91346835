/*
 * Plain data holders for schema work: ServiceNowSchemeInfo carries a data connection's entry file
 * and item names with their schema content, plus a success flag, column prefix, fetch type, JSON
 * flag and a list of columns. Each column is a ColumnDetail of name, type text and size.
 */
using Briritor.Extensions.Helpers;
using AlfaCore;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    public class ServiceNowSchemeInfo
    {
        public string DataConnectionName { get; set; }

        public string EntryFileName { get; set; }

        public string EntryItemName { get; set; }

        public string SchemeContent { get; set; }

        public bool Success { get; set; }

        public string ColumnPrefix { get; set; }

        public ServiceNowFetchType FetchType { get; set; }

        public List<ColumnDetail> ColDetails { get; set; }

        public bool CreateEntryAsJson { get; set; }

        /// <summary>
        /// Sets only the four identifying values; Success stays false and ColDetails null until the
        /// caller sets them.
        /// </summary>
        public ServiceNowSchemeInfo(string DataConName, string EntryFile, string EntryName, string Content)
        {
            DataConnectionName = DataConName;
            EntryFileName = EntryFile;
            EntryItemName = EntryName;
            SchemeContent = Content;
        }
    }

    public class ColumnDetail
    {
        public string ColName { get;set; }
        
        public string ColType { get;set; }

        public int ColSize { get;set; }

        public ColumnDetail(string sName, string sType, int sSize)
        {
            ColName = sName;
            ColType = sType;
            ColSize = sSize;
        }
    }

}
