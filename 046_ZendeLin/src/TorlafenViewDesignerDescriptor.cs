/*
 * Presents a view definition through the designer template. Members in the Expert category are
 * shown only in design mode, and the assembly class and name are read from the wrapped view
 * definition.
 */
using System.ComponentModel.Design;
using System.Reflection;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
	{
	/// <summary>
	/// TorlafenViewDesignerDescriptor
	/// </summary>
	public class AlfaViewDesignerDescriptor: AlfaObjDescriptor
		{
		public AlfaViewDesignerDescriptor(IAlfaPropertyGrid aGrid, AlfaViewDef aView):
			base(aGrid,aView,"Briritor Class View", "ZendeLin.AlfaViewDesignerTemplate,ZendeLin")
			{
			EnableFields();
			}

		////////////////////////////////////////////////////////////////////////////////////
		//
		protected void EnableFields()
			{
			AlfaViewDef aView = (AlfaViewDef)BaseObject;
			// Visibility is set once from IsDesign when the descriptor is built.
			SetMembersVisibilityByCategory("Expert", IsDesign);
			}

		protected override string GetAssemblyClass() 
			{
			return ((AlfaViewDef)BaseObject).AssemblyClass;
			}

		protected override string GetAssemblyName() 
			{
			return ((AlfaViewDef)BaseObject).AssemblyName;
			}

		}
	}
