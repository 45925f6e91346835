/*
 * Moves settings between a def and named snapshots in its ConfigSet with
 * XmlSerializableUtils.CopyTo. UpdateConfig and UpdateBackupConfig copy the def into a snapshot,
 * while UpdateDef and ResetBackupConfigToDef copy a snapshot back into the def and keep the def's
 * own ConfigSet.
 */
using System;
using System.Collections.Generic;
using QuanoLix.Utilities;

namespace QuanoLix
{
    public static class DefMultipleConfigurableHelpers
    {
        public static bool IsActiveCustom(this IDefMultipleConfigurable aDef)
        {
            // A null or empty ActiveID counts as Custom, as does "Custom" in any letter case.
            return aDef.ActiveID.IsEmptyOrNull() || aDef.ActiveID.Equals("Custom", StringComparison.InvariantCultureIgnoreCase);
        }

        public static void UpdateDef(this IDefMultipleConfigurable aDef, DefConfig aCnfg)
        {
            // The set is saved before the copy and reassigned after it, so the def keeps its own
            // set instead of whatever the snapshot holds.
            DefConfigSet lConfigSet = aDef.ConfigSet;
            XmlSerializableUtils.CopyTo(aCnfg.Config, aDef);
            lConfigSet.ActiveID = aCnfg.ID;
            aDef.ConfigSet = lConfigSet;
            lConfigSet.Owner = aDef;
            aCnfg.TechInfo.ChangeTechInfo();
        }

        public static void UpdateBackupConfig(this IDefMultipleConfigurable aDef)
        {
            DefConfig lConfig = new DefConfig(aDef) { ID = "Custom", Config = aDef.CreateDefConfig() };
            aDef.TechInfo.ChangeTechInfo();
            XmlSerializableUtils.CopyTo(aDef, lConfig.Config);
            (lConfig.Config as IDefMultipleConfigurable)?.ConfigSet.Clear();
            aDef.ConfigSet.Backup = lConfig;
        }

        public static void ResetBackupConfigToDef(this IDefMultipleConfigurable aDef)
        {
            // ActiveID is cleared even when there is no backup to restore.
            aDef.ConfigSet.ActiveID = "";
            if (aDef.ConfigSet.Backup != null && aDef.ConfigSet.Backup.Config != null)
            {
                DefConfigSet lConfigSet = aDef.ConfigSet;
                XmlSerializableUtils.CopyTo(aDef.ConfigSet.Backup.Config, aDef);
                aDef.ConfigSet = lConfigSet;
            }
        }
        public static void UpdateConfig(this IDefMultipleConfigurable aDef, string configID)
        {
            DefConfig lConfig = aDef.ConfigSet.FindById(configID);
            if (lConfig == null)
            {
                // An unknown ID creates a new snapshot and registers it under that ID.
                lConfig = new DefConfig(aDef) {ID = configID, Config = aDef.CreateDefConfig()};
                lConfig.TechInfo.ChangeTechInfoAsCreated(false);
                aDef.ConfigSet.Configurations.Add(configID, lConfig);
            }
            lConfig.TechInfo.ChangeTechInfo();
            XmlSerializableUtils.CopyTo(aDef, lConfig.Config);
            (lConfig.Config as IDefMultipleConfigurable)?.ConfigSet.Clear();
        }
    }
}
