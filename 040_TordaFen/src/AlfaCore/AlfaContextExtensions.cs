using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Queries on an IAlfaContext built from its existing members.
    /// </summary>
    public static class AlfaContextExtensions
    {
        /// <summary>
        /// All objects of the class aClassName with the columns columnNames (all global
        /// properties of the class when null or empty). A non-empty filter keeps only the objects
        /// whose stereotype is one of its names. Null when the class is unknown.
        /// </summary>
        public static AlfaDataSet GetAllTableData(this IAlfaContext aCntx, string className, AlfaStrArray filter = null, AlfaStrArray columnNames = null)
        {
            AlfaClass cls = aCntx.FindClassByName(className);
            if (cls == null)
                return null;
            if (columnNames == null || columnNames.Count == 0)
                columnNames = cls.GetGlobalPropertiesNames();

            AlfaSql sql = new AlfaSql(className, columnNames.ToCommaString(), "");
            if (filter != null && filter.Count > 0)
            {
                // Quotes are doubled, so ["MOC","O'K"] gives Stereotype IN ('MOC','O''K').
                string[] names = new string[filter.Count];
                for (int i = 0; i < filter.Count; i++)
                    names[i] = (filter[i] ?? "").Replace("'", "''");
                sql.Where = "Stereotype IN ('" + string.Join("','", names) + "')";
            }
            return aCntx.GetDataSet(sql);
        }
    }
}
