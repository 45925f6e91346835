/*
 * Presents an environment-options object in a property grid through a template type whose
 * attributed fields set each option's label, bound member name, editor kind, visibility and group.
 * The descriptor passes the options object, a caption and the template's assembly-qualified type
 * name to its base. Its overrides hide the workspace row depending on a license flag and show the
 * stored comma-separated workspace ids as workspace names. When the assembly path changes, they
 * rebuild the assembly list from it. They also offer "StartupWebAppPath" as a drop-down of
 * suggested paths that still accepts typed values.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.IO;
using System.ComponentModel;

namespace ZendeLin
{

	/// <summary>
	/// The descriptor refers to this type only by the string
	/// "ZendeLin.AlfaEnvOptionsTemplate,ZendeLin", so renaming the class, its namespace or its
	/// assembly must be mirrored in that string.
	/// </summary>
	[AlfaCore.AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaEnvOptionsTemplate
	{
        /// <summary>
        /// The second attribute argument is the member name that descriptor overrides compare
        /// against, as with "Workspaces" and "AssemblyPath" below.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Name", "Name", ShowInExpand = false)]
        public string name;

        /// <summary>
        /// FileMustExist = false lets a solution file that does not exist yet be entered, unlike
        /// the help file pickers below, which require an existing file.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Source", "Source", ShowInExpand = false, DesignEditorType = QuanoLix.AlfaPropGridEditorTypes.OpenFileDialog, FileFilter = ".NET Solution (*.sln)|*.sln", FileMustExist = false)]
		public string solSrc;

		[QuanoLix.AlfaDMemberAttribute("Namespace", "NameSpace", ShowInExpand = false)]
		public string solNameSpace;

		/// <summary>
		/// Picking a folder here reaches ChangeMember, which clears the assembly list and refills
		/// it with two DLL paths built from this folder.
		/// </summary>
		[QuanoLix.AlfaDMemberAttribute("Assembly Path: root version folder (C:\\CODE\\10.9)", "AssemblyPath", DesignEditorType = QuanoLix.AlfaPropGridEditorTypes.FolderBrowserDialog, ShowInExpand = false)]
		public string solAssmPath;

		[QuanoLix.AlfaDMemberAttribute("Help File", "HelpFile", ShowInExpand = false, DesignEditorType = QuanoLix.AlfaPropGridEditorTypes.OpenFileDialog, FileFilter = "HtmlHelp Files (*.chm)|*.chm", FileMustExist = true)]
		public string helpFile;

		[QuanoLix.AlfaDMemberAttribute("Help Index File", "HelpIndexFile", ShowInExpand = false, DesignEditorType = QuanoLix.AlfaPropGridEditorTypes.OpenFileDialog, FileFilter = "HtmlHelp Files (*.hhk)|*.hhk", FileMustExist = true)]
		public string helpIndexFile;

		/// <summary>
		/// This member is edited as free text, while single DLLs can also be picked through
		/// "AssemblyAddFromPath" below.
		/// </summary>
		[QuanoLix.AlfaDMemberAttribute("Assemblies", "AssembliesAsString", ShowInExpand = false, DesignEditorType = QuanoLix.AlfaPropGridEditorTypes.TextEditor)]
		public string assemblies;

		[QuanoLix.AlfaDMemberAttribute("Concurrent User Limit", "ConcurrentUserLimit", ShowInExpand = false)]
		public int ccrUserLimit;

		[QuanoLix.AlfaDMemberAttribute("Product ID", "ProductID", ShowInExpand = false)]
		public string productID;

		[QuanoLix.AlfaDMemberAttribute("Product Name", "ProductName", ShowInExpand = false)]
		public string productName;

		/// <summary>
		/// This is one of the few rows that is both shown and fully editable in Expand, and the
		/// only one in this template with a description.
		/// </summary>
		[QuanoLix.AlfaDMemberAttribute("Product Version", "ProductVersion", ShowInExpand = true, EditInExpand = ExpandEditModes.All, Description = "Provides information about the product version.")]
		public string productVersion;

        /// <summary>
        /// Configuration name and version set no ShowInExpand value and are read-only when edited
        /// in Expand.
        /// </summary>
        [AlfaDMemberAttribute("Configuration Name", "ConfigName", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string configName;

        [AlfaDMemberAttribute("Configuration Version", "ConfigVersion", EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string configVersion;

		[AlfaDMemberAttribute("Database Platform Compatibility", "SqlStandard", EditInExpand = ExpandEditModes.All)]
		public SqlStandards sqlStandard;

		[QuanoLix.AlfaDMemberAttribute("Product Web Link", "ProductWebLink", ShowInExpand = false, DesignEditorType = QuanoLix.AlfaPropGridEditorTypes.TextEditor)]
		public string productWebLink;

        [QuanoLix.AlfaDMemberAttribute("Add Assembly via Path", "AssemblyAddFromPath", ShowInExpand = false, DesignEditorType = QuanoLix.AlfaPropGridEditorTypes.OpenFileDialog, FileFilter = ".NET Assembly Files (*.dll)|*.dll", FileMustExist = true)]
        public string assemblyAddFromPath;

		[QuanoLix.AlfaDMemberAttribute("Solution Handler Assembly", "SolutionHandlerAssembly", ShowInExpand = false, DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public string solutionHandlerAssembly;

		[QuanoLix.AlfaDMemberAttribute("Solution Handler Class", "SolutionHandlerClass", ShowInExpand = false, DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public string solutionHandlerClass;

		/// <summary>
		/// Holds comma-separated workspace ids. It is read-only in the grid, GetDisplayMemberValue
		/// turns it into names, and the constructor decides whether the row is visible.
		/// </summary>
		[QuanoLix.AlfaDMemberAttribute("Current Workspace", "Workspaces", ShowInExpand = true, IsReadOnly = true, Group="Meta Model Configuration Information")]
		public string worksapce;

        /// <summary>
        /// All four "Database Information" rows are read-only and hidden in Expand, so they only
        /// report values.
        /// </summary>
        [QuanoLix.AlfaDMemberAttribute("Database Version", "DatabaseVersion", IsReadOnly=true, ShowInExpand = false, Group = "Database Information")]
        public string dbVersion;

        [QuanoLix.AlfaDMemberAttribute("Platform ADB Version", "PlatformAdbVersion", IsReadOnly = true, ShowInExpand = false, Group = "Database Information")]
        public int adbVersion;

        [QuanoLix.AlfaDMemberAttribute("Database Driver", "DatabaseDriver", IsReadOnly = true, ShowInExpand = false, Group = "Database Information")]
		public string dbDriver;

        [QuanoLix.AlfaDMemberAttribute("Database Connection", "DatabaseConnection", IsReadOnly = true, ShowInExpand = false, Group = "Database Information")]
		public string dbConn;

        [QuanoLix.AlfaDMemberAttribute("Current Meta Model Configuration", "Configuration", IsReadOnly = true, ShowInExpand = true, Group = "Meta Model Configuration Information")]
		public string config;

	}

    public class AlfaEnvOptionsDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// The last base argument names the template type whose field attributes define the rows
		/// shown for the options object.
		/// </summary>
		public AlfaEnvOptionsDescriptor(IAlfaPropertyGrid aGrid, AlfaEnvOptions opt) : 
								base(aGrid, opt, "Briritor Model Source", "ZendeLin.AlfaEnvOptionsTemplate,ZendeLin")
		{
			// The workspace row's visibility is decided once, here at construction, from the
			// workspace design license flag.
			SetMemberVisible("Workspaces", ms.LicenseManager.SupportWorkspace_Design);
		}

		/// <summary>
		/// Rewrites only the "Workspaces" value for display. Every other member, and an empty or
		/// non-string workspace value, goes to the base formatting.
		/// </summary>
		override public bool GetDisplayMemberValue(AlfaObjPropDescriptor pd, object val, out object displayVal)
		{
			if (pd.Name == "Workspaces")
			{
				string strVal = val as string;
				if (strVal != null && !String.IsNullOrEmpty(strVal))
				{
					// Splits the stored value on commas, so "3,7,9" yields the three ids "3", "7"
					// and "9".
					AlfaStrArray strIds = new AlfaStrArray(strVal, ',');
					AlfaStrArray strParts = new AlfaStrArray();

					foreach (string strId in strIds)
					{
						// Ids with no matching workspace are dropped silently. With "3,99" and
						// only 3 known, one name is shown. If no id matches, an empty array is
						// still returned with true.
						var ws = ms.LicenseManager.ProductScopeManager.GetWorkspaceById(strId);
						if (ws != null)
						{
							strParts.Add(ws.Name);
						}
					}
					displayVal = strParts;
					return true;
				}
			}
			return base.GetDisplayMemberValue(pd, val, out displayVal);
		}

		/// <summary>
		/// For "AssemblyPath", replaces the assembly list before the base call applies the path
		/// value itself.
		/// </summary>
		override public bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name == "AssemblyPath")
            {
				var path = aVal as string;

				// Clearing first leaves exactly the two derived DLLs in the list, whatever it held
				// before.
				ms.EnvOptions.Assemblies.Clear();
				// For a chosen folder D:\src the entry becomes D:\src\build\solution\ITPlan.dll,
				// and the migration DLL follows the same pattern.
				string strDll = System.IO.Path.Combine(path, @"build\solution\ITPlan.dll");
                ms.EnvOptions.Assemblies.Add(strDll);

				strDll = System.IO.Path.Combine(path, @"build\solution\ITPlanMigration.dll");
				ms.EnvOptions.Assemblies.Add(strDll);
				// Refreshes the grid so the rebuilt assembly list shows without reselecting the
				// object.
				grid.Refresh();
			}
			return base.ChangeMember(md, aVal);
		}


        /// <summary>
        /// This override, IsMemberCollectionExclusive and GetMemberCollection together make
        /// "StartupWebAppPath" a drop-down whose values are suggestions, because the list is
        /// non-exclusive and typed values are still allowed.
        /// </summary>
        override public bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "StartupWebAppPath")
            {
                return true;
            }
            return base.HasMemberCollection(md);
        }

        override public bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "StartupWebAppPath")
            {
                return false;
            }
            return base.IsMemberCollectionExclusive(md);
        }

        override public TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "StartupWebAppPath")
            {
                AlfaStrArray listOfPahts = new AlfaStrArray();
                // The leading empty entry lets the user clear the value from the drop-down.
                listOfPahts.Add("");

                DirectoryInfo appCodePath = new(AppDomain.CurrentDomain.BaseDirectory);
                string appRootCodePath = "";

                // Walks up until the parent is the drive root, so the result is the top-level
                // folder under the root. Base directory C:\a\b\c gives C:\a. If the base directory
                // already sits directly under the root, the loop never runs, appRootCodePath stays
                // "", and the combined paths below come out relative.
                while (!appCodePath.Parent.FullName.Equals(appCodePath.Root.FullName))
                {
                    appCodePath = appCodePath.Parent;
                    appRootCodePath = appCodePath.FullName;
                }

                // The two file-system suggestions are built under the top-level folder found
                // above.
                listOfPahts.Add(Path.Combine(appRootCodePath, "SolnoLor\\SolnoLor"));
                listOfPahts.Add(Path.Combine(appRootCodePath, "Briritor_50\\AlfaDeveloper\\bin\\Debug\\AlfaWebApp.alfawebarch"));

                // The last suggestion is a fixed local web address that does not depend on the
                // folder walk.
                listOfPahts.Add("http://localhost/SolnoLor/");

                return new TypeConverter.StandardValuesCollection(listOfPahts);
            }

            return base.GetMemberCollection(md);
        }

    }
}
