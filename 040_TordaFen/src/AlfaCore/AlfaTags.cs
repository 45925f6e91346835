namespace AlfaCore;

/// <summary>
/// Names of the XML attributes that the rights classes (AlfaIPRights and its neighbours) read and write.
/// Inferred from the callers: each constant is compared with an attribute name in ReadXml and
/// written as that attribute in WriteXml, so the attribute is named after the value it holds.
/// </summary>
public static class AlfaTags
{
    /// <summary>Attribute holding the profile id.</summary>
    public const string Profile = "Profile";

    /// <summary>Attribute holding the rights (a number or a comma-separated list of rights names).</summary>
    public const string Rights = "Rights";

    /// <summary>Attribute holding the class name.</summary>
    public const string ClassName = "ClassName";
}
