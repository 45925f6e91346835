/*
 * Describes one client script call by variable name, method name, constructor flag and named
 * parameters. The setters are private, so instances are filled only through Create.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class LegacyScriptModel
    {
        /// <summary>
        /// Static method which constructs LegacyScriptModel with all the required fields
        /// </summary>
        public static LegacyScriptModel Create(string aVarName, string aMethodName, bool bConstructor, Dictionary<string, object> paramaters)
        {
            LegacyScriptModel legacyScriptModel = new LegacyScriptModel();
            legacyScriptModel.VarName = aVarName;
            legacyScriptModel.MethodName = aMethodName;
            legacyScriptModel.IsConstructor = bConstructor;
            // A null dictionary keeps the default empty one, so Params is never null; a non-null
            // one is stored by reference, not copied.
            if (paramaters != null)
                legacyScriptModel.Params = paramaters;

            return legacyScriptModel;
        }

        public string VarName { get; private set; } = string.Empty;
        public bool IsConstructor { get; private set; }
        public string MethodName { get; private set; } = string.Empty;
        public Dictionary<string, object> Params { get; private set; } = new Dictionary<string, object>();
    }
}
