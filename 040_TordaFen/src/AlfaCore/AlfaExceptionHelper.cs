/*
 * Helpers that unwrap one level of InnerException and build an error's message from its translated
 * description, optionally formatted with arguments.
 */
using QuanoLix;
using System;
using System.Data.Common;
using System.Linq;

namespace AlfaCore;

public static class AlfaExceptionHelper
{
    /// <summary>
    /// Goes down only one level; an exception with no inner exception returns itself.
    /// </summary>
    public static Exception GetInnerException(this Exception ex)
    {
        Exception result = ex;

        if (ex.InnerException != null)
            result = ex.InnerException;

        return result;
    }

    public static string GetMessage(AlfaError anError)
    {
        string msg = anError.GetDescription();

        if (msg != "")
            msg = Tr.Translate(msg);

        return msg;
    }

    /// <summary>
    /// When the error has a description, its translated text is formatted with args, and a
    /// formatting failure there propagates. When the description is empty, a string first argument
    /// is used as the format for the rest, e.g. ("{0} rows", 3) gives "3 rows"; a failure on this
    /// path is logged and leaves the empty message.
    /// </summary>
    public static string GetMessage(AlfaError anError, params object[] args)
    {
        string msg = anError.GetDescription();

        if (msg != "")
            msg = string.Format(Tr.Translate(msg), args);
        else if (args != null && args.Length > 0)
        {
            if (args[0] is string format)
            {
                try
                {
                    msg = string.Format(format, args.Skip(1).ToArray());
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
                }
            }
        }        

        return msg;
    }
}
