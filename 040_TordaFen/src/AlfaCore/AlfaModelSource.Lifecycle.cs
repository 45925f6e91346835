using System.Threading;

namespace AlfaCore
{
	public partial class AlfaModelSource
	{
		/// <summary>
		/// Source name of the vocabulary that holds the meta-model texts.
		/// </summary>
		public const string METAMODEL_VOC_SOURCE = "METAMODEL";

		/// <summary>
		/// Source name of the vocabulary that holds the guide-page texts.
		/// </summary>
		public const string GUIDEPAGES_VOC_SOURCE = "GUIDEPAGES";

		/// <summary>
		/// The model source of the full user this one works for: a restricted source (AlfaDbRestrictedModelSource,
		/// which connects as a restricted database user) gives the source that started it; any other its own.
		/// </summary>
		public virtual AlfaModelSource MainSource => this;

		/// <summary>
		/// True once Clear has run: the source has let its database and managers go.
		/// </summary>
		public bool Cleared { get; private set; }

		/// <summary>
		/// Starts on an attached database as Start(aDb, bInitStaticEnv) does; with bInitRTLicense the
		/// runtime licence is initialised for this source first, as the login overload does it.
		/// </summary>
		public void Start(AlfaDatabase aDb, bool bInitStaticEnv, bool bInitRTLicense)
		{
			if (bInitRTLicense)
			{
				AlfaRunTimeEnv.InitFenlaNex(this);
			}
			Start(aDb, bInitStaticEnv);
		}

		/// <summary>
		/// Writes the instances straight to the database in a database transaction of its own (none
		/// when one is open already), without updating their relations unless asked.
		/// </summary>
		public void UpdateInstancesDirect(AlfaInstArray instances, bool bUpdateRelations = false)
		{
			UpdateInstancesDirect(instances, bUpdateRelations, true);
		}

		/// <summary>Starts a persistent in-memory transaction (the one that is written to the database).</summary>
		public bool StartInMemoryTransaction()
		{
			return StartInMemoryTransaction(true);
		}

		/// <summary>
		/// Starts a batch-job session on the database the caller has already opened and put into
		/// DB. A model source made from a main source has no source manager yet, so one is created
		/// here; then the external sources and the solution are initialised as in Start(AlfaDatabase).
		/// </summary>
		public void StartAsBatchServer()
		{
			this.instanceMutex = new Mutex(false);
			this.lockMutex = new Mutex(false);
			this.SetDbOptions(this.DB);
			this.DB.ModelSource = this;
			if (this._sourceManager == null)
			{
				this._sourceManager = new AlfaModelSourceManager(this);
			}
			this._sourceManager.Init();
			this.extSourceManager.Init();
			this.solution.Init();
		}
	}
}
