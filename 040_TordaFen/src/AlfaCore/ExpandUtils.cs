using System;
using QuanoLix;
using AlfaCore.Events;

namespace AlfaCore
{
    /// <summary>
    /// Picture names of the designers' explorer nodes that depend on the object shown: its kind
    /// (the type name without the Alfa/ADIF_/AEMF_ prefix and the Def/Template suffix) and, for
    /// objects with a life cycle, its state ("ConditionActive", "WorkflowPlan").
    /// </summary>
    public static class ExpandUtils
    {
        public static string GetObjectExplNodePicture(AlfaExecObjectDef anObject)
        {
            return GetKind(anObject) + anObject.State.ToString();
        }

        public static string GetObjectExplNodePicture(AEMF_EventTemplate anObject)
        {
            return GetKind(anObject) + anObject.State.ToString();
        }

        public static string GetWorkflowTemplateExplNodePicture(AlfaWorkflowTemplate aTemplate)
        {
            return "Workflow" + aTemplate.State.ToString();
        }

        public static string GetAdifExplNodePicture(object anObject)
        {
            return GetKind(anObject);
        }

        private static string GetKind(object anObject)
        {
            string name = anObject.GetType().Name;
            foreach (string prefix in new[] { "Alfa", "ADIF_", "AEMF_" })
            {
                if (name.StartsWith(prefix, StringComparison.Ordinal) && name.Length > prefix.Length)
                {
                    name = name.Substring(prefix.Length);
                    break;
                }
            }
            foreach (string suffix in new[] { "Def", "Template" })
            {
                if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                {
                    name = name.Substring(0, name.Length - suffix.Length);
                    break;
                }
            }
            return name;
        }
    }
}
