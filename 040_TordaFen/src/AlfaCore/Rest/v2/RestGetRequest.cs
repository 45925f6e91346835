using System.Collections.Generic;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Request of a REST call that reads meta-model definitions (classes, enumerations). Names
    /// restricts the answer to the definitions with these names; an empty list asks for all
    /// public ones.
    /// </summary>
    public class RestGetRequest : RestRequestBase
    {
        public List<string> Names { get; set; } = new List<string>();
    }
}
