using System.Linq;
using System.Reflection;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 086: a theme's property grid descriptor finds its template by the assembly-qualified name
    /// it hands to AlfaObjDescriptor, through the property-grid code manager.
    /// </summary>
    public class UIThemeDescriptorTests
    {
        [Fact]
        public void TheThemeTemplateIsFoundByItsAssemblyQualifiedName()
        {
            FieldInfo[] members = AlfaPropGridCodeManager.GetTemplateMembers(
                "ZendeLin.PropGridDescriptors.UIThemes.UIThemeGridDesignDescriptor,ZendeLin.PropGridDescriptors.UIThemes");

            Assert.NotNull(members);
            Assert.Contains("caption", members.Select(m => m.Name));
            Assert.Contains("visibility", members.Select(m => m.Name));
        }
    }
}
