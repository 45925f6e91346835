/*
 * Element attribute holding an optional tab index, null by default.
 */
using Newtonsoft.Json;

namespace TalleRia.Models.SimpleControlModels
{
    public class EditSearchDevExtremeElementAttr
    {
        public int? Tabindex { get; set; } = null;
    }
}
