/*
 * Property bag filled during query semantic analysis. It names a class and property, its special
 * usage type, the values used, and the UsedAsExceptOf flag.
 */
using System.Collections.Generic;
namespace AlfaCore.QuerySemanticAnalysis
{
    public class QueryPropertyUsedActionArgs
    {
        public string ClassName { set; get; }
        public string PropertyName { set; get; }
        public SpecialUsagePropertyType UsageType { set; get; }
        public IList<string> UsedValues { set; get; }
        public bool UsedAsExceptOf { set; get; }
    }
}
