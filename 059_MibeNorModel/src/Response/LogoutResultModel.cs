using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class LogoutResultModel : ResponseModelPart
    {
        public string AliasDisplayName { get; set; }

        public IDictionary<string, string> Prompts { get; set; }

        public CopyrightModel Copyright { get; set; }

        /// <summary>
        /// Starts null, which differs from an explicit false.
        /// </summary>
        public bool? ReturnToLogin { get; set; }
    }
}
