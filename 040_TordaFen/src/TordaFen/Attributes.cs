using System;
using System.Linq;
using QuanoLix;

namespace TordaFen
{
    /// <summary>
    /// Marks a class with a type string, an optional subtype and an advanced-mode flag; the flag
    /// can only be set through the two-argument bool constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class TorlafenClassAttribute : Attribute
    {
        public const string DesignTemplate = "TorlafenDesignTemplate";

        private string type = "";
        public string SubType { get; set; } = "";
        public bool Translatable { get; set; } = true;

        private bool bAllowAdvancedMode;

        public TorlafenClassAttribute(string aType)
        {
            type = aType;
        }
        public TorlafenClassAttribute(string aType, string aSubType)
        {
            type = aType;
            SubType = aSubType;
        }
        public TorlafenClassAttribute(string aType, bool bAllowAdvancedMode)
        {
            type = aType;
            this.bAllowAdvancedMode = bAllowAdvancedMode;
        }

        public virtual string ClassType
        {
            get
            {
                return type;
            }
        }

        public bool AllowAdvancedMode
        {
            get
            {
                return bAllowAdvancedMode;
            }
        }
    }

    /// <summary>
    /// Tags a method with the class type it belongs to and its method type.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class TorlafenMethodAttribute : Attribute
    {
        private string classType = "";
        private string type = "";
        public TorlafenMethodAttribute(string aClassType, string aType)
        {
            classType = aClassType;
            type = aType;
        }

        public virtual string ClassType
        {
            get
            {
                return classType;
            }
        }
        public virtual string MethodType
        {
            get
            {
                return type;
            }
        }
    }

    /// <summary>
    /// Controls how translation scanning treats a source file; TranslationSkipControls lists
    /// controls to leave out.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class TorlafenSourceCodeAttribute : Attribute
    {
        /// <summary>
        /// Built from the enum name, e.g. "TorlafenSourceCodeTranslationScan.Skip".
        /// </summary>
        public static readonly string SKIPTRANSLATIONSCAN = "TorlafenSourceCodeTranslationScan." + TorlafenSourceCodeTranslationScan.Skip.ToString();

        public TorlafenSourceCodeTranslationScan ScanMode;
        public string[] TranslationSkipControls = new string[0];

        public TorlafenSourceCodeAttribute(TorlafenSourceCodeTranslationScan ScanMode)
        {
            this.ScanMode = ScanMode;
        }

        public TorlafenSourceCodeAttribute(TorlafenSourceCodeTranslationScan ScanMode, params string[] controls)
        {
            this.ScanMode = ScanMode;
            TranslationSkipControls = controls;
        }
    }
}
