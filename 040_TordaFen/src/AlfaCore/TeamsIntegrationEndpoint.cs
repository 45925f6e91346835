namespace AlfaCore
{
    /// <summary>
    /// One Graph endpoint of the internal Teams configuration: its URL (a format string whose
    /// placeholders the caller fills) and the permission scope it needs.
    /// </summary>
    public class TeamsIntegrationEndpoint
    {
        public TeamsIntegrationEndpointNames Name { get; set; }

        public string Url { get; set; } = "";

        public EndpointScope Scope { get; set; } = new EndpointScope();

        /// <summary>Graph permission an endpoint needs.</summary>
        public class EndpointScope
        {
            /// <summary>Permission name, e.g. "ChannelMessage.Send".</summary>
            public string Name { get; set; } = "";

            /// <summary>True when the permission is delegated (acts as the signed-in user).</summary>
            public bool IsDelegated { get; set; } = false;
        }
    }
}
