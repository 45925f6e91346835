/*
 * Reads and sets lead-language settings. It can write EnableLeadLanguageObjectCapture on a set of
 * instances, and it resolves the StatutoryLanguage setting of a class or stereotype. It also tests
 * whether any stored instance of a class has a LEADLANGUAGE value, and reads that value for one
 * instance. The reference overload of ClassConfigurationEnableLeadLanguageObjectCapture resolves
 * the class and stereotype and then defers to the name overload, which holds the rule.
 */
using QuanoLix;

namespace AlfaCore
{
    public class LeadLanguageManager
    {
        public LeadLanguageManager()
        {
        }

        /// <summary>
        /// The class name is taken from the first reference only and used for the whole update, so
        /// every reference is expected to belong to that class. An empty array returns before any
        /// SQL is run.
        /// </summary>
        public static void EnableLeadLanguage(IAlfaContext aCntx, AlfaRefArray refs, bool bEnable)
        {
            if (refs.Count == 0)
            {
                return;
            }

            string className = aCntx.GetClassName(refs[0]);
            string val = "0";
            if (bEnable == true)
            {
                val = "1";
            }

            string sql = "EnableLeadLanguageObjectCapture = '" + val + "'";
            aCntx.ModelSource.ExecuteUpdateSql(className, refs, sql);
        }

        /// <summary>
        /// Returns false when the reference is null or empty, or when its class or instance cannot
        /// be found. An undefined Stereotype is passed on as an empty string, which selects the
        /// class setting.
        /// </summary>
        public static bool ClassConfigurationEnableLeadLanguageObjectCapture(IAlfaContext aCntx, AlfaReference aRef)
        {
            if (AlfaReference.IsNullOrEmpty(aRef))
            {
                return false;
            }

            AlfaClass cls = aCntx.FindClassById(aRef.ClassId);
            if (cls == null)
            {
                return false;
            }

            AlfaInstance inst = aCntx.GetInstance(aRef);
            if (inst == null)
            {
                return false;
            }

            AlfaStrValue sVal = inst.GetStrValue("Stereotype");
            string stereotypeName = "";
            if (sVal != null && sVal.Defined())
            {
                stereotypeName = sVal.Datum;
            }

            return ClassConfigurationEnableLeadLanguageObjectCapture(aCntx, cls.Name, stereotypeName);
        }

        /// <summary>
        /// A stereotype's own StatutoryLanguage wins when it has a value. With no stereotype, an
        /// unknown stereotype or a stereotype without a value, the class setting applies. An
        /// unknown class name gives false.
        /// </summary>
        public static bool ClassConfigurationEnableLeadLanguageObjectCapture(IAlfaContext aCntx, string className, string stereotype)
        {
            AlfaClass cls = aCntx.ModelSource.FindClassByName(className);

            if (cls != null)
            {
                if (string.IsNullOrEmpty(stereotype))
                {
                    return cls.StatutoryLanguage == true;
                }

                AlfaStereotype s = cls.Stereotypes.Find(stereotype);
                if (s != null)
                {
                    if (s.StatutoryLanguage.HasValue == false)
                    {
                        return cls.StatutoryLanguage == true;
                    }

                    return s.StatutoryLanguage.Value;
                }
                else
                {
                    return cls.StatutoryLanguage == true;
                }
            }

            return false;
        }

        /// <summary>
        /// Asks the database whether at least one row of the class table has a LEADLANGUAGE value,
        /// limiting the query to one row with TOP 1 on SQL Server and with ROWNUM &lt; 2 otherwise.
        /// Classes without a table or without a LEADLANGUAGE property return false without a query.
        /// </summary>
        public static bool ClassInstancesWithLeadLanguage(IAlfaContext aCntx, string className, string stereotype)
        {
            AlfaClass cls = aCntx.FindClassByName(className);

            if (cls == null || !cls.HasTable || cls.GlobalProperties.Contains("LEADLANGUAGE") == false)
            {
                return false;
            }

            string sql = "SELECT";
            if (aCntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
            {
                sql += " TOP 1 ";
            }

            sql += " REFSTR FROM " + cls.DBTableName + " WHERE LEADLANGUAGE IS NOT NULL ";

            // Only classes with a Stereotype property filter on it. A given stereotype is matched
            // with its single quotes doubled for the SQL literal, so A'B becomes STEREOTYPE =
            // 'A''B'. An empty one matches rows whose STEREOTYPE is NULL.
            if (cls.GlobalProperties.Contains("Stereotype"))
            {
                if (!string.IsNullOrEmpty(stereotype))
                {
                    sql += " AND STEREOTYPE = '" + stereotype.Replace("'", "''") + "' ";
                }
                else
                {
                    sql += " AND STEREOTYPE IS NULL ";
                }
            }

            if (aCntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
            {
                sql += " AND ROWNUM < 2";
            }

            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
            bool retVal = false;
            if (ds != null)
            {
                if (ds.Count > 0)
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        public static bool TranslateToPrimaryEnabledForUser(IAlfaContext aCntx)
        {
            bool retVal = false;
            AlfaUser user = aCntx.ModelSource.User;
            if (user != null)
            {
                if (user.UserSettings != null)
                {
                    if (user.UserSettings.CaptureTranslatableContentInCurrentUILanguage)
                    {
                        if (aCntx.ModelSource.DataCulture == 127)
                        {
                            _ = aCntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns 0 when the instance is missing or its LEADLANGUAGE value is absent or undefined.
        /// </summary>
        public static int GetInstanceLeadLanguage(IAlfaContext aCntx, AlfaReference aRef)
        {
            int retVal = 0;
            AlfaInstance inst = aCntx.ModelSource.GetInstance(aRef);
            if (inst != null)
            {
                AlfaIntValue iVal = inst.GetIntValue("LEADLANGUAGE");
                if (iVal != null)
                {
                    if (iVal.Defined())
                    {
                        retVal = iVal.Datum;
                    }
                }
            }

            return retVal;
        }
    }
}
