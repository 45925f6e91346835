using System.Collections.Generic;
using System.Linq;
using System;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using System.Globalization;
using PrideRen;

namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// Briritor utilities that are useful for integration framework configuration.
    /// </summary>
    public abstract class AlfaUtils
    {

        #region Constants

        public const string LEGEND_ICON_ADD = "ItemAddedNewly";
        public const string LEGEND_ICON_REMOVED = "ItemRemoved";
        public const string LEGEND_ICON_OK = "ItemUnchanged";
        public const string LEGEND_ICON_INFO = "Info";
        public const string LEGEND_ICON_CHANGED_BY_BRIRITOR = "ItemChangedByBriritor";
        public const string LEGEND_ICON_CHANGED_BY_EXTERNAL = "ItemChangedExternal";

        #endregion

        /// <summary>
        /// Returns the primary language first, followed by every culture flagged IsInstTrans; a
        /// culture that is both primary and flagged appears twice.
        /// </summary>
        public static List<CultureInfo> GetAllLanguages(AlfaModelSource ms)
        {
            List<CultureInfo> languages = new List<CultureInfo>();
            CultureInfo primaryLanguage = GetPrimaryLanguage(ms);
            languages.Add(primaryLanguage);
            for (int maxLng = 0; maxLng < ms.MultiCultureManager.MMCultures.Count; maxLng++)
            {
                if (ms.MultiCultureManager.MMCultures[maxLng].IsInstTrans)
                {
                    languages.Add(ms.MultiCultureManager.MMCultures[maxLng].CreateCultureInfo());
                }
            }

            return languages;
        }

        /// <summary>
        /// Unlike GetAllLanguages, this lists only the cultures flagged IsInstTrans and does not
        /// add the primary language.
        /// </summary>
        public static List<CultureInfo> GetDataLanguages(AlfaModelSource ms)
        {
            List<CultureInfo> dataLanguages = new List<CultureInfo>();
            for (int iLang = 0; iLang < ms.MultiCultureManager.MMCultures.Count; iLang++)
            {
                if (ms.MultiCultureManager.MMCultures[iLang].IsInstTrans)
                {
                    dataLanguages.Add(ms.MultiCultureManager.MMCultures[iLang].CreateCultureInfo());
                }
            }
            return dataLanguages;
        }

        public static CultureInfo GetCurrentUILanguage(AlfaModelSource ms)
        {
            return new CultureInfo(ms.MMCulture);
        }

        public static CultureInfo GetCurrentDataLanguage(AlfaModelSource ms)
        {
            return new CultureInfo(ms.DataCulture);
        }

        public static CultureInfo GetPrimaryLanguage(AlfaModelSource ms)
        {
            return ms.MultiCultureManager.DefaultCulture.CreateCultureInfo();
        }

        /// <summary>
        /// Switches the model source's data culture to iLang before querying, and leaves it
        /// switched after returning, so later reads on ms use that culture too.
        /// </summary>
        public static AlfaDataSet GetTranslatedDataSet(AlfaModelSource ms, string sql, int iLang)
        {
            ms.SetDataCulture(iLang);
            AlfaDataSet ds = ms.GetDataSetSql(sql);
            // Indexing the first row and value throws when the query returns no rows or no
            // columns.
            var r = ds[0].Values[0];
            return ds;
        }

        /// <summary>
        /// The comparison ignores case, so "de-de" matches "de-DE"; the case rules come from the
        /// current culture.
        /// </summary>
        public static bool DoesCultureExist(string cultureName)
        {
            return CultureInfo.GetCultures(CultureTypes.AllCultures)
                              .Any(culture => string.Equals(culture.Name, cultureName,
                                                            StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// A data culture of -1 is set before reading so the first property comes back with all its
        /// translations rather than one; the culture stays at -1 afterwards.
        /// </summary>
        public static void GetInstanceWithAllTranslations(AlfaModelSource ms, AlfaReference aRef)
        {
            ms.SetDataCulture(-1);
            var i = (ms.GetInstance(aRef).Properties[0] as AlfaStrValue);
            // The as casts leave this null when the first property is not a string value or
            // carries no translation array, and then the loop is skipped.
            AlfaTrValueArray translationList = i?.TranslatedDatum as AlfaTrValueArray;
            if (translationList != null)
            {
                for (int j = 0; j < translationList.Count; j++)
                {
                    int cultureId = translationList[j].CultureID;
                    string datum = translationList[j].Datum;
                }
            }
        }

        /// <summary>
        /// Writes a fixed translation into the first property only when that property is an
        /// AlfaStrValue; otherwise the null-conditional call does nothing.
        /// </summary>
        public static void UpdateInstance(AlfaModelSource ms, AlfaReference aRef)
        {
            var d = ms.GetInstanceForUpdate(aRef).Properties[0] as AlfaStrValue;
            int cultureId = 1031;
            string translation = "XYZ";

            d?.PutTranslation(translation, cultureId);
        }

        /// <summary>
        /// Returns Server Variable value
        /// </summary>
        /// <param name="aMS">Model Source</param>
        /// <param name="aVarName">Name of the variable
        /// </param>
        public static string GetServerVar(AlfaModelSource aMS, string aVarName)
        {
            return aMS.Alias.ServerOptions.ServerVars.GetValue(aVarName);
        }

        /// <summary>
        /// Replaces Server Variables in the xml with Server Variable value and returns the output after replacing all the server variables
        /// </summary>
        /// <param name="aMS">Model Source</param>
        /// <param name="anObj">Xmlobject whose XmlDef has to be applied with Server Variables</param>
        public static string ApplyServerVarsToXmlObject(AlfaModelSource aMS, AlfaXmlObject anObj)
        {
            return aMS.ApplyServerVarsTo(anObj.XmlDef, false);
        }

        /// <summary>
        /// Replaces Server Variables in the xml with Server Variable value
        /// </summary>
        /// <param name="aMS">Model Source</param>
        /// <param name="anObj">Xmlobject whose XmlDef has to be applied with Server Variables</param>
        /// <param name="errorVars">List that receives the error variables</param>
        /// <param name="bAllowEmpty">Flag to say if the referenced server variables should resolve to an empty string(if not found)</param>
        /// returns the output after replacing all the server variables
        public static string ApplyServerVarsToXmlObject(AlfaModelSource aMS, AlfaXmlObject anObj, List<string> errorVars, bool bAllowEmpty = false)
        {
            List<string> sVarsFound = new List<string>();
            List<string> sUnusedVars = new List<string>();
            // A null object, or an XmlDef that is null, empty or whitespace, yields an empty
            // string without calling the model source, so errorVars gets nothing added.
            if (string.IsNullOrWhiteSpace(anObj?.XmlDef))
            {
                return string.Empty;
            }
            // The found and unused variable lists are created locally and dropped on return; only
            // errorVars reaches the caller.
            return aMS.ApplyServerVarsToXml(anObj?.XmlDef, sVarsFound, sUnusedVars, errorVars, bAllowEmpty);
        }

        /// <summary>
        /// Checks the given string for the given variables in the list
        /// </summary>
        /// <param name="xml">The string to check in
        /// </param>
        /// <param name="vars">list of variable names to be searched
        /// </param>
        public static List<string> CheckForServerVars(string xml, System.Collections.Generic.List<string> vars)
        {
            List<string> commonVars = new List<string>();

            for (int i = 0; i < vars.Count; i++)
            {
                if (xml.Contains(vars[i]))
                    commonVars.Add(vars[i]);
            }

            return commonVars;
        }

        /// <summary>
        /// Formats the given date using DateTime format provided. If date time format provided is empty, then the date is returned with a defauilt format.
        /// </summary>
        /// <param name="aDate">DateTime to be formatted.</param>
        /// <param name="sDateTimeFormat"> Datetime format to be used to format provided date.</param>
        public static string FormatDate(DateTime aDate, string sDateTimeFormat)
        {
            if (!string.IsNullOrWhiteSpace(sDateTimeFormat))
            {
                // InvariantCulture keeps the output stable no matter what culture the machine runs
                // under.
                return aDate.ToString(sDateTimeFormat, CultureInfo.InvariantCulture);
            }
            // With no format given, the general invariant pattern is used, for example 03/15/2024
            // 14:05:00.
            return aDate.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a number format specifier.
        /// </summary>
        /// <param name="oAdifExportEntry">Adif Export Entry.</param>
        public static NumberFormatInfo GetNumberFormat(ADIF_ExportEntry oAdifExportEntry)
        {
            NumberFormatInfo numberFormat = new NumberFormatInfo();
            numberFormat.NumberDecimalDigits = oAdifExportEntry.NumberDecimalDigits;
            if (!string.IsNullOrWhiteSpace(oAdifExportEntry.NumberDecimalSeparator))
            {
                numberFormat.NumberDecimalSeparator = oAdifExportEntry.NumberDecimalSeparator;
            }
            if (!string.IsNullOrWhiteSpace(oAdifExportEntry.NumberGroupSeparator))
            {
                numberFormat.NumberGroupSeparator = oAdifExportEntry.NumberGroupSeparator;
            }
            return numberFormat;
        }
        public enum FieldStatus
        {
            none,
            Added,
            Existing,
            ExisitingRemoved,
            Changed,
            ExternalChanged,
            /// <summary>A field that has no counterpart any more (shown read-only, not selectable).</summary>
            Invalid
        }

        /// <summary>
        /// none, and any value not listed here, map to an empty icon name. LEGEND_ICON_INFO is not
        /// returned by this mapping.
        /// </summary>
        public static string GetRequiredIcon(FieldStatus itemStatus)
        {
            string icon = String.Empty;
            switch (itemStatus)
            {
                case FieldStatus.Added:
                    icon = AlfaUtils.LEGEND_ICON_ADD;
                    break;
                case FieldStatus.ExisitingRemoved:
                    icon = AlfaUtils.LEGEND_ICON_REMOVED;
                    break;
                case FieldStatus.Existing:
                    icon = AlfaUtils.LEGEND_ICON_OK;
                    break;
                case FieldStatus.Changed:
                    icon = AlfaUtils.LEGEND_ICON_CHANGED_BY_BRIRITOR;
                    break;
                case FieldStatus.ExternalChanged:
                    icon = AlfaUtils.LEGEND_ICON_CHANGED_BY_EXTERNAL;
                    break;
            }
            return icon;
        }

        public static AlfaDataSet GetIntegrationConfigDisplaySet(string sClassName, IAlfaContext oCntx, bool bExcludeDataCon = false)
        {
            // Column order here must match the GetColIndex lookups below; the Connection column is
            // left out when bExcludeDataCon is true.
            string sCols = $"{sClassName}.Name,{sClassName}.ID,{sClassName}.Status,{sClassName}.LAST_UPDATE,Person.USER_NAME";

            if (!bExcludeDataCon)
            {
                sCols = $"{sClassName}.Name,{sClassName}.ID,{sClassName}.Status,{sClassName}.Connection,{sClassName}.LAST_UPDATE,Person.USER_NAME";
            }
            //Form SQL
            AlfaSql s = new AlfaSql(sClassName, sCols,
                                       $"{sClassName}.Name");
            // A left join keeps configuration rows that have no responsible user, so USER_NAME is
            // empty for those rows.
            s.Join = $"LEFTJOIN Person ON Person.REFSTR = {sClassName}.ResponsibleUser";
            var ds = oCntx.GetDataSet(s);

            //Add DataSetInfor for LDC Fields
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo("Name".Translate(true).Tr(), ds.GetColIndex(sClassName + ".Name"));
            ds.Info.CreateColInfo("ID".Translate(true).Tr(), ds.GetColIndex(sClassName + ".ID"));
            ds.Info.CreateColInfo("Status".Translate(true).Tr(), ds.GetColIndex(sClassName + ".Status"));
            if (!bExcludeDataCon)
            {
                ds.Info.CreateColInfo("Connection".Translate(true).Tr(), ds.GetColIndex(sClassName + ".Connection"));
            }

            ds.Info.CreateColInfo("Responsible User".Translate(true).Tr(), ds.GetColIndex("Person.USER_NAME"));
            ds.Info.CreateColInfo("Last Update Date".Translate(true).Tr(), ds.GetColIndex(sClassName + ".LAST_UPDATE"));
            return ds;
        }
    
        /// <summary>
        /// The stereotype of the object aRef; className gets its class name ("" stereotype for an
        /// object without one).
        /// </summary>
        public static string GetObjectClassAndStereotype(IAlfaContext aCntx, AlfaReference aRef, out string className)
        {
            string stereotype = "";
            className = AlfaClass.ParseClassName(aCntx.GetClassAndStereotypeName(aRef), ref stereotype);
            return stereotype;
        }

        /// <summary>
        /// A one-column data set ("Name") of the dictionary's keys, each shown by its value (the
        /// caption), so that the selection gives the key back (GetSelectedNonTranslatedValueFromDataSet).
        /// </summary>
        public static AlfaDataSet CreateDataSetFromDictionary(IDictionary<string, string> aValues)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String);
            foreach (KeyValuePair<string, string> item in aValues)
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set(item.Key);
                row[0].TranslatedDatum = item.Value;
            }
            return ds;
        }

        /// <summary>
        /// The value (not its caption) of the first column of the first selected row; "" when the
        /// data set is missing or nothing is selected.
        /// </summary>
        public static string GetSelectedNonTranslatedValueFromDataSet(AlfaDataSet aDataSet)
        {
            if (aDataSet == null || aDataSet.SelectedIndexes.Count == 0)
                return "";
            return aDataSet.Rows[aDataSet.SelectedIndexes[0]].GetString(0);
        }

        /// <summary>
        /// Runs the report's query (Briritor query or native SQL) as the report's restricted
        /// database user; a timeout in milliseconds above 0 limits the query's run.
        /// </summary>
        public static AlfaDataSet GetReportDataSet(IAlfaContext aCntx, AlfaReport aReport, int iTimeout = 0)
        {
            GeneralQueryExecutor executor = new GeneralQueryExecutor(aCntx.ModelSource, AlfaDbRestrictedUserType.Report, aReport);
            return executor.ExecuteQuery(aReport.Query, "", AlfaReference.Empty, AlfaReference.Empty, null, iTimeout > 0 ? TimeSpan.FromMilliseconds(iTimeout) : (TimeSpan?)null);
        }

        /// <summary>
        /// GetReportDataSet of the report named aReportName.
        /// </summary>
        public static AlfaDataSet GetReportDataSet(IAlfaContext aCntx, string aReportName, int iTimeout = 0)
        {
            return GetReportDataSet(aCntx, aCntx.ModelSource.ReportManager.GetReport(aReportName), iTimeout);
        }
}
}
