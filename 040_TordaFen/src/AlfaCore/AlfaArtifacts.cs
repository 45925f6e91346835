namespace AlfaCore
{
	/// <summary>
	/// Names of the meta-model's report diagrams (class ReportDiagram, its properties and the context values of
	/// the report diagram views) and of the actions and buttons of their presentation diagrams, as the diagram
	/// engine, the diagram list report and the static diagram view handlers name them.
	/// </summary>
	public static class AlfaArtifacts
	{
		/// <summary>The class of the diagrams a report makes for an object.</summary>
		public const string ReportDiagramClassName = "ReportDiagram";
		/// <summary>The object the report diagram was made for.</summary>
		public const string ReportDiagramMasterObject = "MASTEROBJECT";
		/// <summary>The name of the diagram definition of the report diagram.</summary>
		public const string ReportDiagramDiagramDef = "DIAGRAMDEF";
		/// <summary>The diagram view chosen in the view's context.</summary>
		public const string ReportDiagramContextInfoDiagramView = "DiagramView";
		/// <summary>The link properties ("Class:Property" lines) chosen in the view's context.</summary>
		public const string ReportDiagramContextInfoLinkProperty = "LinkProperty";
		/// <summary>The object property values chosen in the view's context.</summary>
		public const string ReportDiagramContextInfoObjectPropertyValue = "ObjectPropertyValue";
		/// <summary>The object state chosen in the view's context.</summary>
		public const string ObjectStateDiagramStatus = "Status";
		/// <summary>Buttons that apply to the view's base instance.</summary>
		public const string bsChoiceBaseInstance = "BaseInstance";

		/// <summary>Actions of the report diagrams.</summary>
		public static class ActionInfo
		{
			public const string DeleteCurrentDiagram = "DeleteCurrentDiagram";
			public const string ActivateAggregation = "ActivateAggregation";
		}

		/// <summary>Buttons of the report diagrams.</summary>
		public static class ButtonInfo
		{
			/// <summary>The group of the create buttons.</summary>
			public const string New = "&New";
		}

		/// <summary>Columns of the data sets the report diagram views fill.</summary>
		public static class DataSetAttributes
		{
			public const string Name = "Name";
		}
	}
}
