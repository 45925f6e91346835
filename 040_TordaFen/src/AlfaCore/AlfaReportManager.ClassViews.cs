using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaReportManager
    {
        /// <summary>
        /// The views of the loaded reports that apply to the class (ApplyToClass "Class" or
        /// "Class:Stereotype"), each named once; the report handlers offer them as chart views.
        /// </summary>
        public AlfaStrArray GetClassViews(string aClassName)
        {
            AlfaStrArray result = new AlfaStrArray();
            for (int i = 0; i < reports.Count; i++)
            {
                AlfaReport report = reports[i];
                string applyTo = report.ApplyToClass ?? "";
                int colon = applyTo.IndexOf(':');
                if (colon >= 0)
                    applyTo = applyTo.Substring(0, colon);
                string view = report.View;
                if (applyTo == aClassName && !string.IsNullOrEmpty(view) && !result.Contains(view))
                    result.Add(view);
            }
            return result;
        }
    }
}
