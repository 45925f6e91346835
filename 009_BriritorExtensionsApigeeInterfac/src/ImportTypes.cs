/*
 * Gives the display labels for the kinds of Apigee data that can be imported, as constants usable
 * in switch cases.
 */
namespace Briritor.Extensions.ApigeeInterface
{
    public static class ImportTypes
    {
		public const string APIProxy = "API Proxies";
		public const string Apps = "Applications";
		public const string Stats = "Statistics";
		public const string Policy = "Policies";
		public const string APIProduct = "API Products";
		public const string Company = "Companies";
		public const string Developer = "Developers";
	}
}
