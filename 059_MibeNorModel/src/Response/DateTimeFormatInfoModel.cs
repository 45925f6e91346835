/*
 * Record pairing a date pattern with a time pattern.
 */
using Newtonsoft.Json;

namespace MibeNor.Model.Response
{
    public record DateTimeFormatInfoModel(string DateFormatPattern, string TimeFormatPattern)
    {
    }
}
