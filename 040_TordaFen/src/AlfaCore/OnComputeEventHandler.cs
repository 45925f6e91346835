/*
 * Delegate for a compute event that receives one string.
 */
namespace AlfaCore
{
    public delegate void OnComputeEventHandler(string aStr);
}
