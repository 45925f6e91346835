using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace QuanoLix
{
    /// <summary>
    /// A view entry read from the content repository (the view configuration table): besides the
    /// entry itself it carries the reference of its configuration row, the repository item it was
    /// instantiated from, its creator, the user it belongs to and the stored configuration of its
    /// presentation object.
    /// </summary>
    public class ContRepoViewEntry : AlfaViewEntry
    {
        /// <summary>
        /// How a repository entry is shared, seen from the current user. Owner: created by the user
        /// and only added to the repository; SharedAndOwned: created by the user and shared with
        /// others; Shared: created by someone else and shared with the user; None: neither.
        /// The other names are the ones the content area dialogs use for the same modes.
        /// </summary>
        public enum EntrySharingMode
        {
            None = 0,
            Owner = 1,
            SharedAndOwned = 2,
            Shared = 3,
        }

        public ContRepoViewEntry()
        {
        }

        /// <summary>
        /// Copies the view entry part of the source (see AlfaViewEntry(AlfaViewEntry)); when the
        /// source is a repository entry too, its repository fields are copied as well.
        /// </summary>
        public ContRepoViewEntry(AlfaViewEntry srcEntry) : base(srcEntry)
        {
            if (srcEntry is ContRepoViewEntry repoEntry)
            {
                ViewConfigRef = repoEntry.ViewConfigRef;
                ParentRepItem = repoEntry.ParentRepItem;
                IsParentRepItem = repoEntry.IsParentRepItem;
                CreatorRef = repoEntry.CreatorRef;
                CurrentUser = repoEntry.CurrentUser;
                PresObjConfig = repoEntry.PresObjConfig;
                SharingMode = repoEntry.SharingMode;
            }
        }

        /// <summary>
        /// Reference of the configuration row (instance) this entry was read from.
        /// </summary>
        [JsonIgnore]
        public AlfaReference ViewConfigRef { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// Reference of the repository item this entry was instantiated from; empty when it is an
        /// original.
        /// </summary>
        [JsonIgnore]
        public AlfaReference ParentRepItem { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// True when this entry is itself a repository item (a prototype others are made from).
        /// </summary>
        [JsonIgnore]
        public bool IsParentRepItem { get; set; }

        /// <summary>
        /// Reference of the user who created the configuration.
        /// </summary>
        [JsonIgnore]
        public AlfaReference CreatorRef { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// The user the configuration belongs to, as the text of the user's reference.
        /// </summary>
        [JsonIgnore]
        public string CurrentUser { get; set; } = "";

        /// <summary>
        /// The stored configuration of the presentation object (JSON text).
        /// </summary>
        [JsonIgnore]
        public string PresObjConfig { get; set; } = "";

        [JsonIgnore]
        public EntrySharingMode SharingMode { get; set; } = EntrySharingMode.None;
    }
}
