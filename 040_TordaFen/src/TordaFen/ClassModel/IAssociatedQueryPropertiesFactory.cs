using System.Collections.Generic;
namespace AlfaCore.ClassModel
{
    public interface IAssociatedQueryPropertiesFactory
    {
        /// <summary>
        /// A null stereotypeName and an empty one select different configuration rows; see the
        /// implementing class.
        /// </summary>
        IEnumerable<AlfaQueryProperty> CreateRolesAndIndicatorsQueryPropertiesForClass(
            string baseClassName, string stereotypeName, string classAliasName,
            bool onlyWithPropertyGroup,
            string evaluationNameAndIndicatorNameSeparator);
#if NET
        /// <summary>
        /// Splits a qualified class name into base name and stereotype before delegating to the
        /// main overload.
        /// </summary>
        public IEnumerable<AlfaQueryProperty> CreateRolesAndIndicatorsQueryPropertiesForClass(
            string qualifiedClassName, string classAliasName,
            bool onlyWithPropertyGroup,
            string evaluationNameAndIndicatorNameSeparator)
        {
            var (baseClassName, stereotypeName) = AlfaClass.ParseClassName(qualifiedClassName);
            return this.CreateRolesAndIndicatorsQueryPropertiesForClass(baseClassName, stereotypeName, classAliasName,
                onlyWithPropertyGroup, evaluationNameAndIndicatorNameSeparator);
        }
#endif
    }
}
