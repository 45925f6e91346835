/*
 * Describes what a licence grants: class capabilities and per-class instance limits, expand and
 * developer rights, concurrent users, workspaces, partner status, key version, its holder and
 * whether it is valid on a given date.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.Design;

namespace AlfaCore.Licensing
{
		public interface IAlfaLicense
		{
				bool HasClasses(AlfaStrArray aCapability);
				int GetMaxClassInstancesCount(string aClassName);
				bool HasExpand { get; }
				bool HasDeveloper { get; }
				bool HasExpandModule(AlfaCore.Design.ExpandModule.Types aType);
				int GetMaxConcurrentUserCount();
				KeyVersion LicVersion { get; }
				bool CheckValidity(DateTime aDate);
				bool SupportWorkspaces_Design { get; }
				List<Workspace> Workspaces { get; }
				bool IsPartner { get; }
				string IssuedFor { get; }
		}
}
