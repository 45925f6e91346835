/*
 * Wraps one browser request as a JSON body plus session, trace and upload data that callers fill
 * in. The event type, subtype, url and skin version are read from the body by key on each access,
 * so they follow any change to RequestBody. Reads work when there is no body. SetEventType needs
 * one, so RequestBody must be assigned before the type is written.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace MibeNor.Model.Request;

public class BrowserRequestEvent
{
    public const string TypeAttribute = "type";

    public const string SubTypeAttribute = "subtype";

    public const string EventTag = "event";

    public const string LogoutContentType = "logout";

    public const string UrlPropertyName = "url";

    public const string UrlQueryPropertyName = "urlQuery";

    private const string ClientViewSkinVersionPropertyName = "clientViewSkinVersion";

    public const string RequestId = "requestId";

    /// <summary>
    /// The getters read only this object. The setter keeps the assigned reference, so later edits
    /// to that JObject show up in every read.
    /// </summary>
    private JObject? _requestBody;

    public bool IsDuplicatedSessionId { get; init; }

    public bool IsCreatedFromURL { get; init; }

    public bool IsStateTransferredFromOtherSession { get; set; }

    public bool IsNavigationToHistory { get; set; }

    public JObject? RequestBody
    {
        get
        {
            return this._requestBody;
        }
        set
        {
            this._requestBody = value;
        }
    }

    public string? ClientViewSkinVersion
    {
        get
        {
            // A null body or a missing key gives null rather than an exception.
            return (string?)this.RequestBody?[ClientViewSkinVersionPropertyName];
        }
    }

    public string? ReturnUrl
    {
        get
        {
            return (string?)this.RequestBody?[UrlPropertyName];
        }
    }

    public string? QueryString
    {
        get
        {
            return (string?)this.RequestBody?[UrlQueryPropertyName];
        }
    }

    /// <summary>
    /// Some clents could POST some media properties to provide additional information about the client environment and its surrouding
    /// conditions. This properties could be processed by server side to customize the view according to the client's media characteristics.
    /// </summary>
    public ClientMediaModel? Media { get; set; }

    /// <summary>
    /// Keeps data specific to the type of request
    /// </summary>
    public object? RequestSpecificData { get; set; }

    public string GetEventAttribute(string attrName)
    {
        // Uses the same lookup as the properties above, but a null body, a missing key or a JSON
        // null all end as an empty string, so GetEventType and GetEventSubType never return null.
        return ((string?)this._requestBody?[attrName]) ?? string.Empty;
    }

    public string GetEventType()
    {
        return this.GetEventAttribute(TypeAttribute);
    }

    public string GetEventSubType()
    {
        return this.GetEventAttribute(SubTypeAttribute);
    }

    public void SetEventType(string anEventType)
    {
        // Reads succeed when there is no body, but a write needs an object to store into.
        if (this._requestBody is null) throw new InvalidOperationException("Request body is null.");

        // A null argument is stored as the text None, and GetEventType then returns it.
        this._requestBody[TypeAttribute] = anEventType ?? "None";
    }

    public ICollection<string>? UploadedFileIDs { get; set; }

    # region HTTP Request Context
    /// <summary>
    /// Init-only, so the session id cannot change once object construction ends.
    /// </summary>
    public string SessionId { get; init; } = string.Empty;

    public string BrowserSpecificID { get; set; } = string.Empty;

    public string TraceIdentifier { get; set; } = string.Empty;
    #endregion
}
