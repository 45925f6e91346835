using System.Collections.Generic;
namespace AlfaCore.ClassModel
{
    /// <summary>
    /// The qualified-name overload of <see cref="IAssociatedQueryPropertiesFactory"/>: the interface
    /// declared it as a default interface member, which the .NET Framework runtime (net48) cannot
    /// run, so it stands here as an extension method with the same body, for both frameworks.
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
