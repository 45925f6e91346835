/*
 * Shows a view export definition in the property grid. AlfaExportViewTemplate declares six
 * members, all read-only except Title. AlfaExportViewDescriptor only binds that template, by its
 * assembly-qualified name, to an AlfaExportViewDef and overrides no behaviour, so edits go
 * entirely through AlfaObjDescriptor.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;

namespace AlfaDesign
{
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaExportViewTemplate
	{
		#region members

		[AlfaDMember( "View", "View", IsEditable = false, Description="The technical name of the page view." )]
		public string view;

		[AlfaDMember( "Name", "Name", IsEditable = false, Description="The name of the view export definition defined when creating the view export definition in the user interface." )]
		public string name;

		/// <summary>
		/// Title is the only member the user can edit.
		/// </summary>
		[AlfaDMember( "Title", "Title", IsEditable = true, Description="The title of the view export definition defined when creating the view export definition in the user interface." )]
		public string title;

		[AlfaDMember( "Comments", "Comments", IsEditable = false, EditorType = typeof( BellaTra.AlfaPropGridTextEditor ), Description="The comment defined when creating the view export definition in the user interface." )]
		public string comments;

		[AlfaDMember( "Base Class", "BaseClass", IsEditable = false, Description="The object class for which the page view shall be published." )]
		public string baseClass;

		/// <summary>
		/// Context, like Comments, is attached to the text editor but stays read-only.
		/// </summary>
		[AlfaDMember( "Context", "ContextXml", IsEditable = false, EditorType = typeof( BellaTra.AlfaPropGridTextEditor ), Description="The filter settings of the report during the creation of the view export definition in the user interface." )]
		public string contextXml;

		#endregion
		#region methods
		#endregion
	}

	public class AlfaExportViewDescriptor : AlfaObjDescriptor
	{
		AlfaExportViewDef def = null;

		public AlfaExportViewDescriptor( IAlfaPropertyGrid aGrid, AlfaExportViewDef aDef )
			: base( aGrid, aDef, "Briritor Export View Description", "AlfaDesign.AlfaExportViewTemplate,AlfaDesign" )
		{
			def = aDef;
		}
	}
}
