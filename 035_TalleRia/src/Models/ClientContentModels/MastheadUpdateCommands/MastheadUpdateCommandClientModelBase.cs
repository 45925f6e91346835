/*
 * Abstract base for masthead update commands; each concrete subclass must supply its command name.
 */
namespace TalleRia.Models.ClientContentModels.MastheadUpdateCommands;

public abstract class MastheadUpdateCommandClientModelBase
{
    public abstract string Command { get; }
}
