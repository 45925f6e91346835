/*
 * Declares product-related enums: numbered product versions, the product kinds carried in session
 * info, and whether the server runs as an application or as a service.
 */
namespace AlfaCore
{
    using System.Security;
    using System.Security.Cryptography;
    using System.DirectoryServices;
    using System.DirectoryServices.Protocols;
    using System.IO.Compression;
    using System.Security.Principal;
    using System.Diagnostics.CodeAnalysis;
    using Novell.Directory.Ldap;

    using QuanoLix;
    using AlfaCore.ModelSource.ModelSourceServices;
    using MibeNor;
    using ObveVo;
    using System.Text.Json;
    using HtmlAgilityPack;

    public enum AlfaProductVersions
    {
        /// <summary>
        /// Each version's value equals the digits in its name, and the values rise in declaration
        /// order, so comparing them as numbers follows that order. Unspecified 0 sorts below all of
        /// them.
        /// </summary>
        Unspecified = 0,
        V10000 = 10000,
        V10001 = 10001,
        V10002 = 10002,
        V10010 = 10010,
        V10011 = 10011,
        V10020 = 10020,
        V10021 = 10021,
        V10022 = 10022,
        V10030 = 10030,
        V10031 = 10031,
        V10040 = 10040,
        V10041 = 10041,
        V10042 = 10042,
        V10050 = 10050,
        V10051 = 10051,
        V10060 = 10060,
        V10061 = 10061,
        V10070 = 10070,
        V10090 = 10090,
        V10091 = 10091,
        V10110 = 10110,
        V10111 = 10111,
        V10112 = 10112,
        V10113 = 10113,
        V10130 = 10130,
        V10131 = 10131,
        V10150 = 10150,
        V11000 = 11000,
        V11001 = 11001,
        V11010 = 11010,
        V11020 = 11020,
        V11030 = 11030,
        V11040 = 11040,
        V11050 = 11050,
        V11060 = 11060,
        V11070 = 11070,
        V11071 = 11071,
        V11072 = 11072,
        V11080 = 11080,
        V11090 = 11090,
        V11091 = 11091,
        V11092 = 11092,
    }

    public enum AlfaProducts
    {
        /// <summary>
        /// WebApplication to AlfaServer run 1 to 10, and the later members jump to 14, 15 and 16,
        /// so 11 to 13 name no product.
        /// </summary>
        Unspecified = 0,
        WebApplication,
        Admin,
        Developer,
        ExpandWindows,
        ExpandWeb,
        REST_API,
        BatchJob,
        AdifJob,
        WfJob,
        AlfaServer,
        /// <summary>
        /// The product manager (ZenviRex) calling the SCIM end points of the web API.
        /// </summary>
        ProductManagerZenviRex = 14,
        /// <summary>The product whose database archives record a case-insensitive collation (the archive manager).</summary>
        Core = 15,
        Workbench = 16,
    }

    public enum AlfaServerRunMode
    {
        /// <summary>
        /// Application is 0, so it is the run mode of any unset field.
        /// </summary>
        Application,
        Service,
    }
}
