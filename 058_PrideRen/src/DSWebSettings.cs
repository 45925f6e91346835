/*
 * Settings for presentation data sets whose CreateHashKey builds the key through the base overload
 * with the fixed "DS" tag.
 */
using System.Runtime.Serialization ;

namespace PrideRen
{
    [ DataContract]
    public class DSWebSettings : DSBasedWebSettings
    {
        public DSWebSettings()
            : base()
        {
        }

        public static new string CreateHashKey(AlfaPresentationDataSet aPO)
        {
            return CreateHashKey(aPO, "DS");
        }
    }
}
