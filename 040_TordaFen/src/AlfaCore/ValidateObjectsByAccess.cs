/*
 * Three-way choice, Default, Yes or No, for validating objects by access.
 */
namespace AlfaCore
{
    public enum ValidateObjectsByAccess
    {
        Default, 
        Yes,
        No, 
    }
}
