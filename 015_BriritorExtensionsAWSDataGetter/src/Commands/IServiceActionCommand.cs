/*
 * Declares a command contract whose single call produces a DataGetterResponse.
 */
#region

using Briritor.Extensions.AWSDataGetter.Data.Response;

#endregion

namespace Briritor.Extensions.AWSDataGetter.Commands
{
    public interface IServiceActionCommand
    {
        DataGetterResponse Execute();
    }
}
