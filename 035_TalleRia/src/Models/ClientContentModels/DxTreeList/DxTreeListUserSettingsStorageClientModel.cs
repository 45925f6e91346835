/*
 * State-storing settings for a tree list. Type selects custom, localStorage or sessionStorage, and
 * Enabled stays null unless set.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListUserSettingsStorageClientModel
    {
        public const string Type_Custom = "custom";
        public const string Type_LocalStorage = "localStorage";
        public const string Type_SessionStorage = "sessionStorage";

        public bool? Enabled { get; set; }

        public string StorageKey { get; set; }

        /// <summary>
        /// Defaults to sessionStorage. StorageKey and SavingTimeout have no default.
        /// </summary>
        public string Type { get; set; } = Type_SessionStorage;

        public int? SavingTimeout { get; set; }
    }
}
