/*
 * Maps storage type values to the strings shown in the alias dialog's combo box and back, and sets
 * the initial focus when the dialog is shown. The two static methods are inverses for the three
 * known values, so a type turned into a string and back comes out unchanged.
 */
using System;
using AlfaCore;
using QuanoLix;
using BellaTra;
using AlfaDesign;
using MibeNor;
using System.Windows.Forms;

namespace ZalraNo
{
    public partial class AlfaAdminAliasDialog : Form
    {
        /// <summary>
        /// Puts keyboard focus on the overview name box when the dialog appears.
        /// </summary>
        private void OnShownDialog(object sender, EventArgs e)
        {
            edtOverviewName.Focus();
        }


        public class StorageTypeComboItems
        {
            /// <summary>
            /// Internal storage is shown as "IDoc", while the other two strings match their enum
            /// member names.
            /// </summary>
            const string InternalStorage = "IDoc";

            const string ExternalFileSystem = "ExternalFileSystem";
            const string DefaultIDocFolder = "DefaultIDocFolder";

            static public string GetItemStringByType(DocStorageType aType)
            {
                // An enum value that matches none of the three cases falls through and returns an
                // empty string.
                var fileSyncStateString = "";
                switch (aType)
                {
                    case DocStorageType.InternalStorage:
                        fileSyncStateString = InternalStorage;
                        break;
                    case DocStorageType.ExternalFileSystem:
                        fileSyncStateString = ExternalFileSystem;
                        break;
                    case DocStorageType.DefaultIDocFolder:
                        fileSyncStateString = DefaultIDocFolder;
                        break;
                }
                return fileSyncStateString;
            }


            static public DocStorageType GetTypeByItemString(string aStr)
            {
                // Any string that matches no constant, including null or an empty string, maps to
                // InternalStorage.
                var fileSyncStateString = DocStorageType.InternalStorage;
                switch (aStr)
                {
                    case InternalStorage:
                        fileSyncStateString = DocStorageType.InternalStorage;
                        break;
                    case ExternalFileSystem:
                        fileSyncStateString = DocStorageType.ExternalFileSystem;
                        break;
                    case DefaultIDocFolder:
                        fileSyncStateString = DocStorageType.DefaultIDocFolder;
                        break;
                }
                return fileSyncStateString;
            }
        }
    }
}
