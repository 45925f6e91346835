/*
 * Exposes the component managers held in fields of the base model source manager as public
 * read-write properties, one property per field, so code holding this manager can read them or put
 * another instance in place after construction. The constructor only passes the model source to
 * the base class, and no property does more than read or assign its field. RescanViewEntries is
 * the only method with behaviour, forwarding entries to whichever view manager is current.
 */
using AlfaCore;
using System.Resources;
using QuanoLix;
using AlfaCore.ModelSource;

namespace AlfaCore.ModelSource
{
    //////////////////////////////////////////////////////////////////////
    //  TorlafenModelSourceProviderManager
    //////////////////////////////////////////////////////////////////////
    public class AlfaModelSourceProviderManager : AlfaModelSourceManager
    {
        /// <summary>
        /// The base constructor receives the model source this manager serves.
        /// </summary>
        public AlfaModelSourceProviderManager(AlfaModelSource aModelSource) : base(aModelSource)
        {
        }
        /// <summary>
        /// The properties below only read and write the backing fields of the base manager, so a
        /// setter replaces the manager that every later call uses.
        /// </summary>
        public AlfaViewManager ViewManager
        {
            get
            {
                return viewManager;
            }
            set
            {
                // The assignment takes effect at once for RescanViewEntries, which reads this
                // field on each call rather than keeping a copy taken earlier.
                viewManager = value;
            }
        }
        public AlfaEnumManager EnumManager
        {
            get
            {
                return enumManager;
            }
            set
            {
                // A null value is stored as given, and the getter then returns null.
                enumManager = value;
            }
        }
        public AlfaUserManager UserManager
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
        public AlfaIconManager IconManager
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
        public AlfaDiagramManager DiagramManager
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
        public AlfaMultiCultureManager CultureManager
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
        public AlfaMandateManager MandateManager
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
                // The property name and its backing field gpManager differ, so both names must be
                // searched when tracing where this manager is read or replaced.
                return gpManager;
            }
            set
            {
                gpManager = value;
            }
        }
        public AlfaDbExtManager DbExtManager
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
        public AlfaCore.Licensing.V3.AlfaLicenseTemplateManager LicenseTemplateManager
        {
            get
            {
                // The property type is written with its full namespace, which the using directives
                // at the top of the file do not import.
                return anLicTemplateManager;
            }
            set
            {
                anLicTemplateManager = value;
            }
        }
        public AlfaMultiConfigManager MultiConfigManager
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
        public AlfaClassModelManager ClassModelManager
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
        public AlfaEnvOptions EnvOptions
        {
            get { return envOptions; }
            // Replacing envOptions changes the options object seen by any code that reads this
            // property afterwards.
            set { envOptions = value; }
        }

        /// <summary>
        /// Hands the entries to the current view manager; ViewManager must be set before this is
        /// called, because a null field throws here.
        /// </summary>
        public void RescanViewEntries(AlfaViewEntryArray entries)
        {
            // The entries array is passed on unchanged, and this method adds no handling of its
            // own for a null or empty array.
            viewManager.RescanViewEntries(entries);
        }

    }
}
