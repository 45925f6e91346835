using QuanoLix;

namespace AlfaCore.Rest.v2
{
    public abstract partial class RestClient
    {
        /// <summary>The names of the configured connections, in their order (as Init read them).</summary>
        public AlfaStrArray GetConnectionNames()
        {
            AlfaStrArray names = new AlfaStrArray();
            foreach (RestConnectionInfo conn in Connections)
                names.Add(conn.Name);
            return names;
        }
    }
}
