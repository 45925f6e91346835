/*
 * Contract for producing a class's role-type and indicator-type query properties, implemented by
 * the factory in this namespace.
 */
using System.Collections.Generic;
namespace AlfaCore.ClassModel
{
    public interface IAssociatedQueryPropertiesFactory
    {
        IEnumerable<AlfaQueryProperty> CreateRolesAndIndicatorsQueryPropertiesForClass(
            string baseClassName, string stereotypeName, string classAliasName,
            bool onlyWithPropertyGroup,
            string evaluationNameAndIndicatorNameSeparator);
    }
}
