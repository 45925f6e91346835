/*
 * Creates an application-level SubView and takes no input.
 */
namespace PrideRen.SubViews
{
    public interface IApplicationLevelSubviewFactory
    {
        SubView Create();
    }
}
