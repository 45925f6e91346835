/*
 * Holds, as constants of SolutionFactory, the model names that its solution code uses, so each
 * name is spelled in one place for that class.
 */
namespace ITPlanSolution
{
    /// <summary>
    /// Names of the meta-model classes, attributes and values that the architecture plan (solution)
    /// functions work with.
    /// </summary>
    public partial class SolutionFactory
    {
        /// <summary>
        /// Each value is its constant's name in Pascal case without underscores; for example,
        /// SOLUTION_LOCAL_COMPONENT holds "SolutionLocalComponent". As const fields, these values
        /// are compiled into every caller, so a changed value takes effect elsewhere only once
        /// those callers are rebuilt.
        /// </summary>
        public const string APPLICATION = "Application";
        public const string BASE = "Base";
        public const string BUSINESS_DATA_USAGE = "BusinessDataUsage";
        public const string BUSINESS_SERVICE = "BusinessService";
        public const string BUSINESS_SERVICES = "BusinessServices";
        public const string CHECK_IN_PROTOCOL = "CheckInProtocol";
        public const string CHECK_IN_STATUS = "CheckInStatus";
        public const string COMPONENT = "Component";
        public const string DATA = "Data";
        public const string DELETED = "Deleted";
        /// <summary>
        /// END_DATE, START_DATE, NAME, OBJECT and VERSION hold the same text as the like-named
        /// constants of SolDef. They are separate fields, though, so changing one leaves the others
        /// as they are.
        /// </summary>
        public const string END_DATE = "EndDate";
        public const string FROM_OWNER = "FromOwner";
        public const string INFORMATION_FLOW = "InformationFlow";
        public const string INVENTORY_OBJECT = "InventoryObject";
        public const string NAME = "Name";
        public const string OBJECT = "Object";
        public const string OBJECT_STATE = "ObjectState";
        public const string OWNER = "Owner";
        public const string PERIPHERAL = "Peripheral";
        public const string PLATFORM = "Platform";
        public const string PROJECT = "Project";
        public const string PROJECT_ARCH = "ProjectArch";
        public const string PROVIDER = "Provider";
        public const string ROUTED_SERVICES = "RoutedServices";
        public const string SERVICES = "Services";
        public const string SOLUTION_APPLICATION = "SolutionApplication";
        public const string SOLUTION_BUSINESS_SERVICE = "SolutionBusinessService";
        public const string SOLUTION_BUSINESS_SUPPORT = "SolutionBusinessSupport";
        public const string SOLUTION_COMPONENT = "SolutionComponent";
        public const string SOLUTION_LOCAL_COMPONENT = "SolutionLocalComponent";
        public const string START_DATE = "StartDate";
        public const string TO_OWNER = "ToOwner";
        public const string UPDATING = "Updating";
        public const string VARIANT = "Variant";
        public const string VARIANT_OF = "VariantOf";
        public const string VERSION = "Version";
        public const string WITHDRAWN = "Withdrawn";
    }
}
