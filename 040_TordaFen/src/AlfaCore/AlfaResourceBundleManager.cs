/*
 * Keeps the in-memory list of resource bundle sets and keeps it in step with rows of the
 * model-source class named by CLASS_NAME, where each row holds a set's name, its XML tag as type
 * and its XML-serialised content. The lookup methods reload the list from the database whenever it
 * is empty. AddObject and RemoveObject edit the list, and RemoveObject queues deletions of
 * persisted sets in RemovedObjects. SaveIntoDatabase deletes those rows and writes new or changed
 * sets inside an in-memory transaction, clearing the change markers only on success. MergeContent
 * copies sets from another manager, and WriteXml/ReadXml carry the whole list as two serialised
 * strings.
 */
using System.Linq;
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;
using AlfaCore;
using AlfaCore.ResourceBundles;

namespace AlfaCore
{
	/// <summary>
	/// Summary description for AlfaCore.AlfaResourceBundleManager.
	/// </summary>
	public class AlfaResourceBundleManager : IAlfaXmlSerializable, ModelSource.ModelSourceServices.IResourceBundleProviderService
	{
        #region Properties
        /// <summary>
        /// Serves both as the XML element tag and as the model-source class that holds the bundle
        /// rows.
        /// </summary>
        public const string CLASS_NAME = "ALFA_RESOURCE_BUNDLES";
		/// <summary>
		/// Model source that supplies the class list, the data queries and the transactions for
		/// every database method here.
		/// </summary>
		private AlfaModelSource _MS;
		public string XmlElementTag
        {
            get
            {
                return AlfaResourceBundleManager.CLASS_NAME;
            }
        }
        #endregion Properties

        #region Attributes
        /// <summary>
        /// Working list; a set with an empty Reference has no database row yet.
        /// </summary>
        public ResourceBundles.ResourceBundleSetArray ResourceBundleSets = new ResourceBundleSetArray();

        // collects references of removed bundle sets to delete them on save
        public AlfaRefArray RemovedObjects = new AlfaRefArray();
        #endregion Attributes

        #region Constructors
        public AlfaResourceBundleManager(AlfaModelSource ms)
		{
			_MS = ms;
		}

		/// <summary>
		/// Only empties the list; RemovedObjects is left as it is, so queued deletions survive a
		/// reload.
		/// </summary>
		public void Clear()
		{
			this.ResourceBundleSets.Clear();
		}

		public void AddObject(ResourceBundles.ResourceBundleSet obj)
		{
			// Null is ignored.
			if (obj != null)
			{
				var resBundle = (AlfaCore.ResourceBundles.ResourceBundleSet)obj;
				this.ResourceBundleSets.Add(resBundle);
			}
		}

		public void UpdateObject(ResourceBundles.ResourceBundleSet obj)
		{
			// Writes only this set, then rebuilds the whole list from the database, so objects
			// held from before the call are no longer the ones in the list.
			SaveIntoDatabase(obj);
			this.ReadFromDatabase();
		}
        #endregion Constructors

        /// <summary>
        /// Maps a stored or XML type tag to a new empty set, ignoring case; a blank or unrecognised
        /// tag gives null, and callers such as ReadObject skip such rows.
        /// </summary>
        public ResourceBundleSet CreateBundleSet(string aXmlTag)
        {
            ResourceBundleSet resBundleSet = null;
            if (string.IsNullOrWhiteSpace(aXmlTag))
                return resBundleSet;

            if (string.Equals(aXmlTag, "OpenAPISpecification", StringComparison.OrdinalIgnoreCase))
                resBundleSet = new ResourceBundles.OASResourceBundleSet();

            if (string.Equals(aXmlTag, "ResourceBundleSetGrid", StringComparison.OrdinalIgnoreCase))
                resBundleSet = new ResourceBundles.ResourceBundleSetGrid();

            return resBundleSet;
        }

        #region Methods
        public ResourceBundleSet GetResourceBundleInfo(string sBundleName)
        {
            if (string.IsNullOrEmpty(sBundleName))
                return null;

            // Lazy load: an empty list triggers a database read before the search.
            if (this.ResourceBundleSets == null || this.ResourceBundleSets.Count <= 0)
                this.ReadFromDatabase();

            // The name comparison is ordinal and case-sensitive.
            return this.ResourceBundleSets.Find(item => string.Equals(item.Name, sBundleName));
        }
        public ResourceBundleSet GetResourceBundleInfo(AlfaReference anInputRef)
        {
            if (AlfaReference.IsNullOrEmpty(anInputRef))
                return null;

            if (this.ResourceBundleSets == null || this.ResourceBundleSets.Count <= 0)
                this.ReadFromDatabase();

            return this.ResourceBundleSets.Find(item => object.Equals(item.Reference, anInputRef));
        }

        public List<ResourceBundleSet> GetAllResourceBundleSet(ResourceBundles.ResourceBundleTypes anResBundleType = ResourceBundles.ResourceBundleTypes.None)
        {
            if (this.ResourceBundleSets == null || this.ResourceBundleSets.Count <= 0)
                this.ReadFromDatabase();

            var lstBundleSets = new List<ResourceBundleSet>();
            this.ResourceBundleSets.ForEach(item =>
            {
                // The None default disables the filter; any other type keeps only sets of that
                // exact ResBundleType.
                if (item.ResBundleType != anResBundleType && anResBundleType != ResourceBundles.ResourceBundleTypes.None)
                    return;

                lstBundleSets.Add(item);
            });
            return lstBundleSets;
        }

        public void RemoveObject(ResourceBundles.ResourceBundleSet obj)
		{
			// Only sets that already have a database row, shown by a non-empty Reference, are
			// queued for deletion and logged; unsaved sets are just dropped from the list.
			if (obj != null)
			{
				this.ResourceBundleSets.Remove(obj);
			}

			if (obj != null && !obj.Reference.IsEmpty)
			{
				this.RemovedObjects.Adjoin(obj.Reference);
				AlfaMMChangesTracker.LogObjectDeleted(obj);
			}
		}

		public void ReadFromDatabase()
		{
			// The list is cleared first, so if the class does not exist in the model the list
			// stays empty.
			this.Clear();

			if (!_MS.Classes.Contains(AlfaResourceBundleManager.CLASS_NAME))
				return;

			AlfaSql aSql = new AlfaSql(AlfaResourceBundleManager.CLASS_NAME, $"{AlfaResourceBundleManager.col_NAME},{AlfaResourceBundleManager.col_TYPE},{AlfaResourceBundleManager.col_CONTENT}", AlfaResourceBundleManager.col_NAME);
			AlfaDataSet ds = _MS.GetDataSet(aSql);
			for (int i = 0; i < ds.Count; i++)
			{
				// Rows whose TYPE has no matching set type give null and are skipped.
				ResourceBundleSet resourceBundleInfo = ReadObject(ds, i);
				if (resourceBundleInfo != null)
					this.AddObject(resourceBundleInfo);
			}
		}


		/// <summary>
		/// Column names of the bundle class, shared by the query, ReadObject and the per-set save.
		/// </summary>
		public const string col_NAME = "NAME", col_TYPE = "TYPE", col_CONTENT = "CONTENT";

		/// <summary>
		/// Save all changed resource bundleSets into DB.
		/// </summary>
		public void SaveIntoDatabase()
		{
			_MS.StartInMemoryTransaction(true);
			bool bSuccess = false;
			// Captured before anything is written, so it lists exactly the sets that had no row
			// when the save began.
			List<ResourceBundleSet> newSets = this.ResourceBundleSets.FindAll(s => s.Reference.IsEmpty);
			try
			{
				// Delete all removed objects
				for (int i = 0; i < RemovedObjects.Count; i++)
				{
					AlfaReference aRef = RemovedObjects[i];
					_MS.DeleteInstance(aRef);
				}
				for (int i = 0; i < this.ResourceBundleSets.Count; i++)
				{
					SaveIntoDatabase(this.ResourceBundleSets[i]);
				}
				// Queued deletions and Changed markers are cleared only after every write
				// succeeded, so after a failure they remain and a later save tries again.
				RemovedObjects.Clear();
				for (int i = 0; i < this.ResourceBundleSets.Count; i++)
					this.ResourceBundleSets[i].Changed = false;
				bSuccess = true;
			}
			finally
			{
				// Rows created for new sets are rolled back too, so those sets lose their reference.
				if (!bSuccess)
					newSets.ForEach(s => s.Reference = AlfaReference.Empty);
				_MS.EndInMemoryTransaction(bSuccess, false);
			}

		}

		public void SaveIntoDatabase(ResourceBundleSet obj)
		{
			// A set is skipped only when it is unchanged and already has a row; a new set is
			// always inserted whatever its Changed value.
			if (!obj.Changed && !obj.Reference.IsEmpty)
				return;

			_MS.StartInMemoryTransaction(true);
			bool bSuccess = false;
			// Kept so that a failed insert can put back the empty reference given to the new row.
			AlfaReference oldRef = obj.Reference;
			try
			{
                AlfaInstance oInst = null;
				if (obj.Reference.IsEmpty)
				{
                    oInst = _MS.Context.CreateInstance(AlfaResourceBundleManager.CLASS_NAME);
					obj.Reference = oInst.Reference;
				}
				else
                    oInst = _MS.GetInstanceForUpdate(obj.Reference);

                oInst.PutValue(AlfaResourceBundleManager.col_NAME, obj.Name);
                // TYPE holds the set's XML tag, which ReadObject later passes to CreateBundleSet,
                // so only tags known there can be loaded again.
                oInst.PutValue(AlfaResourceBundleManager.col_TYPE, obj.XmlElementTag);
				string contentStr = XmlSerializableUtils.WriteXml(obj);
                oInst.PutValue(AlfaResourceBundleManager.col_CONTENT, contentStr);
				bSuccess = true;
			}
			finally
			{
				if (!bSuccess)
					obj.Reference = oldRef;
				_MS.EndInMemoryTransaction(bSuccess, false);
			}
		}

		/// <summary>
		/// Sets are matched by name. With bStandard every source set is copied in, added when
		/// missing and overwriting when present. Otherwise a missing set is added only if the
		/// source copy is Public, and an existing one is overwritten only when both copies are
		/// Public. Copied sets are marked Changed so the next save writes them.
		/// </summary>
		public void MergeContent(AlfaResourceBundleManager srcManager, bool bReplace, bool bStandard)
		{
			var srcSets = srcManager.ResourceBundleSets;
			for (int i = 0; i < srcSets.Count; i++)
			{
				var srcSet = srcSets[i];
				ResourceBundleSet destSet = this.ResourceBundleSets[srcSet.Name];
				if (destSet == null)
				{
					if (bStandard || srcSet.Accessibility == AlfaAccessibility.Public)
					{
						destSet = this.CreateBundleSet(srcSet.XmlElementTag);
                        XmlSerializableUtils.Copy(srcSet, srcSet.XmlElementTag, destSet);
						destSet.Changed = true;
						this.ResourceBundleSets.Add(destSet);
					}
				}
				else
				{
					if (bStandard)
					{
                        XmlSerializableUtils.Copy(srcSet, srcSet.XmlElementTag, destSet);
						destSet.Changed = true;
					}
					else
					{
						AlfaAccessibility acc = destSet.Accessibility;
						if (acc == AlfaAccessibility.Public && srcSet.Accessibility == AlfaAccessibility.Public)
						{
							if (destSet is ResourceBundles.OASResourceBundleSet)
							{
								((ResourceBundles.OASResourceBundleSet)destSet).ResBundleItems = new List<ResourceBundles.OASResourceBundle>();
							}
                            XmlSerializableUtils.Copy(srcSet, srcSet.XmlElementTag, destSet);
							destSet.Changed = true;
						}
					}
				}
			}

			// With bReplace, destination sets absent from the source are removed: when bStandard
			// only non-Public ones, otherwise only Public ones. For example a Public set missing
			// from the source stays in a standard merge but is removed in a non-standard one.
			if (bReplace)
			{
				// Walks backwards so RemoveAt does not shift the indexes still to be visited.
				for (int i = this.ResourceBundleSets.Count - 1; i >= 0; i--)
				{
					var destSet = this.ResourceBundleSets[i];
					var srcSet = srcSets[destSet.Name];
					if (srcSet == null)
					{
						if (bStandard && destSet.Accessibility != AlfaAccessibility.Public || (!bStandard && destSet.Accessibility == AlfaAccessibility.Public))
						{
							this.ResourceBundleSets.RemoveAt(i);
							// RemoveObject queues the database deletion if the set was already
							// saved.
							this.RemoveObject(destSet);
						}
					}
				}
			}
		}
		#endregion Methods

		#region IAlfaXmlSerializable methods
        public void WriteXml(AlfaXmlWriter writer)
        {
            try
            {
                writer.WriteStartElement("AlfaResourceBundleManager");
                
                var lstResBundleSet = new List<OASResourceBundleSet>();
                var lstResGridBundleSet = new List<ResourceBundleSetGrid>();
                // Sets are split by exact runtime type; a set of any other type, including a
                // subclass, is not written.
                this.ResourceBundleSets.ForEach(item =>
                {
                    if (item.GetType() == typeof(OASResourceBundleSet))
                    {
                        lstResBundleSet.Add((OASResourceBundleSet)item);
                        return;
                    }
                    if (item.GetType() == typeof(ResourceBundleSetGrid))
                    {
                        lstResGridBundleSet.Add((ResourceBundleSetGrid)item);
                        return;
                    }
                });
                var strResBundleSet = XmlSerializableUtils.SerializeToXml(lstResBundleSet, Encoding.UTF8);
                var strResGridBundleSet = XmlSerializableUtils.SerializeToXml(lstResGridBundleSet, Encoding.UTF8);
                // OAS sets are written before grid sets because ReadXml reads them back by
                // position.
                XmlSerializableUtils.WriteString(writer, "OASResourceBundleSet", strResBundleSet, false);
                XmlSerializableUtils.WriteString(writer, "ResourceBundleSetGrid", strResGridBundleSet, false);
                
                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.General, ex.Message, ex);
            }
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                // Without attributes the current list is kept; otherwise it is replaced by a new
                // one.
                if (reader.AttributeCount <= 0)
                    return;

                // Position 0 holds the OAS sets and position 1 the grid sets, in the order
                // WriteXml writes them.
                reader.MoveToAttribute(0);
                this.ResourceBundleSets = new ResourceBundleSetArray();
                var strResBundleSet = reader.Value;
                if (!string.IsNullOrWhiteSpace(strResBundleSet))
                {
                    var lstResBundleSet = XmlSerializableUtils.DeserializeFromXml<List<OASResourceBundleSet>>(strResBundleSet);
                    if (lstResBundleSet.Count > 0)
                        this.ResourceBundleSets.AddRange(lstResBundleSet);
                }

                reader.MoveToAttribute(1);
                var strResGridBundleSet = reader.Value;
                if (!string.IsNullOrWhiteSpace(strResGridBundleSet))
                {
                    var lstResGridBundleSet = XmlSerializableUtils.DeserializeFromXml<List<ResourceBundleSetGrid>>(strResGridBundleSet);
                    if (lstResGridBundleSet.Count > 0)
                        this.ResourceBundleSets.AddRange(lstResGridBundleSet);
                }

                // Sets without a reference get the empty reference and are marked Changed, so the
                // next SaveIntoDatabase inserts them as new rows.
                this.ResourceBundleSets?.ForEach(item =>
                {
                    if (item.Reference != null && !item.Reference.IsEmpty)
                        return;

                    item.Reference = AlfaReference.Empty;
                    item.Changed = true;
                });
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.General, ex.Message, ex);
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Builds one set from a data-set row: the TYPE column picks the class, the row reference
        /// is kept so saves update that row, and CONTENT is parsed only when it is not blank.
        /// </summary>
        ResourceBundleSet ReadObject(AlfaDataSet ds, int iRow)
		{
			string strType = ds.GetString(iRow, AlfaResourceBundleManager.col_TYPE);
			var objResource = this.CreateBundleSet(strType);
			if (objResource != null)
			{
				objResource.Reference = ds[iRow].Reference;
				string strContent = ds.GetString(iRow, AlfaResourceBundleManager.col_CONTENT);
				if (!string.IsNullOrWhiteSpace(strContent))
					XmlSerializableUtils.ReadXml(objResource, objResource.XmlElementTag, strContent);
			}
			return objResource;
		}
        #endregion
    }
}
