using System;
using System.Collections;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// The diagram a primary diagram report (BAM_PrimaryDiagramReportView) shows, with the
	/// lookups its rules work on.
	/// </summary>
	public class DiagramInfo
	{
		private AlfaReference reference = AlfaReference.Empty;
		private AlfaDiagram diagram;
		private RefHashArray objRefs = new RefHashArray();
		private Hashtable items = new Hashtable();
		private Hashtable classRules = new Hashtable();

		public DiagramInfo()
		{
		}

		/// <summary>
		/// The diagram object of the repository.
		/// </summary>
		public AlfaReference Reference
		{
			set { reference = value; }
			get { return reference; }
		}

		public AlfaDiagram Diagram
		{
			set { diagram = value; }
			get { return diagram; }
		}

		/// <summary>
		/// The model objects the diagram shows.
		/// </summary>
		public RefHashArray ObjRefs
		{
			get { return objRefs; }
		}

		/// <summary>
		/// Model object reference -> AlfaDiagramObjectArray of the shapes that show it.
		/// </summary>
		public Hashtable Items
		{
			get { return items; }
		}

		/// <summary>
		/// Class id -> AlfaIntArray of the indicator rules that hit an object of the class.
		/// </summary>
		public Hashtable ClassRules
		{
			get { return classRules; }
		}

		/// <summary>
		/// Empties the lookups before the diagram is loaded again.
		/// </summary>
		public void ClearHashs()
		{
			objRefs.Clear();
			items.Clear();
			classRules.Clear();
		}
	}
}
