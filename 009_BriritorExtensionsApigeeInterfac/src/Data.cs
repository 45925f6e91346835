/*
 * Collects everything one import reads from the gateway into one list per kind of record. Each
 * list is created empty along with the object, so readers can append to it directly. Records that
 * link two kinds, such as product to proxy, company to developer or developer to app, sit in their
 * own lists and refer to each other by name or id.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// All that one import reads from the gateway, one list per kind; the lists start empty so the
    /// readers can add to them.
    /// </summary>
    public class Data
    {
        public List<ApigeeAPIProxy> APIProxies { get; set; } = new List<ApigeeAPIProxy>();
        public List<Helpers.APIOperation> APIProxyOperations { get; set; } = new List<Helpers.APIOperation>();
        public List<Helpers.APIOperationMethod> APIProxyOperationMethods { get; set; } = new List<Helpers.APIOperationMethod>();
        public List<ApigeeDeployment> ApigeeDeployments { get; set; } = new List<ApigeeDeployment>();
        public List<ApigeeStat> ApigeeStats { get; set; } = new List<ApigeeStat>();
        public List<ApigeeApp> ApigeeApps { get; set; } = new List<ApigeeApp>();
        public List<ApigeeAppAPIProduct> ApigeeAppAPIProducts { get; set; } = new List<ApigeeAppAPIProduct>();
        public List<ApigeeAppAttribute> AppAttributes { get; set; } = new List<ApigeeAppAttribute>();
        public List<ApigeePolicy> Policies { get; set; } = new List<ApigeePolicy>();
        public List<ApigeeProduct> Products { get; set; } = new List<ApigeeProduct>();
        public List<ApigeeProductAPIProxy> ProductAPIProxies { get; set; } = new List<ApigeeProductAPIProxy>();
        public List<ApigeeProductAttribute> ProductAttributes { get; set; } = new List<ApigeeProductAttribute>();
        public List<ApigeeCompany> Companies { get; set; } = new List<ApigeeCompany>();
        /// <summary>
        /// ApigeeCompanyApp adds nothing to ApigeeApp, so the records are alike; only the list an
        /// app is in separates company apps from developer apps.
        /// </summary>
        public List<ApigeeCompanyApp> CompanyApps { get; set; } = new List<ApigeeCompanyApp>();
        public List<ApigeeCompanyAttribute> CompanyAttributes { get; set; } = new List<ApigeeCompanyAttribute>();
        /// <summary>
        /// Company members link by DeveloperEmail, while developer attributes and apps link by
        /// DeveloperId, so matching them to Developers uses Email in one case and DeveloperId in
        /// the other.
        /// </summary>
        public List<ApigeeCompanyDeveloper> CompanyDevelopers { get; set; } = new List<ApigeeCompanyDeveloper>();
        public List<ApigeeDeveloper> Developers { get; set; } = new List<ApigeeDeveloper>();
        public List<ApigeeDeveloperAttribute> DeveloperAttributes { get; set; } = new List<ApigeeDeveloperAttribute>();
        public List<ApigeeDevelopersApp> DevelopersApp { get; set; } = new List<ApigeeDevelopersApp>();
    }
}
