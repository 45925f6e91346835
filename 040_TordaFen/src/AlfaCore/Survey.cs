using QuanoLix;
using System;
using System.Globalization;
using System.Collections;

namespace AlfaCore
{
    /// <summary>
    /// Represents a survey. A survey is defined by an object class and a set of objects.
    /// </summary>
    public class Survey : IComparable, IAlfaDesignLightInfo
    {

        /// <summary>
        /// Generated tech names are this prefix followed by a new guid.
        /// </summary>
        public const string Prefix = "Survey:";
        /// <summary>
        /// The object class base.
        /// </summary>
        public AlfaClass BaseClass;
        /// <summary>
        /// Technical name
        /// </summary>
        public string TechName = "Survey";
        /// <summary>
        /// The class hierarchy.
        ///</summary>
        public AlfaClassArray Classes = new AlfaClassArray();
        /// <summary>
        /// The enumerators associated with the classes
        /// </summary>
        public AlfaEnumArray Enums = new AlfaEnumArray();
        /// <summary>
        /// The edit views associated with the class hierarchy.
        /// </summary>
        public AlfaViewDefArray EditViews = new AlfaViewDefArray();
        /// <summary>
        /// The wizards associated with the class hierarchy.
        /// </summary>
        public AlfaWizardDefArray Wizards = new AlfaWizardDefArray();
        /// <summary>
        /// The class settings
        /// </summary>
        public AlfaClassSettingsArray ClassSettingsArray = new AlfaClassSettingsArray();
        /// <summary>
        /// The workflow templates.
        /// </summary>
        public AlfaWorkflowTemplateArray WorkflowTemplates = new AlfaWorkflowTemplateArray();
        /// <summary>
        /// The reports.
        /// </summary>
        public AlfaReportArray Reports = new AlfaReportArray();

        /// <summary>
        /// Access rights for ObjectView
        /// </summary>
        public AlfaObjectViewDefArray ObjectViews = new AlfaObjectViewDefArray();

        /// <summary>
        /// Object conversions
        /// </summary>
        public AlfaPublicationDefArray Publications = new AlfaPublicationDefArray();

        /// <summary>
        /// Initializes a new instance of the <see cref="Survey"/> class.
        /// </summary>
        public Survey(AlfaClass aClass)
        {
            // A non-empty SystemTag on the class becomes the tech name. Otherwise a new name is
            // generated and written back into the tag, so any later survey built from the same
            // class gets the same tech name.
            BaseClass = aClass;
            if (aClass != null)
            {
                if (aClass.TechInfo.SystemTag != "")
                {
                    TechName = aClass.TechInfo.SystemTag;
                }
                else
                {
                    SetNewTechName();
                    aClass.TechInfo.SystemTag = TechName;
                }
                // The base class is always the first entry of the class hierarchy.
                Classes.Add(aClass);
            }
            else
                SetNewTechName();
        }

        /// <summary>
        /// Without a base class, Name reports "Unknown" and the tech name is always newly
        /// generated.
        /// </summary>
        public Survey()
        {
            SetNewTechName();
        }

        private void SetNewTechName()
        {
            TechName = Prefix + AlfaGuid.New();
        }

        /// <summary>
        /// Gets the class base name.
        /// </summary>
        /// <value>
        /// The name or "Unknown" if this instance not have a base class.
        /// </value>
        public string Name
        {
            get
            {
                if (BaseClass != null)
                    return BaseClass.Name;
                return "Unknown";
            }
        }

        AlfaAccessibility IAlfaDesignLightInfo.Accessibility 
        {
            get { return AlfaAccessibility.Hidden; }
            set { }
        }

        Visibility IAlfaDesignLightInfo.Visibility 
        {
            get { return Visibility.NotTranslatable; }
            set { }
        }
        /// <summary>
        /// The keys are fixed container names. Classes and Enums are not part of this collection.
        /// </summary>
        public AlfaNameObjectCollection GetAllContainers()
        {
            return new AlfaNameObjectCollection()
            {
                { "EditView", EditViews},
                { "ClassSettings", ClassSettingsArray},
                { "ObjectViews", ObjectViews},
                { "Wizards", Wizards},
                { "WorkflowTemplates", WorkflowTemplates},
                { "Reports", Reports},
                { "Publications", Publications},
            };
        }
        #region IComparable Members

        /// <summary>
        /// Accepts either a plain name string or another Survey, so surveys can be sorted or looked
        /// up by name. Any other type fails the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is string)
            {
                return Name.CompareTo(obj);
            }
            return Name.CompareTo(((Survey)obj).Name);
        }

        #endregion

        /// <summary>
        /// Equality looks only at Name, so two surveys over classes with the same name are equal
        /// even if their tech names differ. A string argument is compared with the name directly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                return Name.Equals(obj);
            }
            Survey other = obj as Survey;
            return other != null && Name.Equals(other.Name);
        }

        public override string ToString()
        {
            return Name.ToString();
        }

        /// <summary>
        /// Hashes Name only, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }

    /// <summary>
    /// A strong typed array of Survey objects.
    /// </summary>
    public class SurveyArray : AlfaObjectArray
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyArray"/> class.
        /// </summary>
        public SurveyArray() : base(4)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyArray"/> class.
        /// </summary>
        /// <param name="aSize">Initial array size.</param>
        public SurveyArray(int aSize) : base(aSize)
        { }

        /// <summary>
        /// Gets or sets the <see cref="TordaFen.Survey"/> at the specified index.
        /// </summary>
        public new Survey this[int index]
        {
            get { return (Survey)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Gets a unique name based on a prefix.
        /// </summary>
        /// <param name="aPrefix">The prefix.</param>
        public string GetUniqueName(string aPrefix)
        {
            // Only the presence of a name matters here, so surveys with duplicate names simply
            // overwrite each other in the table.
            Hashtable tempTable = new Hashtable();
            for(int i = 0; i < Count; i++)
            {
                tempTable[this[i].Name] = this[i];
            }

            if (tempTable[aPrefix] == null)
                return aPrefix;

            // Suffixes are tried upwards from 1 until one is free. For example, if "Report" and
            // "Report_1" exist, "Report_2" is returned. The loop always ends, because the table
            // holds only Count names.
            int idx = 1;
            while (true)
            {
                string result = aPrefix + "_" + idx.ToString(CultureInfo.InvariantCulture);
                if (tempTable[result] == null)
                    return result;
                idx++;
            }
        }
    }
}
