/*
 * Shows an external source connection in a property grid. The attributed fields of
 * ConnectionTemplate define the displayed members, and ConnectionDescriptor passes that template
 * to AlfaObjDescriptor by its assembly-qualified name string, together with the connection object
 * that is edited. The constructor then hides the LDAP-only members, depending on the owning
 * source's type and on the connection's protocol version.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using static System.ComponentModel.TypeConverter;
using PrideRen;
using QuanoLix;
using BellaTra;
using AlfaCore;
using AlfaWin;

namespace AlfaDesign.ExternalSourceDescriptors
{
	//create a template for property changing
	[AlfaClass("AlfaDesignTemplate")]
	public class ConnectionTemplate
	{
		[AlfaDMember("Connection String", "ConnectionString", EditInExpand = ExpandEditModes.ReadOnly, EditorType = typeof(AlfaPropGridTextEditor), Description = "")]
		public string connString;

		[AlfaDMember("Authentication Mode", "AuthenticationMode", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public string authMode;

		[AlfaDMember("Use Sort Options", "UseSortOptions", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public bool bUseSortOptions;

		[AlfaDMember("Dispose After Query", "DisposeAfterQuery", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public bool bDisposeAfterQuery;

		[AlfaDMember("Case Sensitive", "CaseSensitive", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public bool bCaseSensitive;

		[AlfaDMember("Login Name", "LoginNameForDesign", EditInExpand = ExpandEditModes.ReadOnly, EditorType = typeof(AlfaPropGridTextEditor), IsPassword = true, Description = "")]
		public string LoginNameEnc;

		[AlfaDMember("Login Password", "LoginPasswordForDesign", EditInExpand = ExpandEditModes.ReadOnly, EditorType = typeof(AlfaPropGridTextEditor), IsPassword = true, Description = "")]
		public string LoginPasswordEnc;

		[AlfaDMember("LDAP Version", "ProtocolVersion", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public AlfaExtLDAPConnector.ProtocolVersions prodVersion;

		[AlfaDMember("Base DN", "BaseDN", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public string baseDN;
	}

	public class ConnectionDescriptor: AlfaObjDescriptor
	{
		/// <summary>
		/// anObj is only read for its Type; aConn is the object handed to the base, so it is the
		/// object behind the grid members.
		/// </summary>
		public ConnectionDescriptor(IAlfaPropertyGrid aGrid, AlfaExternalSource anObj, AlfaExternalSourceConnection aConn, bool bReadOnly):
			base(aGrid, aConn, "External Source Connection", "AlfaDesign.ExternalSourceDescriptors.ConnectionTemplate,AlfaDesign", true, null)
		{
			SetMemberVisible("ProtocolVersion", anObj.Type == AlfaExternalSource.Types.LDAP);
			// BaseDN needs both conditions. For example, an LDAP source using V3 shows
			// ProtocolVersion but hides BaseDN, and a non-LDAP source hides both. Visibility is
			// set once here, so a later change of ProtocolVersion is not re-evaluated by this
			// class.
			SetMemberVisible("BaseDN", anObj.Type == AlfaExternalSource.Types.LDAP && aConn.ProtocolVersion == AlfaExtLDAPConnector.ProtocolVersions.V2);
		}

	}
}
