using QuanoLix; 
using AlfaCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Helpers
{
    public static class AlfaMMExtensions
    {
        /// <summary>
        /// Creates the display name from CultureInfo object
        /// </summary>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public static string GetCultureInfoUIDisplayName(this System.Globalization.CultureInfo cultureInfo)
        {
                return cultureInfo.ThreeLetterWindowsLanguageName + " " + cultureInfo.NativeName;
        }

        /// <summary>
        /// Display names of all CultureInfos defined in the Model
        /// </summary>
        /// <param name="aCntx">IAlfaContext</param>
        /// <returns></returns>
        public static AlfaStrArray GetAllCultureUIDisplayNames(this IAlfaContext aCntx)
        {
                return new AlfaStrArray(AlfaUtils.GetAllLanguages(aCntx.ModelSource).Select(s => s.ThreeLetterWindowsLanguageName + " " + s.NativeName).ToArray());
        }

        /// <summary>
        /// CultureInfo.Name defined in model with this display name
        /// </summary>
        /// <param name="aCntx">IAlfaContext</param>
        /// <param name="UIDisplayName">Display name of the language from Languages model project</param>
        /// <returns></returns>
        public static string GetCultureInfoName(this IAlfaContext aCntx, string UIDisplayName)
        {
            return AlfaUtils.GetAllLanguages(aCntx.ModelSource).FirstOrDefault(
                s => UIDisplayName.Equals(s.ThreeLetterWindowsLanguageName + " " + s.NativeName)
                )?.Name;
        }
        /// <summary>
        /// Results follow the order of the model languages, not of the input; names that match
        /// nothing are skipped.
        /// </summary>
        public static AlfaStrArray GetCultureInfoNames(IAlfaContext aCntx, AlfaStrArray UIDisplayNames)
        {
            var languageNames = new AlfaStrArray();

            if (UIDisplayNames.IsNullOrEmpty())
                return languageNames;

            var allLanguages = AlfaUtils.GetAllLanguages(aCntx.ModelSource);
            languageNames.AddRange(allLanguages.Where(s => UIDisplayNames.Contains(s.ThreeLetterWindowsLanguageName + " " + s.NativeName)).Select(s => s.Name).ToArray());
            return languageNames;
        }
        /// <summary>
        /// Get CultureInfo by UIDisplayName
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="UIDisplayName">Display names</param>
        /// <returns></returns>
        public static System.Globalization.CultureInfo GetCultureInfo(this IAlfaContext aCntx, string UIDisplayName)
        {
            return AlfaUtils.GetAllLanguages(aCntx.ModelSource).FirstOrDefault(
                s => UIDisplayName.Equals(s.ThreeLetterWindowsLanguageName + " " + s.NativeName)
                );
        }
        /// <summary>
        /// Reverse of GetCultureInfoNames: culture names in, display names out, in model language
        /// order.
        /// </summary>
        public static AlfaStrArray GetCultureInfoUIDisplayNames(IAlfaContext aCntx, string[] Names)
        {
            var languageNames = new AlfaStrArray();

            if (Names.IsNullOrEmpty())
                return languageNames;

            var allLanguages = AlfaUtils.GetAllLanguages(aCntx.ModelSource);
            languageNames.AddRange(allLanguages.Where(s => Names.Contains(s.Name)).Select(s => s.ThreeLetterWindowsLanguageName + " " + s.NativeName).ToArray());
            return languageNames;
        }
        /// <summary>
        /// Display name from CultureInfo Name
        /// </summary>
        /// <param name="aCntx">IAlfaContext to get the provided languages of the model</param>
        /// <param name="name">CultureInfo.Name</param>
        /// <returns></returns>
        public static string GetCultureInfoUIDisplayName(this IAlfaContext aCntx, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            var allLanguages = AlfaUtils.GetAllLanguages(aCntx.ModelSource);
            var res = allLanguages.Where(s => s.Name.Equals(name)).FirstOrDefault();
            if (res == null)
                return null;

            return res.ThreeLetterWindowsLanguageName + " " + res.NativeName;
        }

    }
}
