/*
 * Pairs a caught exception with the user session id it belongs to.
 */
using System;

namespace MibeNor.Model.Request;

public class ExceptionResponseEvent
{
    public Exception? Exceptions { get; set; }

    public string? UserSessionID { get; set; }
}
