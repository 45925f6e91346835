/*
 * Holds response mappings keyed by string, starting empty, plus the selected report, resource,
 * class and operation.
 */
using QuanoLix;
using System.Collections.Generic;

namespace Briritor.Extensions.APIIntegration
{
    public class ResMapData
    {
        public ResMapData()
        {
            this.ResMappings = new Dictionary<string, List<ResponseMapping>>();
        }

        public Dictionary<string, List<ResponseMapping>> ResMappings;
        public AlfaReference AlfaReport;
        public string SelectedResource;
        public string SelectedClass;
        public string SelectedOperation;

        /// <summary>
        /// Resets only SelectedClass; mappings, report and the other selections are kept.
        /// </summary>
        public void Clear()
        {
            this.SelectedClass = null;
        }
    }
}
