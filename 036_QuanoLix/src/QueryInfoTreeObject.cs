/*
 * Holds a tree name, empty by default, and a node path list on top of QueryInfoObject; the
 * inherited XML methods neither write nor read these two fields.
 */
using NLog;

namespace QuanoLix
{
	public class QueryInfoTreeObject : QueryInfoObject
	{
		#region Private variables
		#endregion
	
		#region Public members

		private	string	treeName = "";
		private	AlfaStrArray	nodePath = new AlfaStrArray();

		#endregion 

		#region Class methods
		public QueryInfoTreeObject()
		{
		}

		public	string				TreeName
		{
			get{return treeName;}
			set{treeName=value;}
		}

		public	AlfaStrArray	NodePath
		{
			get{return nodePath;}
		}
		#endregion

		#region Readonly properties

		#endregion
	}
}
