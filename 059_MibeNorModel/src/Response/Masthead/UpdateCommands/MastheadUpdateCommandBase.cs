/*
 * Abstract base for masthead update commands; the protected constructor limits creation to
 * subclasses.
 */
namespace MibeNor.Model.Response.Masthead.UpdateCommands
{
    public abstract class MastheadUpdateCommandBase
    {
        protected MastheadUpdateCommandBase()
        {
        }
    }
}
