namespace QuanoLix
{
	public partial class AlfaDiagramDescription
	{
		/// <summary>The assembly of the diagram type's handler class (its code); "" when it has none.</summary>
		public string AssemblyName { get; set; } = "";

		/// <summary>The diagram type's handler class (full name) in AssemblyName; "" when it has none.</summary>
		public string AssemblyClass { get; set; } = "";

		/// <summary>
		/// A report diagram definition: handled by the solution's report diagram handler
		/// (ITPlanSolution.ReportDiagramHandler in ITPlan), with one method per handler method type that
		/// handler serves. With a base definition, its nodes, connections, toolbox, actions, queries and
		/// connected diagrams are copied (the caller gives the copy its own name, caption and tech info).
		/// </summary>
		public static AlfaDiagramDescription CreateReportDiagramDef(AlfaDiagramDescription aBaseDef)
		{
			AlfaDiagramDescription def = new AlfaDiagramDescription();
			if (aBaseDef != null)
			{
				def.Name = aBaseDef.Name;
				def.Caption = aBaseDef.Caption;
				def.HelpFile = aBaseDef.HelpFile;
				def.HelpIndex = aBaseDef.HelpIndex;
				def.Accessibility = aBaseDef.Accessibility;
				def.NameDependency = aBaseDef.NameDependency;
				def.Nodes.AddRange(aBaseDef.Nodes);
				def.Connections.AddRange(aBaseDef.Connections);
				def.Buttons.AddRange(aBaseDef.Buttons);
				def.CustomButtons.AddRange(aBaseDef.CustomButtons);
				def.ToolboxItems.AddRange(aBaseDef.ToolboxItems);
				def.CustomActions = new AlfaStrArray(aBaseDef.CustomActions);
				def.Queries.AddRange(aBaseDef.Queries);
				def.ConnectedDiagrams.AddRange(aBaseDef.ConnectedDiagrams);
			}
			def.AssemblyName = "ITPlan";
			def.AssemblyClass = "ITPlanSolution.ReportDiagramHandler";
			// handler method name, method type: as the report diagram handler declares them
			string[,] methods = {
				{ "OnStartDesigner", "OnStartDesigner" }, { "OnRescan", "OnRescan" }, { "OnPostRescan", "OnPostRescan" },
				{ "OnGetApplicationSelector", "OnGetNodeSelector" }, { "OnGetEngineActionExecutor", "OnGetEngineActionExecutor" },
				{ "OnGenerateNet", "OnGenerateNet" }, { "OnAddInstance", "OnAddInstance" }, { "OnCreateInstance", "OnCreateInstance" },
				{ "OnBeforeEdit", "OnBeforeEdit" }, { "OnDuplicateInstance", "OnDuplicateInstance" }, { "OnGetSelector", "OnGetSelector" },
				{ "OnAfterCreateSemanticObject", "OnAfterCreate" }, { "OnExecuteAction", "OnExecuteAction" } };
			for (int i = 0; i < methods.GetLength(0); i++)
				def.Methods.Add(new AlfaMethod(methods[i, 0], methods[i, 1]));
			return def;
		}
	}
}
