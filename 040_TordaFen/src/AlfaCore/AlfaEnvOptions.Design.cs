using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The members the designers' property grid shows for the environment options
    /// (AlfaEnvOptionsDescriptor's template): the solution's source settings, the product info and,
    /// read only, the repository the running model source works on.
    /// </summary>
    public partial class AlfaEnvOptions
    {
        /// <summary>The .NET solution file of the solution code.</summary>
        public string Source { get; set; } = "";

        /// <summary>The namespace of the solution code.</summary>
        public string NameSpace { get; set; } = "";

        /// <summary>The root version folder the solution assemblies are built in.</summary>
        public string AssemblyPath { get; set; } = "";

        public string HelpIndexFile { get; set; } = "";

        /// <summary>The assemblies as one text, separated by ';' as they are stored.</summary>
        public string AssembliesAsString
        {
            get { return string.Join(";", assemblies); }
            set
            {
                assemblies = new AlfaStrArray(value ?? "", ';');
                assemblies.RemoveAllEmptyLines();
            }
        }

        /// <summary>Adds the assembly file set here to the assemblies (once); reads as "".</summary>
        public string AssemblyAddFromPath
        {
            get { return ""; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value) && !assemblies.Contains(value))
                    assemblies.Add(value);
            }
        }

        public string ProductID
        {
            get { return productInfo.ID; }
            set { productInfo.ID = value ?? ""; }
        }

        public string ProductName
        {
            get { return Name; }
            set { Name = value; }
        }

        public string ProductWebLink
        {
            get { return productInfo.WebLink; }
            set { productInfo.WebLink = value ?? ""; }
        }

        private static AlfaModelSource RunningMS { get { return AlfaRunTimeEnv.ModelSource; } }

        /// <summary>The workspaces the designer works in (ids, ','-separated).</summary>
        public string Workspaces
        {
            get { return RunningMS?.ExpandManager == null ? "" : string.Join(",", RunningMS.ExpandManager.CurrentWorkspaces); }
        }

        /// <summary>The version of the database system (the repository's system table).</summary>
        public string DatabaseVersion
        {
            get { return RunningMS?.DB?.DbInfo?.DbVersion ?? ""; }
        }

        /// <summary>The repository version the platform works with.</summary>
        public int PlatformAdbVersion
        {
            get { return AlfaRunTimeEnv.AdbVersion; }
        }

        public string DatabaseDriver
        {
            get { return RunningMS?.Alias == null ? "" : RunningMS.Alias.DatabaseDriver.ToString(); }
        }

        public string DatabaseConnection
        {
            get { return RunningMS?.Alias?.DatabaseFullName ?? ""; }
        }

        /// <summary>The meta-model configuration the repository holds (its system table).</summary>
        public string Configuration
        {
            get { return RunningMS?.DB?.DbInfo?.Configuration ?? ""; }
        }
    }
}
