using System.ComponentModel;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a property of an object profile: the grid shows the members of
	/// ProfilePropertyTemplate; the Property member offers the properties of the object view's
	/// class.
	/// </summary>
	public class ProfilePropertyDescriptor : AlfaObjDescriptor
	{
		private readonly string className;

		public ProfilePropertyDescriptor(IAlfaPropertyGrid aGrid, ProfilePropertyDef aProperty, string aClassName, AlfaObjectViewDef anObjectView)
			: base(aGrid, aProperty, "Briritor Profile Property", "ZendeLin.ProfilePropertyTemplate,ZendeLin", false, anObjectView)
		{
			className = aClassName;
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "PropName")
				return true;
			return base.HasMemberCollection(md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "PropName")
			{
				// The empty entry comes first: a property given by its query names none.
				AlfaStrArray names = new AlfaStrArray();
				names.Add("");
				AlfaClass aClass = ms.FindClassByName(className);
				if (aClass != null)
				{
					AlfaPropertyArray props = aClass.GlobalProperties;
					for (int i = 0; i < props.Count; i++)
						names.Add(props[i].Name);
				}
				return new TypeConverter.StandardValuesCollection(names);
			}
			return base.GetMemberCollection(md);
		}
	}
}
