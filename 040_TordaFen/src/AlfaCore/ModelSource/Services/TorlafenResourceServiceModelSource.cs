/*
 * Starts a model source over a database. StartService stores the alias and builds the database
 * object through CreateAlfaDatabase, which turns on the compatibility and lock checks before
 * opening the connection. It links the database back to this model source and can check the
 * meta-model version. It then reads the class model and the icons, and starts logging for the
 * alias.
 */
using QuanoLix;
using AlfaCore.ModelSource;

namespace AlfaCore.ModelSource.Services
{
    public class AlfaResourceServiceModelSource : AlfaModelSource
    {
        public AlfaResourceServiceModelSource() : base(true)
        {
        }

        protected AlfaDatabase CreateAlfaDatabase(AlfaMSAlias alias, string applicationID)
        {
            AlfaDatabase ldb = AlfaDatabase.CreateDatabaseObject(alias, applicationID);
            ldb.IsDatabaseCompatibilityCheckRequired = true;
            ldb.IsDatabaseLockCheckRequired = true;
            ldb.OpenBriritorConnection(false);
            return ldb;
        }

        public void StartService(AlfaMSAlias alias, string applicationID)
        {
            
            Alias = alias;
            this.DB = CreateAlfaDatabase(alias, applicationID);
            this.DB.ModelSource = this;
            // This check runs before the class model is read, so an incompatible meta-model
            // version throws before any model or icon data is loaded. It is skipped when
            // CheckProductVersion is false.
            if (CheckProductVersion && !AlfaProductVersion.Check(this.EnvOptions.ProductVersion))
                throw new AlfaSystemException(AlfaError.NOK_AL_MetaModelInvalidVersion,
                    string.Format(Tr.Translate("The meta-model version {0} is incompatible with the current version of the system {1}. \r\nPlease update meta-model."), AlfaProductVersion.ParseVersionToDisplay(EnvOptions.ProductVersion), AlfaProductVersion.ParseVersionToDisplay(AlfaProductVersion.Version)));
            _sourceManager.ReadClassModel();
            _sourceManager.iconManager.ReadFromDatabase();
            AlfaRunTimeEnv.InitBriritorLogging(this.Alias);
        }
    }
}
