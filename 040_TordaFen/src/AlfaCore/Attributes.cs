/*
 * Declares three attributes that tag code elements: AlfaClassAttribute gives a class type with an
 * optional subtype, a translation flag and an advanced-mode flag; AlfaMethodAttribute pairs a
 * class type with a method type; AlfaSourceCodeAttribute carries a translation scan mode and the
 * controls to skip. The class and method types can be given either as positional constructor
 * arguments or as the named ClassName and MethodName properties, which read and write the same
 * fields that ClassType and MethodType return.
 */
using System;
using System.Linq;
using QuanoLix;

namespace AlfaCore
{
    [AttributeUsage(AttributeTargets.All)]
    public class AlfaClassAttribute : Attribute
    {
        public const string DesignTemplate = "AlfaDesignTemplate";

        /// <summary>
        /// Shared by ClassType and ClassName, and starts empty, so the parameterless form reports
        /// "" rather than null.
        /// </summary>
        private string type = "";
        public string SubType { get; set; } = "";
        public bool Translatable { get; set; } = true;

        /// <summary>
        /// Set only by the (string, bool) constructor; there is no setter, so the named-argument
        /// form cannot turn it on.
        /// </summary>
        private bool bAllowAdvancedMode;

        public AlfaClassAttribute()
        {
        }
        /// <summary>
        /// The constructors store aType as given, so a null passed here comes back from ClassType
        /// as null; only the ClassName setter turns null into an empty string.
        /// </summary>
        public AlfaClassAttribute(string aType)
        {
            type = aType;
        }
        public AlfaClassAttribute(string aType, string aSubType)
        {
            type = aType;
            SubType = aSubType;
        }
        public AlfaClassAttribute(string aType, bool bAllowAdvancedMode)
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

        /// <summary>The class type, for the named-argument form [AlfaClass(ClassName = ...)].</summary>
        public string ClassName
        {
            get { return type; }
            set { type = value ?? ""; }
        }

        public bool AllowAdvancedMode
        {
            get
            {
                return bAllowAdvancedMode;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AlfaMethodAttribute : Attribute
    {
        /// <summary>Method types of a view handler (filling the view's data, a control's data, a button).</summary>
        public const string OnGetPresentationData = "OnGetPresentationData";
        public const string OnGetControlData = "OnGetControlData";
        public const string OnButtonClick = "OnButtonClick";

        /// <summary>
        /// Both fields start empty and are shared with ClassName and MethodName, so
        /// [AlfaMethod("X", "Y")] and [AlfaMethod(ClassName = "X", MethodName = "Y")] give the same
        /// ClassType and MethodType.
        /// </summary>
        private string classType = "";
        private string type = "";
        public AlfaMethodAttribute()
        {
        }
        public AlfaMethodAttribute(string aClassType, string aType)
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

        /// <summary>
        /// The class and method types, for the named-argument form [AlfaMethod(ClassName = ..., MethodName = ...)].
        /// </summary>
        public string ClassName
        {
            get { return classType; }
            set { classType = value ?? ""; }
        }
        public string MethodName
        {
            get { return type; }
            set { type = value ?? ""; }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AlfaSourceCodeAttribute : Attribute
    {
        /// <summary>
        /// Built from the enum name, e.g. "TorlafenSourceCodeTranslationScan.Skip".
        /// </summary>
        public static readonly string SKIPTRANSLATIONSCAN = "AlfaSourceCodeTranslationScan." + AlfaSourceCodeTranslationScan.Skip.ToString();

        public AlfaSourceCodeTranslationScan ScanMode;
        /// <summary>
        /// Starts as an empty array, so it is never null after the single-argument constructor.
        /// </summary>
        public string[] TranslationSkipControls = new string[0];

        public AlfaSourceCodeAttribute(AlfaSourceCodeTranslationScan ScanMode)
        {
            this.ScanMode = ScanMode;
        }

        /// <summary>
        /// Called with no controls, params passes an empty array; an explicit null argument is
        /// stored as null.
        /// </summary>
        public AlfaSourceCodeAttribute(AlfaSourceCodeTranslationScan ScanMode, params string[] controls)
        {
            this.ScanMode = ScanMode;
            TranslationSkipControls = controls;
        }
    }
}
