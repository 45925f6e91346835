namespace ObveVo;

/// <summary>
/// Represents the browser url resolver. It allows to resolve physical file path and the related alias for the download operation.
/// </summary>
public interface IInternalBrowserUrlResolver
{
    (string physicalFilePath, string aliasFileName) GetPhysicalFileDownloadProps(string anUrl);
    /// <summary>
    /// Paired with RemovePublicationPageSource; a file set here stays in effect until it is
    /// removed.
    /// </summary>
    void SetPublicationPageSourceFile(string aFilePath);
    void RemovePublicationPageSource();
}

/// <summary>
/// Lets callers plug in or replace the resolver used during rendering; the setter means the
/// resolver can change between calls.
/// </summary>
public interface IInternalBrowserUrlResolverSource
{
    /// <summary>
    /// Settable so the rendering side can attach a resolver before a render and clear it
    /// afterwards.
    /// </summary>
    IInternalBrowserUrlResolver InternalBrowserUrlResolver { get; set; }
}
