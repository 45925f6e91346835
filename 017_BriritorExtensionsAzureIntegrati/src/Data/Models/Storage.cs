/*
 * Models storage accounts and their contents: containers, blobs, queues, tables and shares.
 * StorageData gathers them as separate flat lists rather than nesting children under accounts.
 * Children point to their parent by a string: containers, queues, shares and tables by
 * StorageAccount, blobs by Container. A reader regroups them by matching those strings to account
 * and container names. Most values, dates and sizes included, are kept as strings. XmlElement
 * attributes give nested objects and lists prefixed element names, and list properties marked that
 * way are written as repeated elements with no wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Models
{
    /// <summary>
    /// One blob record, linked to its container only through the Container string, not through an
    /// object reference.
    /// </summary>
    [Serializable]
    public class Blob
    {
        public string Container { get; set; }
        public string Name { get; set; }
        public string Snapshot { get; set; }
        public string LastModified { get; set; }
        public string Etag { get; set; }
        /// <summary>
        /// Sizes, sequence numbers and times are kept as strings, so nothing here parses or checks
        /// them; only ServerEncrypted and IncrementalCopy are typed, as nullable bools.
        /// </summary>
        public string ContentLength { get; set; }
        public string ContentType { get; set; }
        public string ContentEncoding { get; set; }
        public string ContentLanguage { get; set; }
        public string ContentMD5 { get; set; }
        public string CacheControl { get; set; }
        public string BlobSequenceNumber { get; set; }
        public string BlobType { get; set; }
        public string LeaseStatus { get; set; }
        public string LeaseState { get; set; }
        public string LeaseDuration { get; set; }
        public string CopyId { get; set; }
        public string CopyStatus { get; set; }
        public string CopySource { get; set; }
        public string CopyProgress { get; set; }
        public string CopyCompletionTime { get; set; }
        public string CopyStatusDescription { get; set; }
        public bool? ServerEncrypted { get; set; }
        public bool? IncrementalCopy { get; set; }
        /// <summary>
        /// Metadata has no setter and starts empty, so it is never null; XmlSerializer adds each
        /// Blob_Metadata element to this list, and the same pattern holds for containers, queues
        /// and shares.
        /// </summary>
        private List<MetadataItem> _metadata = new List<MetadataItem>();
        [XmlElement("Blob_Metadata")]
        public List<MetadataItem> Metadata { get { return _metadata; } }
    }

    /// <summary>
    /// One container record, tied to its account by the StorageAccount string.
    /// </summary>
    [Serializable]
    public class Container
    {
        public string StorageAccount { get; set; }
        public string Name { get; set; }
        public string LastModified { get; set; }
        public string Etag { get; set; }
        public string LeaseStatus { get; set; }
        public string LeaseState { get; set; }
        public string LeaseDuration { get; set; }
        public string PublicAccess { get; set; }
        private List<MetadataItem> _metadata = new List<MetadataItem>();
        [XmlElement("Container_Metadata")]
        public List<MetadataItem> Metadata { get { return _metadata; } }
    }

    /// <summary>
    /// One account key with its name, permissions and value as strings.
    /// </summary>
    [Serializable]
    public class Key
    {
        public string KeyName { get; set; }
        public string Permissions { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class StorageAccountKeys
    {
        /// <summary>
        /// Unlike the other lists in this file, Keys has no initializer, so it stays null until
        /// assigned, and callers must check before enumerating.
        /// </summary>
        public List<Key> Keys { get; set; }
    }

    [Serializable]
    public class Queue
    {
        public string StorageAccount { get; set; }
        public string Name { get; set; }
        private List<MetadataItem> _metadata = new List<MetadataItem>();
        [XmlElement("Queue_Metadata")]
        public List<MetadataItem> Metadata { get { return _metadata; } }
    }

    [Serializable]
    public class Share
    {
        public string StorageAccount { get; set; }
        public string Name { get; set; }
        public string LastModified { get; set; }
        public string Etag { get; set; }
        public string Quota { get; set; }
        private List<MetadataItem> _metadata = new List<MetadataItem>();
        [XmlElement("Share_Metadata")]
        public List<MetadataItem> Metadata { get { return _metadata; } }
    }

    /// <summary>
    /// One storage account: its identity, locations, endpoints, status, encryption, SKU and tags,
    /// plus the connection and resource group it was read under.
    /// </summary>
    [Serializable]
    public class StorageAccount : IBriritorData
    {
        public string DataConnectionName { get; set; }

        public string ResourceGroup { get; set; }
        /// <summary>
        /// XmlIgnore keeps the account key out of XML output and input; binary serialization of the
        /// Serializable class still includes its backing field.
        /// </summary>
        [XmlIgnore]
        public string AccountKey { get; set; }

        public string Id { get; set; }
        public string Kind { get; set; }
        public string Location { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string CreationTime { get; set; }
        /// <summary>
        /// Endpoints, custom domain, encryption and SKU are nested objects left null until
        /// assigned, each under a StorageAccount_-prefixed element name.
        /// </summary>
        [XmlElement("StorageAccount_PrimaryEndpoints")]
        public PrimaryEndpoints PrimaryEndpoints { get; set; }
        public string PrimaryLocation { get; set; }
        public string ProvisioningState { get; set; }
        public string StatusOfPrimary { get; set; }
        public string LastGeoFailoverTime { get; set; }
        [XmlElement("StorageAccount_SecondaryEndpoints")]
        public SecondaryEndpoints SecondaryEndpoints { get; set; }
        public string SecondaryLocation { get; set; }
        public string StatusOfSecondary { get; set; }
        [XmlElement("StorageAccount_CustomDomain")]
        public CustomDomain CustomDomain { get; set; }
        [XmlElement("StorageAccount_Encryption")]
        public Encryption Encryption { get; set; }
        public string AccessTier { get; set; }
        [XmlElement("StorageAccount_Sku")]
        public StorageAccountSku Sku { get; set; }
        private List<Tag> _tags = new List<Tag>();
        [XmlElement("StorageAccount_Tags")]
        public List<Tag> Tags { get { return _tags; } }
    }

    /// <summary>
    /// Holds the blob, file, queue and table endpoint strings; SecondaryEndpoints below has the
    /// same shape and the same element names.
    /// </summary>
    [Serializable]
    public class PrimaryEndpoints
    {
        public string Blob { get; set; }
        /// <summary>
        /// File and Table are written as A_File and A_Table elements, so any XML reader must look
        /// for those names rather than the property names.
        /// </summary>
        [XmlElement("A_File")]
        public string File { get; set; }
        public string Queue { get; set; }
        [XmlElement("A_Table")]
        public string Table { get; set; }
    }

    [Serializable]
    public class SecondaryEndpoints
    {
        public string Blob { get; set; }
        [XmlElement("A_File")]
        public string File { get; set; }
        public string Queue { get; set; }
        [XmlElement("A_Table")]
        public string Table { get; set; }
    }

    [Serializable]
    public class CustomDomain
    {
        public string Name { get; set; }
        public bool? UseSubDomain { get; set; }
    }

    [Serializable]
    public class Encryption
    {
        [XmlElement("StorageAccount_Encryption_EncryptionServices")]
        public EncryptionServices EncryptionServices { get; set; }
        public string KeySource { get; set; }
    }

    /// <summary>
    /// Each service's encryption state is a separate nested object under its own long element name,
    /// and any of them may be null.
    /// </summary>
    [Serializable]
    public class EncryptionServices
    {
        [XmlElement("StorageAccount_Encryption_EncryptionServices_BlobEncryptionService")]
        public EncryptionService BlobEncryptionService { get; set; }
        [XmlElement("StorageAccount_Encryption_EncryptionServices_FileEncryptionService")]
        public EncryptionService FileEncryptionService { get; set; }
        [XmlElement("StorageAccount_Encryption_EncryptionServices_TableEncryptionService")]
        public EncryptionService TableEncryptionService { get; set; }
        [XmlElement("StorageAccount_Encryption_EncryptionServices_QueueEncryptionService")]
        public EncryptionService QueueEncryptionService { get; set; }
    }

    [Serializable]
    public class EncryptionService
    {
        /// <summary>
        /// Nullable, so unknown stays distinct from disabled.
        /// </summary>
        public bool? Enabled { get; set; }
        public string LastEnabledTime { get; set; }
    }

    [Serializable]
    public class StorageAccountSku
    {
        public string Name { get; set; }
        public string Tier { get; set; }

    }

    /// <summary>
    /// Root of the storage output: six independent lists, each written as repeated elements named
    /// after the property, such as StorageAccounts or Blobs, with no wrapper.
    /// </summary>
    [Serializable]
    public class StorageData
    {
        /// <summary>
        /// Each list starts empty, but the public setters can replace it, null included, so
        /// consumers should not assume non-null after assignment.
        /// </summary>
        private List<StorageAccount> _storageAccounts = new List<StorageAccount>();
        [XmlElement("StorageAccounts")]
        public List<StorageAccount> StorageAccounts { get { return _storageAccounts; } set { _storageAccounts = value; } }

        private List<Container> _storageContainers = new List<Container>();
        [XmlElement("Containers")]
        public List<Container> Containers { get { return _storageContainers; } set { _storageContainers = value; } }

        private List<Blob> _blobs = new List<Blob>();
        [XmlElement("Blobs")]
        public List<Blob> Blobs { get { return _blobs; } set { _blobs = value; } }

        private List<Queue> _queues = new List<Queue>();
        [XmlElement("Queues")]
        public List<Queue> Queues { get { return _queues; } set { _queues = value; } }

        private List<Table> _tables = new List<Table>();
        [XmlElement("Tables")]
        public List<Table> Tables { get { return _tables; } set { _tables = value; } }

        private List<Share> _shares = new List<Share>();
        [XmlElement("Shares")]
        public List<Share> Shares { get { return _shares; } set { _shares = value; } }
    }

    /// <summary>
    /// One table record, tied to its account by the StorageAccount string, with its OData type, id
    /// and edit link kept as text.
    /// </summary>
    [Serializable]
    public class Table
    {
        public string StorageAccount { get; set; }
        public string OdataType { get; set; }
        public string OdataId { get; set; }
        public string OdataEditLink { get; set; }
        public string Name { get; set; }
    }
}
