using System;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// Helpers on the dictionaries the ARIS answers are read into.
    /// </summary>
    public static class BriritorARISHelper
    {
        /// <summary>
        /// Whether the item (an attribute, object or model of an ARIS answer) has the given ARIS
        /// API name, ignoring case.
        /// </summary>
        public static bool DoesDictionaryContainsAPI(IDictionary<string, object> dtItem, string sAPIName)
        {
            object apiName = JsonHelper.GetValueFromDictionary(dtItem, BriritorARISConstants._Apiname, null);
            return apiName != null && string.Equals(apiName.ToString(), sAPIName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
