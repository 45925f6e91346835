/*
 * Apigee_Assistant_Property holds string keys and Apigee_Assistant holds the matching values as
 * typed properties. The key for Function is the text Functions, not the constant's name. TimeUnit
 * has a key but no matching property in Apigee_Assistant.
 */
namespace Briritor.Extensions.ApigeeInterface
{
    public class Apigee_Assistant_Property
    {
        public const string Connection = "Connection";
        public const string Environment = "Environment";
        public const string Dimension = "Dimension";
        public const string Function = "Functions";
        public const string Metric = "Metric";
        public const string Filter = "Filter";
        public const string ImportType = "ImportType";
        public const string DataConnection = "DataConnection";
        public const string TransactionHistoryPeriod = "TransactionHistoryPeriod";
        public const string EditDataConnection = "EditDataConnection";
        public const string TimeUnit = "TimeUnit";
    }
    /// <summary>
    /// Environment, Dimension, ImportType and EditDataConnection are arrays, while the other
    /// settings are single strings. TransactionHistoryPeriod is an int that is 0 until set.
    /// </summary>
    public class Apigee_Assistant
    {
        public string Connection { get; set; }
        public string[] Environment { get; set; }
        public string[] Dimension { get; set; }
        public string Function { get; set; }
        public string Metric { get; set; }
        public string Filter { get; set; }
        public int TransactionHistoryPeriod { get; set; }
        public string DataConnection { get; set; }

        public string[] ImportType { get; set; }
        public string[] EditDataConnection { get; set; }

    }
}
