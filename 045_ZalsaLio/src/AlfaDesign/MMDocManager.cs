/*
 * Keeps documentation texts in a two-level table: the outer key is a culture LCID and the inner
 * key is a "Type:Name" string. The texts move to and from the ALFA_MMDOC class of the model
 * source, and to and from a spreadsheet. ReadFromDatabase and ImportFromExcel both clear the
 * tables before filling them, while AddDoc adds to whatever is already there. SaveIntoDatabase
 * empties the instance table and recreates one instance per stored text inside an in-memory
 * transaction. GetDoc tries the requested culture, then the model's MMCulture, then any culture;
 * the spreadsheet path handles only CLASS entries.
 */
using System;
using System.Collections;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace AlfaDesign
{
    /// <summary>
    /// Holds documentation texts per culture and moves them between the in-memory tables, the
    /// TORLAFEN_MMDOC database class and a spreadsheet with one column per culture.
    /// </summary>
    public class MMDocManager
    {
        /// <summary>
        /// Name of the model class whose instances hold the texts; reading and saving both use it.
        /// </summary>
        const string ALFACLASS = "ALFA_MMDOC";
        
        // the first key is the culture
        private Hashtable _docsByCulture = new Hashtable();
        
        private AlfaModelSource ms;
        //---------------------------------------------------------------------

        public MMDocManager(AlfaModelSource aModuleSource)
        {
            ms = aModuleSource;
        }
        //---------------------------------------------------------------------

        public void Clear()
        {
            _docsByCulture.Clear();
        }
        //---------------------------------------------------------------------

        // the key is composed by Type:Name, where Type is the name of the documented element kind
        private string CreateKey(AlfaMMDoc.Types aType, string aName)
        {
            // Example: type CLASS with name "Order" gives "CLASS:Order".
            return aType.ToString() + ":" + aName;
        }
        //---------------------------------------------------------------------

        private string CreateKey(string aType, string aName)
        {
            // Used with the TYPE text read from the database, so that text must match an enum
            // member name for GetFromKey to parse it back when saving.
            return aType + ":" + aName;
        }
        //---------------------------------------------------------------------

        private string GetFromKey(string aKey, ref AlfaMMDoc.Types aType)
        {
            // The key is split at the first colon only, so "CLASS:A:B" yields type CLASS and name
            // "A:B".
            int colonPos = aKey.IndexOf(':');
            if (colonPos < 0)
            {
                // With no colon the name comes back empty and aType keeps the value the caller
                // passed in.
                return "";
            }
            string sType = aKey.Substring(0, colonPos);
            // Enum.Parse throws ArgumentException when the prefix is not a Types member name.
            aType = (AlfaMMDoc.Types)Enum.Parse(typeof(AlfaMMDoc.Types), sType);
            return aKey.Substring(colonPos + 1);
        }
        //---------------------------------------------------------------------

        public void ReadFromDatabase()
        {
            // Clearing first makes the tables mirror the database rows rather than merge with
            // earlier content.
            Clear();
            AlfaSql sql = new AlfaSql(ALFACLASS, "TYPE,NAME,CONTENT,CULTURE");
            AlfaDataSet ds = ms.GetDataSet(sql);
            for (int ixRow = 0; ixRow < ds.Count; ixRow++)
            {
                string content = ds.GetString(ixRow, "CONTENT");
                // Rows with empty content never reach the tables, so they are dropped by the next
                // SaveIntoDatabase.
                if (content == "")
                { continue; }

                string type = ds.GetString(ixRow, "TYPE");
                string name = ds.GetString(ixRow, "NAME");
                int ixCulture = ds.GetInt(ixRow, "CULTURE");

                string key = CreateKey(type, name);

                Hashtable docs = (Hashtable)_docsByCulture[ixCulture];
                if (docs == null)
                {
                    docs = new Hashtable();
                    _docsByCulture.Add(ixCulture, docs);
                }
                // Hashtable.Add throws on a duplicate key, so two rows with the same type, name
                // and culture stop the read and leave only the earlier rows loaded.
                docs.Add(key, content);
            }
        }
        //---------------------------------------------------------------------

        public void SaveIntoDatabase()
        {
            AlfaClass cls = ms.FindClassByName(ALFACLASS);
            if (cls == null)
            {
                // Thrown before anything is deleted, so a missing class leaves stored data
                // untouched.
                throw new Exception(Tr.Translate("The class ALFA_MMDOC has not been found"));
            }
            // Existing instances are removed before the transaction is started, and the loop below
            // then recreates every text held in memory.
            ms.DB.EmptyInstanceTable(cls, true, true);
            ms.StartInMemoryTransaction(true);
            // ok turns true only after every instance is created, so EndInMemoryTransaction
            // receives false if any step throws.
            bool ok = false; 
            try
            {
                ms.FlushClassInstances(cls);

                IDictionaryEnumerator enumCulture = _docsByCulture.GetEnumerator();
                while (enumCulture.MoveNext())
                {
                    int ixCulture = (int)enumCulture.Key;
                    IDictionaryEnumerator enumDoc = ((Hashtable)enumCulture.Value).GetEnumerator();
                    while (enumDoc.MoveNext())
                    {
                        string content = (string)enumDoc.Value;
                        string key = (string)enumDoc.Key;
                        AlfaMMDoc.Types type = AlfaMMDoc.Types.UNDEFINED;
                        // A key without a colon saves an empty name with type UNDEFINED.
                        string name = GetFromKey(key, ref type);
                        // Create a new object
                        AlfaInstance ins = ms.Context.CreateInstance(ALFACLASS);
                        ms.Context.PutValue(ins, "NAME", name);
                        ms.Context.PutValue(ins, "TYPE", type.ToString());
                        ms.Context.PutValue(ins, "CONTENT", content);
                        ms.Context.PutValue(ins, "CULTURE", ixCulture);
                    }
                }
                ok = true;
            }
            finally
            {
                // Runs on both success and failure, so the transaction opened above is always
                // ended.
                ms.EndInMemoryTransaction(ok, false);
            }
        }
        //---------------------------------------------------------------------
        
        public void AddDoc(AlfaMMDoc.Types aType, string aClassName, int iCulture, string aContent)
        {
            Hashtable docs = (Hashtable)_docsByCulture[iCulture];
            if (docs == null)
            {
                docs = new Hashtable();
                _docsByCulture.Add(iCulture, docs);
            }
            // Hashtable.Add throws ArgumentException if the same type, name and culture are added
            // twice without a Clear in between.
            docs.Add(aType.ToString() + ":" + aClassName, aContent); 
        }
        //---------------------------------------------------------------------

        public string GetClassDoc(string aClassName, int iCulture)
        {
            return GetDoc(AlfaMMDoc.Types.CLASS, aClassName, iCulture);
        }
        //---------------------------------------------------------------------

        public string GetDoc(AlfaMMDoc.Types aType, string aName, int iCulture)
        {
            // Example: asking for 1036 while MMCulture is 1033 tries 1036, then 1033, then every
            // culture in Hashtable enumeration order, which is unspecified.
            string doc = "";
            string key = aType.ToString() + ":" + aName; 
            Hashtable docs = (Hashtable)_docsByCulture[iCulture];
            if (docs != null)
            {
                doc = (string)docs[key];
            }
            // A stored empty string counts as missing, so the lookup falls through to the next
            // culture.
            if (!String.IsNullOrEmpty(doc))
            { return doc; }
            
            if (ms.MMCulture != iCulture)
            {
                docs = (Hashtable)_docsByCulture[ms.MMCulture];
                if (docs != null) 
                {
                    doc = (string)docs[key];
                }
                if (!String.IsNullOrEmpty(doc))
                { return doc; }
            }
            // if no doc in current culture, try with whatever is available 
            IDictionaryEnumerator enumerator = _docsByCulture.GetEnumerator();
            while(enumerator.MoveNext())
            {
                docs = (Hashtable)enumerator.Value;
                if (docs != null)
                {
                    doc = (string)docs[key];
                    if (!String.IsNullOrEmpty(doc))
                    { return doc; }
                }
            }
            // An empty string, not null, is returned when no culture has text for the key.
            return "";
        }
        //---------------------------------------------------------------------

        public void ExportToExcel(string aFileName)
        {
            // Builds a single sheet named "Classes" from ExportClassesToExcel and saves the
            // workbook to aFileName.
            PORenderSettings settings = new PORenderSettings();
            settings.ExportType = AlfaExportType.Export;
            AlfaDataSetExcelWriter w = new AlfaDataSetExcelWriter(ms, settings);
            w.StartDocument(1);
            AlfaDataSet ds = ExportClassesToExcel();
            w.Xls.ActiveSheet = 1;
            w.Xls.SheetName = "Classes";
            w.WriteTable(ds);
            w.EndDocument(1);
            w.Xls.Save(aFileName); 
        }
        //---------------------------------------------------------------------

        private AlfaDataSet ExportClassesToExcel()
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.Info = new AlfaDataSetInfo();
            ds.AddColumn("NAME", AlfaValueType.String, false); 
            ds.Info.CreateColInfo("Name", ds.GetColIndex("NAME"));

            // The culture columns are the LCIDs present in the tables, combined by Adjoin with the
            // LCIDs of the multi-culture manager.
            AlfaIntArray cultures = new AlfaIntArray(System.Linq.Enumerable.Cast<int>(_docsByCulture.Keys));
            cultures.Adjoin(ms.MultiCultureManager.CultureLCIDs);

            for (int ixCult = 0; ixCult < cultures.Count; ixCult++)
            {
                // The column header is the culture name, for example "en-US" for 1033, which
                // ImportFromExcel converts back to an LCID.
                CultureInfo culture = new CultureInfo(cultures[ixCult]);
                ds.AddColumn(culture.Name, AlfaValueType.String, false);
                ds.Info.CreateColInfo(culture.Name, ds.GetColIndex(culture.Name));
            }

            // Every class gets a row in sorted order, even when it has no documentation.
            AlfaStrArray classNames = ms.GetAllClassNames(false);
            classNames.Sort();
            for (int ixClass = 0; ixClass < classNames.Count; ixClass++)
            {
                string className = classNames[ixClass];
                AlfaDataSetRow row = ds.AddRow(className);
                for (int ixCult = 0; ixCult < cultures.Count; ixCult++)
                {
                    Hashtable docs = (Hashtable)_docsByCulture[cultures[ixCult]];
                    if (docs != null)
                    {
                        string key = AlfaMMDoc.Types.CLASS.ToString() + ":" + className;
                        string doc = (string)docs[key];
                        // Cells stay unset where a culture has no text for the class.
                        if (!String.IsNullOrEmpty(doc))
                        {
                            CultureInfo culture = new CultureInfo(cultures[ixCult]);
                            row.Values[ds.GetColIndex(culture.Name)].Set(doc);
                        }
                    }
                }
            }
            return ds;
        }
        //------------------------------------------------------------------

        public void ImportFromExcel(string aFileName)
        {
            // Clearing first means the import replaces all texts, including non-CLASS entries that
            // the spreadsheet cannot hold.
            Clear();
            AlfaDataSetExcelReader reader = new AlfaDataSetExcelReader(ms, aFileName); 
            reader.ColHeaderRow = 1 ;
            AlfaDataSet ds = reader.ReadXls();
            for (int row = 0; row < ds.Count; row++)
            {
                string cls = ds.GetString(row, "Name");
                // Column 0 is taken as the Name column; every later header must be a culture name
                // such as "fr-FR", or the CultureInfo constructor throws.
                for (int ixCulture = 1; ixCulture < ds.Columns.Count; ixCulture++)
                {
                    CultureInfo culture = new CultureInfo(ds.Columns[ixCulture]);
                    string doc = ds.GetString(row, culture.Name);
                    // Empty cells are skipped; a filled "de-DE" cell is stored under LCID 1031.
                    if(!string.IsNullOrEmpty(doc))
                    { AddDoc(AlfaMMDoc.Types.CLASS, cls, culture.LCID, doc); }
                }
            }
        }
        //------------------------------------------------------------------
    }
}
