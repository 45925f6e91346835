/*
 * Tree-control descriptor that adds nothing to its base except the template type name passed along
 * with the view and control definitions.
 */
using System.CodeDom.Compiler;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Summary description for AlfaTreeControlDescriptor.
	/// </summary>
	public class AlfaTreeControlDescriptor : AlfaViewControlDescriptor
	{
		public AlfaTreeControlDescriptor( IAlfaPropertyGrid aGrid, AlfaViewDef aViewDef, AlfaControlDef aControlDef)
			: base(aGrid, aViewDef, aControlDef, "ZendeLin.AlfaTreeControlTemplate,ZendeLin")
		{
		}
	}
}
