using QuanoLix;

namespace AlfaCore.Rest.v2
{
    public partial class RestResponse
    {
        /// <summary>
        /// The answer as JSON; empty values are written only when the request asked for them.
        /// </summary>
        public string ToJson()
        {
            return JsonUtils.SerializeObject(this, WriteEmptyValues);
        }
    }
}
