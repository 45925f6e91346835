using AlfaCore;
using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// One control placed on a view.
	/// </summary>
	public interface IAlfaControl
	{
		//Свойства
		string Name { get;}
		string Caption { get; set;}
		string Hint { get; set;}	
		string UserHint { get; set; }
		string PropertyName { get;}
		string Data { get; set;}
		/// <summary>
		/// Read-only, like ControlDef and XmlDef, which come from the control definition.
		/// </summary>
		string CustomAttribute { get; }
		AlfaRefImage RefImage { get; set;}
		bool Enabled { get; set;}
		bool Visible { get; set;}
		AlfaDataSet DataSet { get; set; }
		ViewDataMode DataMode { get; }
		AlfaReference MasterReference { get; }
		string Parameters { get; }
		/// <summary>
		/// Free slot for data owned by the caller.
		/// </summary>
		object Tag {get; set;}
		AlfaControlDef ControlDef { get;}
		string XmlDef { get;}
		/// <summary>The presentation object the control shows, its sub type, the caller's data on it, and emptying its data.</summary>
		AlfaPresentationObject PresentationObject { get; set; }
		string SubType { get; set; }
		object UserData { get; set; }
		void ClearData();
	}
}
