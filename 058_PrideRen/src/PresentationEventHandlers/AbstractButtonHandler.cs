/*
 * Base class that gives each button handler the model source, the context reference and the
 * temporary-file list it works with.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.PresentationEventHandlers;

public abstract class AbstractButtonHandler
{
    public readonly AlfaModelSource _ms;
    public readonly AlfaReference _contextReference;
    public AlfaStrArray _tmpFiles;

    public AbstractButtonHandler(AlfaModelSource ms, AlfaReference contextReference, AlfaStrArray tmpFiles)
    {
        _ms = ms;
        _contextReference = contextReference;
        _tmpFiles = tmpFiles;
    }
}
