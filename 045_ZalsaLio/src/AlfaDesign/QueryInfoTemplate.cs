/*
 * Defines, through attributes on plain fields, how a property grid presents a query problem: each
 * field gets a display label, a second name and its read-only, editor or description settings.
 * QueryInfoDescriptor names this class in its assembly-qualified template string and adjusts its
 * Query and Message members after the base descriptor is built.
 */
using QuanoLix;
using AlfaCore;
using BellaTra;

using PrideRen;

namespace AlfaDesign
{
	[AlfaClass("AlfaDesignTemplate")]
	public class QueryInfoTemplate
	{
		[AlfaDMember("Caption", "Caption", IsReadOnly = true,
			Description= "The caption of the configuration object for that the Briritor query is defined.")]
		public string caption;

		/// <summary>
		/// The query text can't be edited in place but is opened through the text editor type, and
		/// the descriptor keeps this member enabled.
		/// </summary>
		[AlfaDMember("Query", "Query", IsEditable = false, EditorType = typeof(AlfaPropGridTextEditor),
			Description = "Allows to open the Briritor query in a text editor that is read only.")]
		public string sql;

		[AlfaDMember("Error Code", "ErrCode", IsReadOnly = true, 
			Description = "The type of error that occurred. For example, the error code for erroneous Briritor queries is ErrorInQuery.")]
		public QueryInfo.ErrorCodes errCode;

		[AlfaDMember("Owner Type", "OwnerType", IsReadOnly = true, 
			Description = "The Owner Type attribute is only specified for a subset of Briritor queries and provides information about the use of "
			+ "the Briritor query. For example, an Briritor query defined to find workflow responsibles for a workflow step would have "
			+ "Owner Type = WorkflowObjectQuery.")]
		public QueryInfo.OwnerTypes ownerType;

		[AlfaDMember("Message", "Message", IsEditable = false, EditorType = typeof(AlfaPropGridTextEditor),
			Description = "The kind of error that occurred in the Briritor query. For example, if an object class that is no longer part of the "
			+ "meta-model is referenced in the Briritor query, the message 'Can’t find class: <class name>' will be displayed.")]
		public string msg;

		/// <summary>
		/// Path is an array of strings, and when it is expanded in the grid its entries are
		/// read-only as well.
		/// </summary>
		[AlfaDMember("Path", "Path", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = false, EditorType = typeof(AlfaPropGridTextEditor),
			Description = "The path to the Briritor query in the configuration.")]
		public AlfaStrArray path;
	};
}
