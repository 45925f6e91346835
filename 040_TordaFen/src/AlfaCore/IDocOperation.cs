/*
 * Operations on a document, numbered from one: Download and Open.
 */
namespace AlfaCore
{
    public enum IDocOperation
    {
        Download = 1,
        Open = 2,
    };
}
