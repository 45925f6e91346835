using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a default objects query of a diagram definition: the query is a report, picked
	/// from the query reports of the model (the diagram engine fills a new diagram with the objects
	/// the reports return).
	/// </summary>
	public class AlfaDiagramDefQueryDescriptor : AlfaObjDescriptor
	{
		AlfaDesignDiagramDefInfo ddInfo;
		AlfaDiagramDescription def;

		public AlfaDiagramDefQueryDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramQueryDescription anObject, AlfaDesignDiagramDefInfo anInfo)
			: base(aGrid, anObject, "Briritor Diagram Query", "ZendeLin.AlfaDiagramDefQueryTemplate,ZendeLin")
		{
			ddInfo = anInfo;
			if (ddInfo != null)
			{
				def = ddInfo.DiagramDef;
			}
		}

		public AlfaDiagramQueryDescription Query
		{
			get { return (AlfaDiagramQueryDescription)BaseObject; }
		}

		protected override string GetAssemblyClass()
		{
			return def != null ? def.AssemblyClass : "";
		}

		protected override string GetAssemblyName()
		{
			return def != null ? def.AssemblyName : "";
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "Name")
			{
				return true;
			}
			return base.HasMemberCollection(md);
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "Name")
			{
				return true;
			}
			return base.IsMemberCollectionExclusive(md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "Name")
			{
				// The reports of the query types (Briritor, native SQL and AQL queries), by name.
				AlfaStrArray vals = new AlfaStrArray();
				foreach (AlfaReport r in ms.ReportManager.Reports)
				{
					if (r.Type == AlfaReport.Types.Query || r.Type == AlfaReport.Types.NativeSql ||
						r.Type == AlfaReport.Types.NativeSql || r.Type == AlfaReport.Types.Query)
					{
						vals.Add(r.Name);
					}
				}
				vals.Sort();
				return new TypeConverter.StandardValuesCollection(vals);
			}
			return base.GetMemberCollection(md);
		}
	}
}
