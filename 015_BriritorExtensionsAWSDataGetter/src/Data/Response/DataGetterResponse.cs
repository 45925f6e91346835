namespace Briritor.Extensions.AWSDataGetter.Data.Response
{
    /// <summary>
    /// Common base of every reply a data getter command returns, so that the commands of all
    /// services can be run and collected the same way.
    /// </summary>
    public abstract class DataGetterResponse
    {
    }
}
