/*
 * Wraps a target object and a function into a command that can be stored and run later, so callers
 * can hold different typed commands behind IServiceActionCommand.
 */
#region

using System;
using Briritor.Extensions.AWSDataGetter.Data.Response;

#endregion

namespace Briritor.Extensions.AWSDataGetter.Commands;

public class ServiceActionCommand<T> : IServiceActionCommand
{
    private T _target;
    private Func<T, DataGetterResponse> _command;

    public ServiceActionCommand(T target, Func<T, DataGetterResponse> command)
    {
        this._target = target;
        this._command = command;
    }

    public DataGetterResponse Execute()
    {
        // The stored function is applied to the stored target on every call, so running the
        // command twice invokes it twice.
        return _command(_target);
    }
}
