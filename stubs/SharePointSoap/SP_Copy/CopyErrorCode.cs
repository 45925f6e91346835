// Stand-in for the generated CopyErrorCode of SharePoint's Copy web service.
namespace SP_Copy
{
    public enum CopyErrorCode
    {
        Success,
        DestinationInvalid,
        DestinationMWS,
        SourceInvalid,
        DestinationCheckedOut,
        InvalidUrl,
        Unknown,
    }
}
