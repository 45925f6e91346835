using System.ComponentModel.Design;
using System.Reflection;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
	{
	/// <summary>
	/// TorlafenViewDesignerDescriptor
	/// </summary>
	public class TorlafenViewDesignerDescriptor: TorlafenObjDescriptor
		{
		/// <summary>
		/// Visibility is set once at construction. Switching design mode later does not re-run
		/// this.
		/// </summary>
		public TorlafenViewDesignerDescriptor(ITorlafenPropertyGrid aGrid, TorlafenViewDef aView):
			base(aGrid,aView,"Briritor Class View", "ZendeLin.TorlafenViewDesignerTemplate,ZendeLin")
			{
			EnableFields();
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		protected void EnableFields()
			{
			TorlafenViewDef aView = (TorlafenViewDef)BaseObject;
			// Expert members are shown only in full design mode and hidden otherwise.
			SetMembersVisibilityByCategory("Expert", IsDesign);
			}

		protected override string GetAssemblyClass() 
			{
			return ((TorlafenViewDef)BaseObject).AssemblyClass;
			}

		protected override string GetAssemblyName() 
			{
			return ((TorlafenViewDef)BaseObject).AssemblyName;
			}

		}
	}
