using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen;

public partial class AlfaPresentationApp
{
    /// <summary>
    /// Which page Home.aspx opens for the user. The choice is passed in the home_source url
    /// parameter and kept in the user's settings row (ALFA_USER_SETTINGS.HOME_SOURCE, where the
    /// model has that property), so it stays in effect for later visits.
    /// </summary>
    public static class HomePageSource
    {
        public const string ClassName = "ALFA_USER_SETTINGS";
        public const string PropertyName = "HOME_SOURCE";

        /// <summary>
        /// The short names used by the menu commands stand for the same sources as the long
        /// ones (Splash = SplashScreen, Dash = StartDashboard, GVBrowser = StartGuideView); Home
        /// is the default page, decided by the application.
        /// </summary>
        public enum SourceType
        {
            Default = 0,
            SplashScreen = 1,
            StartDashboard = 2,
            StartGuideView = 3,
            GPBrowser = 4,
            ApplicationLogo = 5,
        }

        /// <summary>
        /// The home source stored for the user of anApp; Default when none is stored, when the
        /// model has no such property or the value is not a known source.
        /// </summary>
        public static SourceType GetFromDb(AlfaPresentationApp anApp)
        {
            AlfaModelSource ms = anApp?.ModelSource;
            if (ms == null || ms.User == null || ms.FindPropertyByName(ClassName, PropertyName) == null)
                return SourceType.Default;
            AlfaSql sql = new AlfaSql(ClassName, "");
            sql.Where = "USER = '" + ms.User.Reference.ToString().Replace("'", "''") + "'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return SourceType.Default;
            AlfaInstance inst = ms.GetActualInstance(ds[0].Reference);
            if (inst == null)
                return SourceType.Default;
            AlfaStrValue sv = inst.GetStrValue(PropertyName);
            SourceType type;
            if (sv != null && sv.Defined() && Enum.TryParse(sv.Datum, true, out type) && Enum.IsDefined(typeof(SourceType), type))
                return type;
            return SourceType.Default;
        }

        /// <summary>
        /// Stores aType as the home source of the user of anApp, in the user's settings row
        /// (created when missing). Nothing is stored when the model has no such property.
        /// </summary>
        public static void SaveToDb(AlfaPresentationApp anApp, SourceType aType)
        {
            AlfaModelSource ms = anApp?.ModelSource;
            if (ms == null || ms.User == null || ms.FindPropertyByName(ClassName, PropertyName) == null)
                return;
            AlfaClass cls = ms.FindClassByName(ClassName);
            if (cls == null)
                return;
            AlfaSql sql = new AlfaSql(ClassName, "");
            sql.Where = "USER = '" + ms.User.Reference.ToString().Replace("'", "''") + "'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            ms.StartInMemoryTransaction(true);
            bool bCommit = false;
            try
            {
                AlfaInstance inst;
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    inst = ms.CreateInstance(cls);
                    inst.PutValue("USER", ms.User.Reference);
                }
                else
                    inst = ms.GetInstanceForUpdate(ds[0].Reference);
                if (inst != null)
                {
                    inst.PutValue(PropertyName, aType.ToString());
                    bCommit = true;
                }
            }
            finally
            {
                ms.EndInMemoryTransaction(bCommit);
            }
        }
    }
}
