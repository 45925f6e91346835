/*
 * Security levels of a mandate, numbered one to three.
 */
namespace AlfaCore
{
    public enum MandateSecurity
    {
        Low = 1,
        Medium = 2,
        Heigh = 3,
    }
}
