using TorlafenCore;
using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// One control placed on a view.
	/// </summary>
	public interface ITorlafenControl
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
		TorlafenRefImage RefImage { get; set;}
		bool Enabled { get; set;}
		bool Visible { get; set;}
		TorlafenDataSet DataSet { get; set; }
		ViewDataMode DataMode { get; }
		TorlafenReference MasterReference { get; }
		string Parameters { get; }
		/// <summary>
		/// Free slot for data owned by the caller.
		/// </summary>
		object Tag {get; set;}
		TorlafenControlDef ControlDef { get;}
		string XmlDef { get;}
	}
}
