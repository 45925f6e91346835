/*
 * Wraps a PresentationToolbarStyle in a grid descriptor laid out by ToolbarStyleTemplate, which is
 * found in this class's assembly.
 */
using QuanoLix;
using static QuanoLix.AlfaGuiScheme;
using PrideRen;
using AlfaCore;

namespace ZendeLin {
	public class GSFontStyleDescriptor: AlfaObjDescriptor {
		public GSFontStyleDescriptor(IAlfaPropertyGrid aGrid, PresentationToolbarStyle aStyle, AlfaObjDescriptor aParent) : base(aGrid, aStyle, "Toolbar Style", typeof(ToolbarStyleTemplate).FullName + "," + System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.Assembly.GetName().Name, aParent)
{
EnableFields();
}private void EnableFields() {
		}
	}
}
