namespace QuanoLix
{
	public partial class AlfaDiagramDescription
	{
		/// <summary>
		/// The queries of the diagram type's node and connection classes, one child per node or
		/// connection description that has any.
		/// </summary>
		public QueryInfoObject ScanForQueries()
		{
			QueryInfoObject result = new QueryInfoObject();
			result.Name = Name;
			result.Caption = Caption;
			result.Owner = this;
			for (int i = 0; i < Nodes.Count; i++)
			{
				QueryInfoObject nodeInfo = Nodes[i].ScanForQueries();
				if (!QueryInfoObject.IsNullOrEmpty(nodeInfo))
					result.AddChildInfo(nodeInfo);
			}
			for (int i = 0; i < Connections.Count; i++)
			{
				QueryInfoObject connectionInfo = Connections[i].ScanForQueries();
				if (!QueryInfoObject.IsNullOrEmpty(connectionInfo))
					result.AddChildInfo(connectionInfo);
			}
			return result;
		}
	}
}
