#if !NET
using System.Collections.Generic;
namespace AlfaCore.ClassModel
{
    /// <summary>
    /// net48 polyfill: the .NET Framework runtime has no default interface members, so there the
    /// qualified-name overload of <see cref="IAssociatedQueryPropertiesFactory"/> is this extension,
    /// with the same body as the interface's default member on net10.0.
    /// </summary>
    public static class AssociatedQueryPropertiesFactoryExtensions
    {
        public static IEnumerable<AlfaQueryProperty> CreateRolesAndIndicatorsQueryPropertiesForClass(
            this IAssociatedQueryPropertiesFactory factory,
            string qualifiedClassName, string classAliasName,
            bool onlyWithPropertyGroup,
            string evaluationNameAndIndicatorNameSeparator)
        {
            var (baseClassName, stereotypeName) = AlfaClass.ParseClassName(qualifiedClassName);
            return factory.CreateRolesAndIndicatorsQueryPropertiesForClass(baseClassName, stereotypeName, classAliasName,
                onlyWithPropertyGroup, evaluationNameAndIndicatorNameSeparator);
        }
    }
}
#endif
