using TordaFen.Program.License;
using TordaFen;
using System.Resources;
using QuanoLix;
using TordaFen.ModelSource;

namespace TordaFen.ModelSource
{
    //////////////////////////////////////////////////////////////////////
    //  TorlafenModelSourceProviderManager
    //////////////////////////////////////////////////////////////////////
    public class TorlafenModelSourceProviderManager : TorlafenModelSourceManager
    {
        /// <summary>
        /// The base constructor receives the model source this manager serves.
        /// </summary>
        public TorlafenModelSourceProviderManager(TorlafenModelSource aModelSource) : base(aModelSource)
        {
        }
        /// <summary>
        /// The properties below only read and write the backing fields of the base manager, so a
        /// setter replaces the manager that every later call uses.
        /// </summary>
        public TorlafenViewManager ViewManager
        {
            get
            {
                return viewManager;
            }
            set
            {
                viewManager = value;
            }
        }
        public TorlafenEnumManager EnumManager
        {
            get
            {
                return enumManager;
            }
            set
            {
                enumManager = value;
            }
        }
        public TorlafenUserManager UserManager
        {
            get
            {
                return userManager;
            }
            set
            {
                userManager = value;
            }
        }
        public TorlafenIconManager IconManager
        {
            get
            {
                return iconManager;
            }
            set
            {
                iconManager = value;
            }
        }
        public TorlafenDiagramManager DiagramManager
        {
            get
            {
                return diagramManager;
            }
            set
            {
                diagramManager = value;
            }
        }
        public TorlafenMultiCultureManager CultureManager
        {
            get
            {
                return cultureManager;
            }
            set
            {
                cultureManager = value;
            }
        }
        public TorlafenMandateManager MandateManager
        {
            get
            {
                return mandateManager;
            }
            set
            {
                mandateManager = value;
            }
        }
        public GuidePagesManager GuidePagesManager
        {
            get
            {
                return gpManager;
            }
            set
            {
                gpManager = value;
            }
        }
        public TorlafenDbExtManager DbExtManager
        {
            get
            {
                return dbExtManager;
            }
            set
            {
                dbExtManager = value;
            }
        }
        public TordaFen.Licensing.V3.TorlafenLicenseTemplateManager LicenseTemplateManager
        {
            get
            {
                return anLicTemplateManager;
            }
            set
            {
                anLicTemplateManager = value;
            }
        }
        public TorlafenMultiConfigManager MultiConfigManager
        {
            get
            {
                return multiConfigManager;
            }
            set
            {
                multiConfigManager = value;
            }
        }
        public TorlafenClassModelManager ClassModelManager
        {
            get
            {
                return classModelManager;
            }
            set
            {
                classModelManager = value;
            }
        }
        public TorlafenEnvOptions EnvOptions
        {
            get { return envOptions; }
            set { envOptions = value; }
        }

        /// <summary>
        /// Hands the entries to the current view manager; ViewManager must be set before this is
        /// called, because a null field throws here.
        /// </summary>
        public void RescanViewEntries(TorlafenViewEntryArray entries)
        {
            viewManager.RescanViewEntries(entries);
        }

    }
}
