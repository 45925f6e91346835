/*
 * Exception raised by batch download when a selected notification row yields no files, carrying a
 * translated message; the protected constructor lets the Serializable type be rebuilt by runtime
 * serialization.
 */
using System;
using System.Runtime.Serialization;

using QuanoLix;

namespace PrideRen.ViewHandlers;

[Serializable]
public class EventNotificationNothingToDownloadException : AlfaSolutionException
{
    public EventNotificationNothingToDownloadException(string aMessage)
        : base(aMessage)
    {
    }

    protected EventNotificationNothingToDownloadException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
