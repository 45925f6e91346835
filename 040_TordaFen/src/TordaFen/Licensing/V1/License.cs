using System;
using System.Collections.Generic;
using QuanoLix;
using System.Linq;
using AlfaExpandModule = AlfaCore.Design.ExpandModule;


namespace AlfaCore.Licensing.V1
{
    /// <summary>
    /// Component-based license. Module and developer checks look up entries in
    /// FenlaNex.Components.
    /// </summary>
    public class License : IAlfaLicense
    {
        public License()
        {
            // Valid() compares against this exact string, so a default instance counts as valid.
            ApplicationVersion = "ALF 9.12";
            Customer = "";
            FenlaNex = new AlfaLicense();
        }

        public bool HasClasses(AlfaStrArray classes)
        {
            return true;
        }

        public string ApplicationVersion { get; private set; }

        public string Customer { get; set; }

        public AlfaLicense FenlaNex { get; set; }
        public bool IsPartner { get; set; }

        /// <summary>
        /// Get Instances count of a particular class
        /// </summary>
        /// <param name="aClassName"></param>
        /// <returns></returns>
        public int GetClassMaxInstancesCount(string aClassName)
        {
            // Returns int.MinValue, while GetMaxClassInstancesCount returns Int32.MaxValue.
            return int.MinValue;
        }

        /// <summary>
        /// True when any component is enabled, whatever its key.
        /// </summary>
        public bool HasExpand => FenlaNex.Components.Any(c => c.Enabled);
        public bool HasDeveloper
        {
            get
            {
                // The key is matched case-insensitively. SingleOrDefault throws if two components
                // share the key "developer".
                Component developerComponent = FenlaNex.Components.SingleOrDefault(c => c.ComponentKey.ToLowerInvariant().Equals("developer"));
                return developerComponent != null && developerComponent.Enabled;

            }
        }
        public bool HasExpandModule(AlfaExpandModule.Types aType)
        {
            // The enum member name serves as the component key, so ClassDesigner matches
            // "classdesigner". Undefined enum values give a null name and return false.
            string name = Enum.GetName(typeof(AlfaExpandModule.Types), aType);
            if (name != null)
            {
                Component moduleComponent = FenlaNex.Components.SingleOrDefault(c => c.ComponentKey.ToLowerInvariant().Equals(name.ToLowerInvariant()));
                return moduleComponent != null && moduleComponent.Enabled;
            }
            return false;
        }

        public KeyVersion LicVersion => KeyVersion.V1;
        /// <summary>
        /// Is this a valid license for the Application
        /// </summary>
        /// <returns></returns>
        public bool Valid()
        {
            // Ordinal comparison: case and culture differences make the license invalid.
            return string.Compare(ApplicationVersion, "ALF 9.12", StringComparison.Ordinal) == 0;
        }

        public int GetMaxClassInstancesCount(string aClassName)
        {
            return Int32.MaxValue;
        }
        

        public int GetMaxConcurrentUserCount()
        {
            return Int32.MaxValue;
        }

        public void CheckValidity(DateTime aDate)
        {
        }
    }
    //Overall License
    public class AlfaLicense
    {
        /// <summary>
        /// Defaults are valid from now (UTC) for Int32.MaxValue days, with empty collections so
        /// callers can enumerate them without null checks.
        /// </summary>
        public AlfaLicense()
        {
            Id = 0;
            IsPartner = false;

            FunctionalPackages = new List<FuncPackage>();
            DefaultUserLimis = new List<UserClass>();
            Mandates = new Mandate();
            Components = new List<Component>();
            ExpansionSets = new List<ExpansionSet>();

            ValidFrom = DateTime.UtcNow;
            ValidDays = Int32.MaxValue;
        }

        public int Id { get; set; }

        /// <summary>
        /// Is this a partner license or sale license
        /// </summary>
        public bool IsPartner { get; set; }

        /// <summary>
        /// Contains the list of free DLCs
        /// </summary>
        public List<FuncPackage> FunctionalPackages { get; set; }
        /// <summary>
        /// contain down loadable packages
        /// </summary>
        public List<ExpansionSet> ExpansionSets { get; set; }

        public Mandate Mandates { get; set; }
        
        public DateTime ValidFrom { get; set; }

        public int ValidDays { get; set; }
        /// <summary>
        /// default User Limits for all packages
        /// </summary>
        public List<UserClass> DefaultUserLimis { get; set; }

        /// <summary>
        /// This kind of loaded at a later stage and not provided with license
        /// </summary>
        public List<Component> Components { get; set; }
    }

    public class FuncPackage : BaseClass
    {
        public FuncPackage()
        {
            Id = 0;
            Description = "Briritor Base Package";
        }
    }


    public class Component : BaseClass
    {
        public Component()
        {
            Id = 0;
            ComponentKey = "ClassDesigner";
            Description = "Class Designer";
        }

        public UserClass Users { get; set; }

        /// <summary>
        /// Is this Component Enabled or disabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// The unique key of the component
        /// </summary>
        public string ComponentKey { get; set; }

    }

    public class UserClass
    {
        private UserTypes _userType;

        /// <summary>
        /// Type of the user
        /// </summary>
        public UserTypes UserType
        {
            get { return _userType; }
            // Setting UserType also sets Description for the three known types. Other values leave
            // the previous Description unchanged.
            set
            {
                _userType = value;

                switch (value)
                {
                    case UserTypes.AccessUser:
                        Description = "Access User";
                        break;
                    case UserTypes.AnalysisUser:
                        Description = "Analysis User";
                        break;
                    case UserTypes.BusinessUser:
                        Description = "Business User";
                        break;
                }
            }
        }

        /// <summary>
        /// Textual description of the user class
        /// </summary>
        public string Description { get; private set; }


        /// <summary>
        /// Number of licenses available for this particular user class
        /// </summary>
        public int UserCount { get; set; }


        /// <summary>
        /// Number of concurrent users for this particular user class
        /// </summary>
        public int UserConcurrentCount { get; set; }
    }

    public class ExpansionSet : BaseClass
    {
        public ExpansionSet()
        {
            Id = 0;
            Description = "";
        }
    }

    public class Mandate
    {
        /// <summary>
        /// Amounf of Mandtaes
        /// </summary>
        public int Amount { get; set; }
    }

    public class BaseClass
    {
        public int Id { get; set; }

        public string Description { get; set; }
    }
}
