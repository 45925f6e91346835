using System;
using System.Xml.Serialization;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    /// <summary>
    /// How a record set is pulled from the service: a table, a report or a database view. None is
    /// the first member and so the default (zero) value, which an unset field carries.
    /// </summary>
    public enum ServiceNowFetchType
    {
        None, Table, Report, DatabaseView
    }

    /// <summary>
    /// Value type of an imported field. Each member has a fixed number, so existing members must
    /// keep their values when new ones are added.
    /// </summary>
    public enum ADIFXML_DataType
    {
        /// <summary>
        ///     Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        ///     String
        /// </summary>
        String = 1,

        /// <summary>
        ///     Text
        /// </summary>
        Text = 2,

        /// <summary>
        ///     Date
        /// </summary>
        Date = 3,

        /// <summary>
        ///     Real
        /// </summary>
        Real = 4,

        /// <summary>
        ///     Integer
        /// </summary>
        Integer = 5,

        /// <summary>
        ///     Boolean
        /// </summary>
        Boolean = 6,

        /// <summary>
        ///     String Array
        /// </summary>
        StringArray = 7,

        /// <summary>
        ///     Reference
        /// </summary>
        Reference = 8,

        /// <summary>
        ///     DateTime
        /// </summary>
        DateTime = 9,

        /// <summary>
        ///     CData
        /// </summary>
        CData = 10,

        /// <summary>
        ///     Decimal
        /// </summary>
        Decimal = 11,

        /// <summary>
        ///     Float
        /// </summary>
        Float = 12
    }

}
