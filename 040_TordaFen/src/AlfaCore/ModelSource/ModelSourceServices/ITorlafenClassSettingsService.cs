using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    /// <summary>
    /// Interface to provide class UI settings
    /// </summary>
    public interface IAlfaClassSettingsService
    {

        /// <summary>
        /// Get class Ui settings for global view scheme
        /// </summary>
        /// <param name="aFullClassName">Full class name</param>
        /// <param name="bMatchClassStereotype">Whether the class stereotype must also be matched</param>
        /// <returns>Class Ui settings</returns>
        AlfaClassSettings GetClassSettings(string aFullClassName, bool bMatchClassStereotype = false);

        /// <summary>
        /// Get class Ui settings
        /// </summary>
        /// <param name="aScheme">View scheme</param>
        /// <param name="aFullClassName">Full class name</param>
        /// <param name="bMatchClassStereotype">Whether the class stereotype must also be matched</param>
        /// <returns>Class Ui settings</returns>
        AlfaClassSettings GetClassSettings(AlfaViewScheme aScheme, string aFullClassName, bool bMatchClassStereotype = false);

        /// <summary>
        /// Get class Ui settings by class name and stereotype name
        /// </summary>
        /// <param name="aClassName">Name of class</param>
        /// <param name="aStereotypeName">Stereotype of class</param>
        /// <returns>Class Ui settings</returns>
        AlfaClassSettings GetClassSettings(string aClassName, string aStereotypeName);

        /// <summary>
        /// Create default class UI settings.
        /// TorlafenClassSettings object must be destroyed by the caller.
        /// </summary>
        /// <param name="aClassName">Class name</param>
        /// <returns>Default class UI settings</returns>
        AlfaClassSettings GetDefaultClassSettings(string aClassName);

        /// <summary>
        /// Get the picture about a class
        /// </summary>
        /// <param name="aClassName">Class name</param>
        /// <returns>class picture</returns>
        string GetClassPic(string aClassName);

        /// <summary>
        /// Get the name of property selector for a class
        /// </summary>
        /// <param name="aClassName">Class name</param>
        /// <returns>The name of selector</returns>
        string GetClassSelector(string aClassName);

        /// <summary>
        /// The provider is a delegate, so property type information is only fetched if the
        /// implementation calls it.
        /// </summary>
        string GetClassPropertySelector(string aClassName, string aPropName, System.Func<AlfaProperty> propTypeInfoProvider);

        /// <summary>
        /// Same name and property key as the selector lookup above, with the property supplied
        /// through a delegate.
        /// </summary>
        bool ShouldHideClassPropertySelector(string aClassName, string aPropName, System.Func<AlfaProperty> propProvider);
    }
}
