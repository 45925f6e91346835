/*
 * Defines a design template for an API culture, with no logic of its own. Each public field is
 * tagged with AlfaDMemberAttribute, which carries a display label, the member name used to read
 * and write the value, and help text. The culture settings cover date, date/time, time and number
 * formats, each chosen from an AlfaApiCulture enum. The free-text patterns and symbols sit next to
 * the format they refine.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{ 
     /// <summary>
     /// AlfaClassAttribute with "AlfaDesignTemplate" marks this type as a template, in the same way
     /// the descriptors below name their templates by assembly-qualified type strings.
     /// </summary>
     [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaApiCultureTemplate
    {
        [AlfaDMemberAttribute("API Culture Name","Name", Description="Specifies the name of the API culture.")]
        public string name;
        /// <summary>
        /// The DesignTemplate argument is an assembly-qualified type name ("type,assembly")
        /// pointing to a separate template for this member, so it is shown through that template
        /// rather than as a plain integer.
        /// </summary>
        [AlfaDMemberAttribute("Tech Info","TechInfo", DesignTemplate="ZendeLin.IxviDexInfoTemplate,ZendeLin", Description="Contains technical information about the implementation.")]
        public int techInfo;
        [AlfaDMemberAttribute("Date Format","DateFormat", Description="Specifies the locale of the date format to display in the REST API interface.")]
        public AlfaApiCulture.DateFormats dateFormat;
        /// <summary>
        /// The description says this pattern is used only when it differs from the locale picked in
        /// dateFormat.
        /// </summary>
        [AlfaDMemberAttribute("Date Pattern","DatePattern", Description="Specifies the date pattern if it deviates from the date pattern of the locale of the Date Format attribute. The date pattern must be compliant with the permissible date formats provided by Briritor BD GmbH.")]
        public string datePattern;
        [AlfaDMemberAttribute("Date/Time Pattern","DateTimePattern", Description="Specifies the date pattern if it deviates from the date pattern of the locale associated with the Date/Time Pattern attribute. The date pattern must be compliant with the permissible date formats provided by Briritor BD GmbH.")]
        public string dateTimePattern;
        [AlfaDMemberAttribute("Time Format","TimeFormat", Description="Specifies the locale of the date format to display in the solution interface.")]
        public AlfaApiCulture.TimeFormats timeFormat;
        [AlfaDMemberAttribute("Time Pattern","TimePattern", Description="Specifies the time pattern if it deviates from the time pattern of the locale of the Date Format attribute. The time pattern must be compliant with the permissible time formats provided by Briritor BD GmbH.")]
        public string timePattern;
        [AlfaDMemberAttribute("Number Format","NumberFormat", Description="Specifies the locale of the number format to display in the REST API interface.")]
        public AlfaApiCulture.NumberFormats numberFormat;
        [AlfaDMemberAttribute("Number Decimal Symbol","NumberDecSeparator", Description="Specifies the decimal symbol (period or comma) for integers and real numbers if it deviates from the default symbol of the locale.")]
        public string numbDecSep;
        /// <summary>
        /// The digit count is held as a string, not an int, so any check or conversion happens
        /// wherever the value is read.
        /// </summary>
        [AlfaDMemberAttribute("Number of Decimal Digits","NumberDecimalDigits", Description="Specifies the number of decimal digits when the number format is customized.")]
        public string numberDecimalDigits;
        [AlfaDMemberAttribute("Number Grouping Symbol","NumberGroupSeparator", Description="Specifies the digit grouping symbol (period or comma) for integers and real numbers if it deviates from the digit grouping symbol of the locale.")]
        public string numbGrSep;
    }
}
