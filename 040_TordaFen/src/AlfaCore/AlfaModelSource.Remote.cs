namespace AlfaCore
{
	public partial class AlfaModelSource
	{
		/// <summary>
		/// Tells whether this model source reaches its repository through a remote application
		/// server instead of opening the database itself. The alias file reader refuses remote
		/// aliases (AlfaMSAlias.ReadAttrXml stops at IsRemote="true"), so every model source is
		/// opened on its own database and this is always false; the batch consoles then run their
		/// job in their own process (ExecuteJobLocal).
		/// </summary>
		public bool IsRemote()
		{
			return false;
		}
	}
}
