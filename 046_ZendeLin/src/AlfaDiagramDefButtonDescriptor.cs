using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a custom toolbox button of a diagram definition. The class, operation, shape
	/// template, object selector, selected class and relation to base are picked from lists: the
	/// classes the definition shows, the button operations, the shape templates, the selectors,
	/// all classes and the reference properties of the button's class.
	/// </summary>
	public class AlfaDiagramDefButtonDescriptor : AlfaObjDescriptor
	{
		protected AlfaDesignDiagramDefInfo defInfo;

		public AlfaDiagramDefButtonDescriptor(IAlfaPropertyGrid aGrid, AlfaButtonDescription anObject, AlfaDesignDiagramDefInfo anInfo)
			: this(aGrid, anObject, anInfo, "ZendeLin.AlfaDiagramDefButtonTemplate,ZendeLin")
		{
		}

		/// <summary>
		/// For the descriptors of the other button types, which show the button through their own
		/// template. The members' visibility is set once the members are built.
		/// </summary>
		public AlfaDiagramDefButtonDescriptor(IAlfaPropertyGrid aGrid, AlfaButtonDescription anObject, AlfaDesignDiagramDefInfo anInfo, string aTemplate)
			: base(aGrid, anObject, "Briritor Diagram Button Description", aTemplate)
		{
			defInfo = anInfo;
			CheckVisibility();
		}

		public AlfaButtonDescription Button
		{
			get { return (AlfaButtonDescription)BaseObject; }
		}

		public AlfaDiagramDescription DiagramDef
		{
			get { return defInfo != null ? defInfo.DiagramDef : null; }
		}

		/// <summary>
		/// Shows or hides members that depend on the button's values; the custom button shows all
		/// of its members. Called when the descriptor is built.
		/// </summary>
		protected virtual void CheckVisibility()
		{
		}

		protected override string GetAssemblyClass()
		{
			string s = "";
			if (DiagramDef != null)
			{
				s = DiagramDef.AssemblyClass;
			}
			return s;
		}

		protected override string GetAssemblyName()
		{
			string s = "";
			if (DiagramDef != null)
			{
				s = DiagramDef.AssemblyName;
			}
			return s;
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				case "ClassName":
				case "OperationDesign":
				case "ShapeTemplate":
				case "ObjSelector":
				case "SelectedClass":
				case "RelationToBase":
					return true;
			}
			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// The selector and the selected class also accept typed names; the other lists allow only
		/// the values offered.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				case "ClassName":
				case "OperationDesign":
				case "ShapeTemplate":
				case "RelationToBase":
					return true;
				case "ObjSelector":
				case "SelectedClass":
					return false;
			}
			return base.IsMemberCollectionExclusive(md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName")
			{
				// The classes of the definition's nodes and connections, each once, sorted.
				AlfaStrArray vals = new AlfaStrArray();
				if (DiagramDef != null)
				{
					foreach (AlfaNodeDescription nd in DiagramDef.Nodes)
					{
						if (!string.IsNullOrEmpty(nd.ClassName) && !vals.Contains(nd.ClassName))
						{
							vals.Add(nd.ClassName);
						}
					}
					foreach (AlfaConnectionDescription cd in DiagramDef.Connections)
					{
						if (!string.IsNullOrEmpty(cd.LinkClass) && !vals.Contains(cd.LinkClass))
						{
							vals.Add(cd.LinkClass);
						}
					}
				}
				vals.Sort();
				return new TypeConverter.StandardValuesCollection(vals);
			}
			if (md.Name == "OperationDesign")
			{
				return new TypeConverter.StandardValuesCollection(Enum.GetNames(typeof(ButtonOperation)));
			}
			if (md.Name == "ShapeTemplate")
			{
				// An empty first entry lets the button draw the class's own shape.
				AlfaStrArray vals = new AlfaStrArray();
				vals.Set(AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, false, false, true));
				vals.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(vals);
			}
			if (md.Name == "ObjSelector")
			{
				AlfaViewManager viewManager = ms.ViewManager;
				AlfaStrArray vals = new AlfaStrArray();
				for (int i = 0; i < viewManager.Selectors.Count; i++)
				{
					vals.Add(viewManager.Selectors[i].Name);
				}
				vals.Sort();
				vals.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(vals);
			}
			if (md.Name == "SelectedClass")
			{
				AlfaStrArray classes = ms.GetAllClassNames(true, IsDesignLight, true, false);
				classes.Sort();
				classes.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(classes);
			}
			if (md.Name == "RelationToBase")
			{
				// The reference properties of the button's class; empty when the class is unknown.
				AlfaStrArray vals = new AlfaStrArray();
				AlfaClass cls = ms.FindClassByName(Button.ClassName);
				if (cls != null)
				{
					AlfaPropertyArray pa = cls.GlobalProperties;
					for (int i = 0; i < pa.Count; i++)
					{
						if (pa[i].IsReference())
						{
							vals.Add(pa[i].Name);
						}
					}
					vals.Sort();
				}
				vals.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(vals);
			}
			return base.GetMemberCollection(md);
		}
	}
}
