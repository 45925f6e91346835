/*
 * Builds the product scope from two XML definitions fetched through the model source's view
 * manager: a workspace tree, and a list of use cases with active flags. ReadFromDatabase must run
 * before the lookups, lists and SQL string hold anything, and each run clears all of them first.
 * Workspaces and their items are indexed by name and ID, and each item takes its runtime active
 * flag from the use case of the same name. The current license then decides which workspaces count
 * as licensed and which names go into WorkspacesToSQLString. Errors are logged, not thrown, so a
 * failed run can leave the state partly built.
 */
using QuanoLix;
using QuanoLix.Utilities;
using System.Collections.Generic;
using System.Linq;
using AlfaCore.Licensing.VDev;

namespace AlfaCore.Licensing
{

	public class ProductScopeManager
	{

		public const string XML_PROD_OBJECT		= "ProductScopeManager";
		public const string XML_USECASE_OBJECT	= "ProductUseCaseScope";

		public const string WORKSPACE_PREFIX	= "WSP_";
		public const string USECASE_PREFIX		= "WSI_";
	
		readonly AlfaModelSource		_ms;
		/// <summary>
		/// Both maps hold workspaces and workspace items together. A duplicate workspace name or ID
		/// makes Dictionary.Add throw; ReadFromDatabase's catch logs it and the build stops midway.
		/// </summary>
		readonly Dictionary<string,IWorkspace>	_workspaceByName	= new Dictionary<string,IWorkspace>();
		readonly Dictionary<string,IWorkspace>	_workspaceById		= new Dictionary<string,IWorkspace>();

		List<Workspace> _alfaWorkspaces = new List<Workspace>();
		List<WorkspaceItem> _alfaWorkspaceItems = new List<WorkspaceItem>();

		AlfaStrArray		_licWorkspaces = new AlfaStrArray();

		/// <summary>
		/// Comma-joined, single-quoted names, with inner quotes doubled, for use in SQL. It stays
		/// empty unless both definitions exist and the license is not the VDev type.
		/// </summary>
		public string WorkspacesToSQLString { get; private set; } = "";

		public ProductScopeManager(AlfaModelSource ms)
		{
			_ms = ms;
		}

		public List<Workspace> BriritorWorkspaces => _alfaWorkspaces;
		public List<WorkspaceItem> BriritorWorkspaceItems => _alfaWorkspaceItems;

		public AlfaStrArray LicenseWorkspaces
			=> _licWorkspaces;

		public IWorkspace GetWorkspaceByName(string aWorkspaceName)		
			=> _workspaceByName.TryGetValue(aWorkspaceName, out IWorkspace r) ? r : null;

		public IWorkspace GetWorkspaceById(string anId)
			=> _workspaceById.TryGetValue(anId, out IWorkspace r) ? r : null;

		public void ReadFromDatabase()
		{
			try
			{
				ProductScopeDef		 psd = null;
				UseCaseScopeDef		 ucsd = null;

				// Reset first, so a run that returns early or fails leaves no string from the
				// previous run.
				WorkspacesToSQLString = string.Empty;

				var prodScopeMan = _ms.ViewManager.GetXmlObjectDef(XML_PROD_OBJECT);
				if( prodScopeMan != null && !prodScopeMan.XmlDef.IsEmptyOrNull() )
				{
					psd = XmlSerializableUtils.DeserializeFromXml<ProductScopeDef>(prodScopeMan.XmlDef);
				}
				prodScopeMan = _ms.ViewManager.GetXmlObjectDef(XML_USECASE_OBJECT);
				if( prodScopeMan != null && !prodScopeMan.XmlDef.IsEmptyOrNull() )
				{
					ucsd = XmlSerializableUtils.DeserializeFromXml<UseCaseScopeDef>(prodScopeMan.XmlDef);
				}

				// Cleared before the null check below, so a missing definition leaves everything
				// empty rather than stale.
				_alfaWorkspaces.Clear();
				_alfaWorkspaceItems.Clear();
				_workspaceByName.Clear();
				_workspaceById.Clear();
				_licWorkspaces.Clear();

				// Both definitions are required; without either one no workspace is known or
				// licensed.
				if( psd == null || ucsd == null ) return;

				foreach( var alfaWorkspace in psd.Workspaces )
				{
					_alfaWorkspaces.Add(alfaWorkspace);

					if( !alfaWorkspace.Name.IsEmptyOrNull() )
					{
						_workspaceByName.Add(alfaWorkspace.Name, alfaWorkspace);
					}
					if( !alfaWorkspace.ID.IsEmptyOrNull() )
					{
						_workspaceById.Add(alfaWorkspace.ID, alfaWorkspace);
					}

					foreach ( var alfWorkspaceItem in alfaWorkspace.WorkspaceItems )
					{
						// An item ID already indexed is skipped, so an item shared by several
						// workspaces is indexed once. A new ID whose name is already taken still
						// makes the name Add throw.
						if( !_workspaceById.ContainsKey(alfWorkspaceItem.ID) )
						{
							_workspaceById.Add(alfWorkspaceItem.ID, alfWorkspaceItem);
							_workspaceByName.Add(alfWorkspaceItem.Name, alfWorkspaceItem);
						}

						// Items match use cases by exact name. If the use case is missing, or is
						// present with Active false, Active_RT becomes false; only a present,
						// active use case gives true.
						var uCase = ucsd.UseCases.Find(uc=>uc.Name==alfWorkspaceItem.Name);

						alfWorkspaceItem.Active_RT = ((uCase!=null)&&uCase.Active);

						// The flat item list is kept unique by name, so the first item seen under
						// a name is the one listed.
						if( _alfaWorkspaceItems.Find(i => i.Name == alfWorkspaceItem.Name) == null )
						{
							_alfaWorkspaceItems.Add(alfWorkspaceItem);
						}
					}
					// Under a VDev license every defined workspace is licensed by ID, and the
					// return below skips the license filter, so WorkspacesToSQLString stays empty.
					if( _ms.LicenseManager.CurrentLicense is AlfaCore.Licensing.VDev.AlfaLicense )
						_licWorkspaces.Add(alfaWorkspace.ID);
				}
				if( _ms.LicenseManager.CurrentLicense is AlfaCore.Licensing.VDev.AlfaLicense ) return;
				
				var		whereClause = new AlfaStrArray();

				foreach ( var workspace in _ms.LicenseManager.CurrentLicense.Workspaces )
				{
					// License workspaces match by name, and only when the match is a Workspace,
					// not a WorkspaceItem; names with no match in the definition are ignored.
					if( GetWorkspaceByName(workspace.Name) as AlfaCore.Licensing.Workspace is { } alfaWorkspace )
					{
						_licWorkspaces.Adjoin(alfaWorkspace.ID);
						whereClause.Adjoin(alfaWorkspace.Name);

						foreach ( var item in alfaWorkspace.WorkspaceItems )
						{
							// Only active items join the filter, so an item whose use case is
							// inactive is left out even when its workspace is licensed.
							if (item.Active_RT)
								whereClause.Adjoin(item.Name);
						}
					}
				}

				// Each name is quoted with inner quotes doubled; for example, names O'Brien and
				// Risk give 'O''Brien','Risk'.
				WorkspacesToSQLString = string.Join(",", whereClause.Select(x => "'" + x.ToString().Replace("'", "''") + "'").ToList());
			}
			catch( System.Exception e )
			{
				LogHelper.WriteError(LogSubjects.General, "ProductScopeManager.Init", e);
			}
		}
	}
}
