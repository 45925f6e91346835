using System;
using QuanoLix;

namespace AlfaCore.Design
{
	/// <summary>
	/// The Expand modules a license or a user's permissions can grant, and the designers that the
	/// Expand views open.
	/// </summary>
	public static class ExpandModule
	{
		/// <summary>
		/// The licensable Expand modules. Their names are stored in the user permissions
		/// (AlfaUserPermissions.ExpandModules), so a member keeps its spelling once released.
		/// </summary>
		public enum Types
		{
			ClassDesigner,
			PMDesigner,
			IconDesigner,
			ReportDesigner,
			PublicationDesigner,
			WFDesigner,
			SRVDesigner,
			DiagramDesigner,
			FunctionDesinger,
			ADIFDesigner,
			AdminDesigner,
			UtilDesigner,
			AEMFDesigner,
			GPDesigner,
			DataWorkbenchDesigner,
			SystemAdministrator,
			ManagersMenu,
		}

		/// <summary>
		/// The designers an Expand designer view can show. A view of type ExpandDesigner is named
		/// after one of these members.
		/// </summary>
		public enum Designers
		{
			UNDEF,
			Databases,
			MetaModel,
			Settings,
			Exports,
			Imports,
			ADIF,
			Integrations,
			Reports,
			Publication,
			Security,
			Configuration,
			Package,
			Admin,
			Users,
			Mandate,
			Context,
			SurPubDesigner,
			SurResDesigner,
			PgsqlADIF,
			MssqlADIF,
			MssqlMM,
			/// <summary>New kind: the business-function designer, which the callers test for beside Context.</summary>
			BusinessFunction = 22,
		}

		/// <summary>
		/// The translated caption of a module, as shown in lists of modules.
		/// </summary>
		public static string GetCaption(Types aType)
		{
			switch (aType)
			{
				case Types.ClassDesigner: return Tr.Translate("Class Designer");
				case Types.PMDesigner: return Tr.Translate("Presentation Designer");
				case Types.IconDesigner: return Tr.Translate("Icon Designer");
				case Types.ReportDesigner: return Tr.Translate("Report Designer");
				case Types.PublicationDesigner: return Tr.Translate("Publication Designer");
				case Types.WFDesigner: return Tr.Translate("Workflow Designer");
				case Types.SRVDesigner: return Tr.Translate("Survey Designer");
				case Types.DiagramDesigner: return Tr.Translate("Diagram Designer");
				case Types.FunctionDesinger: return Tr.Translate("Business Function Designer");
				case Types.ADIFDesigner: return Tr.Translate("ADIF Designer");
				case Types.AdminDesigner: return Tr.Translate("Administration Designer");
				case Types.UtilDesigner: return Tr.Translate("Utilities Designer");
				case Types.AEMFDesigner: return Tr.Translate("Reusable Elements Designer");
				case Types.GPDesigner: return Tr.Translate("Graphical Presentation Designer");
				case Types.DataWorkbenchDesigner: return Tr.Translate("Data Workbench Designer");
				case Types.SystemAdministrator: return Tr.Translate("System Administrator");
				case Types.ManagersMenu: return Tr.Translate("Managers Menu");
				default: return aType.ToString();
			}
		}

		/// <summary>
		/// The names of all modules, in declaration order.
		/// </summary>
		public static AlfaStrArray GetAllModuleNames()
		{
			AlfaStrArray result = new AlfaStrArray();
			foreach (string name in Enum.GetNames(typeof(Types)))
				result.Add(name);
			return result;
		}
	}
}
