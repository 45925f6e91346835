/*
 * Collects string constants naming model classes, so code can refer to a class through an
 * identifier instead of repeating a literal. Only constant fields are declared here. Nothing in
 * this class resolves a name, and a value that matches no class goes unnoticed until it is used.
 */
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Helpers
{
   public class AlfaClasseNames
   {
      public const string RoleTypeConfigClass = "RoleTypeConfig";
      public const string PersonClass = "Person";
      public const string OrgaUnitClass = "OrgaUnit";
      public const string ClassConfigurationClass = "ClassConfiguration";

      /// <summary>
      /// Same string as the ALFA_REPORT class, which holds the CLASS_PROP_USAGE_INFO key.
      /// </summary>
      public const string ReportClass = "ALFA_REPORT";

      /// <summary>
      /// Data capture templates come as a pair: the template class and its details class.
      /// </summary>
      public const string DataCaptureTemplateClass = "ALFA_DATACAPTURETEMPLATE";
      public const string DataCaptureTemplateDetails = "ALFA_DCT_DETAILS";

      /// <summary>
      /// Runtime data capture templates follow the same class-plus-details pairing.
      /// </summary>
      public const string RuntimeDCTClass = "ALFA_RUNTIME_DCT";
      public const string RuntimeDCTDetailsClass = "ALFA_RUNTIME_DCT_DETAILS";

      public const string TimeStatusClass = "TimeStatus";
      public const string IndicatorClass = "Indicator";

      public const string DCTStatus = "ALFA_DCT_STATUS";

      public const string DCTStatusDetails = "ALFA_DCT_STATUS_DETAILS";

      /// <summary>
      /// Values mix casing styles, as in GENERICATTRIBUTE next to IndicatorType, so each is kept
      /// exactly as written.
      /// </summary>
      public const string GenericAttributeClass = "GENERICATTRIBUTE";
      public const string IndicatorType = "IndicatorType";
      public const string EvaluationType = "EvaluationType";
      public const string Platform = "Platform";
      public const string GlobalIndicatorHost = "GlobalIndicatorHost";
      public const string Application = "Application";
      public const string ALFA_ADIF_SCHEME = "ALFA_ADIF_SCHEME";
      public const string ALFA_JOB_SCHEDULE = "ALFA_JOB_SCHEDULE";
      public const string Briritor_DBConnection = "Briritor_DBConnection";
      public const string ALFA_EVENT_BUS = "ALFA_EVENT_BUS";
      public const string ALFA_IDOC_FOLDER = "ALFA_IDOC_FOLDER";
      public const string ALFA_IDOCUMENT = "ALFA_IDOCUMENT";
      public const string InformationFlow = "InformationFlow";
      public const string BusinessSupport = "BusinessSupport";
      public const string TacticalBusinessSupport = "TacticalBusinessSupport";
      public const string Project = "Project";
      public const string ValueNode = "ValueNode";
      public const string ValueArc = "ValueArc";
      public const string Feature = "Feature";
      public const string Domain = "Domain";
      public const string Demand = "Demand";
      public const string ITPolicy = "ITPolicy";
      public const string ICTObject = "ICTObject";
      public const string ServiceProduct = "ServiceProduct";
      public const string BusinessProcess = "BusinessProcess";
      public const string BudgetValue = "BudgetValue";
      public const string CostType = "CostType";
      public const string IncomeType = "IncomeType";
      public const string Currency = "Currency";
      /// <summary>
      /// Same string as the ALFA_TABLE_USAGE class, which holds the OWNER, TABLE_NAME, USAGE_MODE
      /// and INDEX_REBUILD keys.
      /// </summary>
      public const string ALFA_TABLE_USAGE = "ALFA_TABLE_USAGE";
      public const string Role = "Role";
      public const string CashoutValue = "CashoutValue";

      public const string IntegrationConnectionDetails = "IntegrationConnectionDetails";

   }

}
