namespace ZalveDor.SAML
{
    /// <summary>
    /// The SAML 2.0 protocol bindings of an SSO or logout end point; ProtocolBindingsTypeUtils maps
    /// each to its binding URN and back.
    /// </summary>
    public enum ProtocolBindings
    {
        HTTPPOST,
        HTTPRedirect,
        Artifact,
        SOAP
    }
}
