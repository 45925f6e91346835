/*
 * Dialog that reads, writes or removes meta model data in a local Redis instance through an
 * AlfaRedisProviderMM. The constructor opens the connection pool and builds the provider; on
 * failure it shows the error and disposes the form. The controls unlock step by step: loading
 * fills the sorted combo box and disables the rest, picking an entry enables the three radio
 * buttons, and checking one enables Execute. Each Execute rebuilds the storage manager from the
 * current selection in InitMetaModel. It then runs the checked operation, either for one meta
 * model part or for all of them when "All" is chosen.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Providers.Bridge;
using ZendeLin;
using FenriDor.Providers.Redis;
using BellaTra;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using StackExchange.Redis.Extensions.Core;
using StackExchange.Redis.Extensions.Core.Abstractions;
using StackExchange.Redis.Extensions.Core.Configuration;
using StackExchange.Redis.Extensions.Core.Implementations;
using StackExchange.Redis.Extensions.Newtonsoft;
using System;
using System.Linq;
using System.Windows.Forms;

namespace EvlaVex.RedisService
{
    public partial class RedisServiceDlg : Form
    {
        AlfaModelSource _modelSource;   // model source
        AlfaMetaModelInfo _metaModelInfo; // meta model info
        IAlfaMMStorageManagerBridge _storageManager; // storage manager
        IProviderMM _provider; // mm provider
        readonly AlfaMetaModelInfo.Contents _contents; // read or write contents
        /// <summary>
        /// The first entry, "All", selects the whole-model operations; every other entry must equal
        /// one of the strings compared in InitMetaModel, since the selection is matched by string.
        /// </summary>
        string[] _metaModelInfoArray = { "All" ,"ContainsEnvOptions", "ContainsClassModel", "ContainsDbExtensions",
                                        "ContainsMultiCultures", "ContainsAPICultures", "ContainsPresentationModel",
                                        "ContainsPublications", "ContainsReports", "ContainsEventTemplates", "ContainsWorkflows",
                                        "ContainsADIFSchemes", "ContainsDiagrams", "ContainsDataWorkbenches", "ContainsIcons",
                                        "ContainsReferenceData", "ContainsVocabularies" }; // for combobox
        /// <summary>
        /// The field initializer can use the constants declared below because they are compile-time
        /// constants. Keys are prefixed with REDIS_PREFIX and use database 0 through a single
        /// pooled connection.
        /// </summary>
        private RedisConfiguration _redisConfiguration = new RedisConfiguration // redis configuration
        {
            Name = REDIS_NAME,
            Password = REDIS_PASSWORD,
            AllowAdmin = REDIS_ALLOW_ADMIN,
            Ssl = REDIS_SSL,
            ConnectTimeout = REDIS_CONNECT_TIME_OUT,
            SyncTimeout = REDIS_SYNC_TIME_OUT,
            Database = 0,
            Hosts = new RedisHost[]{
                new() {
                    Host = REDIS_HOST,
                    Port = REDIS_PORT
                }
            },
            PoolSize = 1,
            KeyPrefix = REDIS_PREFIX,
            IsDefault = REDIS_IS_DEFAULT,
        };
        private const string REDIS_NAME = "Briritor-WEB";
        private const string REDIS_PASSWORD = "<redis-password>";
        private const string REDIS_PREFIX = "BriritorWEB_";
        private const string REDIS_HOST = "localhost";
        private const bool REDIS_ALLOW_ADMIN = true;
        private const bool REDIS_SSL = false;
        private const bool REDIS_IS_DEFAULT = true;
        private const int REDIS_PORT = 6379;
        private const int REDIS_CONNECT_TIME_OUT = 6000;
        /// <summary>
        /// 1,000,000 ms is about 16.7 minutes for a synchronous Redis call before it times out.
        /// </summary>
        private const int REDIS_SYNC_TIME_OUT = 1000000; //ms

        public RedisServiceDlg(AlfaModelSource modelSource)
        {
            InitializeComponent();
            // Must be set before any Execute, since InitMetaModel reads ExpandManager from it.
            _modelSource = modelSource;
            InitRedisProvider();
        }
        // INITIALIZE FUNCTION-------------------------------------------------------------
        private void InitRedisProvider()
        {
            try
            {
                var redisConnection = new RedisConnectionPoolManager(_redisConfiguration);
                // Subscribed before the connectivity check so that the pool is also released when
                // the failure path below calls Dispose.
                Disposed += (s, e) => redisConnection.Dispose();
                if (!redisConnection.GetConnection().IsConnected)
                {
                    throw new Exception("Unable to connect to the redis database. Please, check your redis server, or contact the support.");
                }

                // Server enumeration covers all servers of any role and throws if one is
                // unreachable.
                var strategy = new ServerEnumerationStrategy
                {
                    Mode = ServerEnumerationStrategy.ModeOptions.All,
                    TargetRole = ServerEnumerationStrategy.TargetRoleOptions.Any,
                    UnreachableServerAction = ServerEnumerationStrategy.UnreachableServerActionOptions.Throw
                };

                // MaxValueLength comes from the configuration's default, because the initializer
                // above does not set it.
                var redisService = new AlfaCore.Providers.Redis.AlfaRedisMMStorage(new RedisDatabase(redisConnection, new NewtonsoftSerializer(), strategy, dbNumber: _redisConfiguration.Database, maxvalueLength: _redisConfiguration.MaxValueLength, keyPrefix: _redisConfiguration.KeyPrefix));
                _provider = new AlfaCore.Providers.Redis.AlfaRedisProviderMM(redisService);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                AlfaGui.ShowError(ex.Message);
                // Disposing inside the constructor leaves _provider null, and the caller receives
                // an already disposed form.
                Dispose();
            }
        }

        // METHODS TO MAKE THE FUNCTION PIECE OF CODE EASIER--------------------------------------------------------
        private void InitMetaModel()
        {
            // Object.Equals compares the selected string by value; a null selection counts as not
            // "All" and builds an info with every flag false.
            if (!Equals(cmbxMetaModel.SelectedItem,"All"))
            {
                // Exactly one Contains flag is true, the one whose name equals the selection; for
                // example, picking ContainsReports sets only ContainsReports. Developers get the
                // Standard type, everyone else gets Config.
                _metaModelInfo = new AlfaMetaModelInfo()
                {
                    Type = _modelSource.ExpandManager.IsDeveloper ? AlfaMetaModelInfo.Types.Standard : AlfaMetaModelInfo.Types.Config,
                    ContainsEnvOptions = Equals(cmbxMetaModel.SelectedItem, "ContainsEnvOptions") ? true : false,
                    ContainsClassModel = Equals(cmbxMetaModel.SelectedItem, "ContainsClassModel") ? true : false,
                    ContainsDbExtensions = Equals(cmbxMetaModel.SelectedItem, "ContainsDbExtensions") ? true : false,
                    ContainsMultiCultures = Equals(cmbxMetaModel.SelectedItem, "ContainsMultiCultures") ? true : false,
                    ContainsAPICultures = Equals(cmbxMetaModel.SelectedItem, "ContainsAPICultures") ? true : false,
                    ContainsPresentationModel = Equals(cmbxMetaModel.SelectedItem, "ContainsPresentationModel") ? true : false,
                    ContainsPublications = Equals(cmbxMetaModel.SelectedItem, "ContainsPublications") ? true : false,
                    ContainsReports = Equals(cmbxMetaModel.SelectedItem, "ContainsReports") ? true : false,
                    ContainsEventTemplates = Equals(cmbxMetaModel.SelectedItem, "ContainsEventTemplates") ? true : false,
                    ContainsWorkflows = Equals(cmbxMetaModel.SelectedItem, "ContainsWorkflows") ? true : false,
                    ContainsADIFSchemes = Equals(cmbxMetaModel.SelectedItem, "ContainsADIFSchemes") ? true : false,
                    ContainsDiagrams = Equals(cmbxMetaModel.SelectedItem, "ContainsDiagrams") ? true : false,
                    ContainsDataWorkbenches = Equals(cmbxMetaModel.SelectedItem, "ContainsDataWorkbenches") ? true : false,
                    ContainsIcons = Equals(cmbxMetaModel.SelectedItem, "ContainsIcons") ? true : false,
                    ContainsReferenceData = Equals(cmbxMetaModel.SelectedItem, "ContainsReferenceData") ? true : false,
                    ContainsVocabularies = Equals(cmbxMetaModel.SelectedItem, "ContainsVocabularies") ? true : false,
                };

                _metaModelInfo.Filter = new IxviDexInfoFilter
                {
                    FullIfEmpty = false
                };

                // The filtered source built from the single flag is handed to the bridge; the
                // "All" branch passes no source.
                var source = AlfaMMDesignManager.GetFilteredMetaModel(_modelSource, _metaModelInfo, _modelSource.ExpandManager.IsDeveloper);
                _storageManager = new AlfaMMStorageManagerBridge(_modelSource, _provider, source);
            }
            else
                _storageManager = new AlfaMMStorageManagerBridge(_modelSource, _provider);

        }

        // EVENT FUNCTIONS-------------------------------------------------------------------------
        private void OnLoad(object sender, EventArgs e)
        {
            // The combo box is Sorted, so the list shows in alphabetical order rather than in the
            // order of the array.
            for (int i = 0; i < _metaModelInfoArray.Length; i++)
                cmbxMetaModel.Items.Add(_metaModelInfoArray[i]);

            // Everything but the combo box starts disabled; sldCmbxMetaModel and the radio
            // CheckedChanged handlers enable the controls in turn.
            btnRedisExec.Enabled = false;  
            rbtnWrite.Enabled = false;
            rbtnRead.Enabled = false;    
            rbtnRemove.Enabled = false;
        }

        private void OnExecute(object sender, EventArgs e)
        {

            Cursor.Current = Cursors.WaitCursor;
            try
            {

                DateTime startTime = DateTime.Now; // Bắt đầu đo thời gian

                // The three radio buttons share the form as their container, so at most one is
                // checked and only one operation runs.
                if (rbtnWrite.Checked == true)
                {
                    WriteMetaModel();
                }
                if (rbtnRead.Checked == true)
                {
                    ReadMetaModel();
                }
                if (rbtnRemove.Checked == true)
                {
                    RemoveMetaModel();
                }

                // The measured span covers everything the operation call does, including any
                // confirmation or message it shows.
                double duration = (DateTime.Now - startTime).TotalMilliseconds; // Đo thời gian chạy

                // Hiển thị thời gian chạy lên giao diện
                AlfaGui.ShowInfo("Excecution Time: " + duration.ToString() + " ms");
            }
            catch (Exception ex)
            {
                // Errors from any operation, including storage manager failures, are logged and
                // shown here, and the form stays open.
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                AlfaGui.ShowError(ex.Message);
            }
            finally
            {
                // Restored in finally so that an exception does not leave the wait cursor showing.
                Cursor.Current = Cursors.Default;
            }
        }

        private void RemoveMetaModel()
        {
            // If the user declines, nothing is built or removed, yet OnExecute still reports the
            // execution time.
            if (AlfaGui.ShowWarningYesNo("Are you sure you want to delete this data from redis"))
            {
                InitMetaModel();
                if (!Equals(cmbxMetaModel.SelectedItem, "All"))
                {
                    // Single-part removal shows no success message; only the "All" branch does.
                    _storageManager.RemoveMetaModel(_metaModelInfo);
                }
                else
                {
                    _storageManager.RemoveAllMetaModel();
                    AlfaGui.ShowInfo(Tr.Translate("The selected data(s) has been deleted successfully."));
                }
            }
        }

        private void WriteMetaModel()
        {
            // Rebuilt on every call so that the storage manager reflects the current combo
            // selection.
            InitMetaModel();
            if (!Equals(cmbxMetaModel.SelectedItem, "All"))
            {
                _storageManager.WriteMetaModel(_metaModelInfo);
                AlfaGui.ShowInfo(Tr.Translate("The selected data has been readed successfully."));
            }
            else
            {
                // For "All", _metaModelInfo is not rebuilt, and the bridge was built without a
                // filtered source.
                _storageManager.WriteAllMetaModel();
                AlfaGui.ShowInfo(Tr.Translate("All datas has been readed successfully."));
            }

        }
        private void ReadMetaModel() 
        {
            // Uses the same selection logic as WriteMetaModel but calls the read methods instead.
            InitMetaModel();
            if (!Equals(cmbxMetaModel.SelectedItem, "All"))
            {
                _storageManager.ReadMetaModel(_metaModelInfo);
                AlfaGui.ShowInfo(Tr.Translate("The selected data has been readed successfully."));
            }
            else
            {
                _storageManager.ReadAllMetaModel();
                AlfaGui.ShowInfo(Tr.Translate("All datas has been readed successfully."));
            }
        }



        // COMBOX BOX AND RADIO BUTTON-------------------------------------------------------------------------------
        private void sldCmbxMetaModel(object sender, EventArgs e)
        {
            // Any selection, including "All", unlocks all three operations.
            rbtnWrite.Enabled = true;
            rbtnRead.Enabled = true;
            rbtnRemove.Enabled = true;
        }

        private void CheckedRbtnWrite(object sender, EventArgs e)
        {
            // CheckedChanged also fires on uncheck, but another radio button is then checked, so
            // leaving Execute enabled stays consistent.
            btnRedisExec.Enabled = true;
        }

        private void CheckedRbtnRead(object sender, EventArgs e)
        {
            btnRedisExec.Enabled = true;
        }    

        private void CheckedRbtnRemove(object sender, EventArgs e)
        {
            btnRedisExec.Enabled = true;
        }
    }
}
