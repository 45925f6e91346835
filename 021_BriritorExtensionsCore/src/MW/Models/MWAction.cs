/*
 * Lists what to do with an item: nothing, reschedule it, or skip it.
 */
namespace Briritor.Extensions.Core.MW.Models
{
    public enum MWAction
    {
        None,
        Reschedule,
        Skip
    }
}
