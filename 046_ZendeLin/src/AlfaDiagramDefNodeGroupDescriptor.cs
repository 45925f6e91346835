using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a node group of a diagram definition. The member class is one of the classes
	/// the definition shows; the property is a reference property of the group's class, the back
	/// property one of the member class.
	/// </summary>
	public class AlfaDiagramDefNodeGroupDescriptor : AlfaObjDescriptor
	{
		AlfaDesignDiagramDefInfo ddInfo;
		AlfaDiagramDescription def;

		public AlfaDiagramDefNodeGroupDescriptor(IAlfaPropertyGrid aGrid, AlfaNodeGroup anObject, AlfaDesignDiagramDefInfo anInfo)
			: base(aGrid, anObject, "Briritor Diagram Node Group", "ZendeLin.AlfaDiagramDefNodeGroupTemplate,ZendeLin")
		{
			ddInfo = anInfo;
			if (ddInfo != null)
			{
				def = ddInfo.DiagramDef;
			}
		}

		public AlfaNodeGroup NodeGroup
		{
			get { return (AlfaNodeGroup)BaseObject; }
		}

		public AlfaDiagramDescription DiagramDef
		{
			get { return def; }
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
			if (md.Name == "ClassName" || md.Name == "Property" || md.Name == "BackProperty")
			{
				return true;
			}
			return base.HasMemberCollection(md);
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName" || md.Name == "Property" || md.Name == "BackProperty")
			{
				return true;
			}
			return base.IsMemberCollectionExclusive(md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName")
			{
				AlfaStrArray vals = new AlfaStrArray();
				if (def != null)
				{
					foreach (AlfaNodeDescription nd in def.Nodes)
					{
						if (!string.IsNullOrEmpty(nd.ClassName) && !vals.Contains(nd.ClassName))
						{
							vals.Add(nd.ClassName);
						}
					}
				}
				vals.Sort();
				return new TypeConverter.StandardValuesCollection(vals);
			}
			if (md.Name == "Property")
			{
				return new TypeConverter.StandardValuesCollection(GetRefProperties(NodeGroup.GroupClassName));
			}
			if (md.Name == "BackProperty")
			{
				return new TypeConverter.StandardValuesCollection(GetRefProperties(NodeGroup.ClassName));
			}
			return base.GetMemberCollection(md);
		}

		/// <summary>
		/// The reference properties of a class, sorted, after an empty entry; only the empty entry
		/// when the class is not found.
		/// </summary>
		private AlfaStrArray GetRefProperties(string aClassName)
		{
			AlfaStrArray result = new AlfaStrArray();
			AlfaClass cls = string.IsNullOrEmpty(aClassName) ? null : ms.FindClassByName(aClassName);
			if (cls != null)
			{
				AlfaPropertyArray pa = cls.GlobalProperties;
				for (int i = 0; i < pa.Count; i++)
				{
					if (pa[i].IsReference())
					{
						result.Add(pa[i].Name);
					}
				}
				result.Sort();
			}
			result.Insert(0, "");
			return result;
		}
	}
}
