using System;
using System.Linq;
using System.Reflection;
using AlfaCore;
using AlfaDesign.ExternalSource;
using BellaTra;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045/067: the design property grid opens a member's text editor by the name it looks up
    /// (AlfaPropGridEditorTypes.TextEditor), 045's descriptors find their templates by the
    /// assembly-qualified names they hand on, and the external-source editor gets the design handler
    /// and connector its source's type asks for.
    /// </summary>
    public class DesignerEditorTests
    {
        [Fact]
        public void TheGridFindsTheTextEditorByItsNameAndCanCreateIt()
        {
            // AlfaPropGrid.EditValue: Type.GetType(...), then CreateEditor's (AlfaModelSource) constructor.
            Type editorType = Type.GetType("BellaTra.AlfaPropGridTextEditor,BellaTra");

            Assert.NotNull(editorType);
            Assert.True(typeof(AlfaIDEditor).IsAssignableFrom(editorType));
            Assert.NotNull(editorType.GetConstructor(new[] { typeof(AlfaModelSource) }));
        }

        [Fact]
        public void TheGridFindsTheLicenceTemplateParameterEditorByItsName()
        {
            // AlfaPropGrid.EditValue: LicenseTemplateParameterEditor names "AlfaDesign.AlfaLicenseTemplateParametersEditor,AlfaDesign".
            Type editorType = Type.GetType("AlfaDesign.AlfaLicenseTemplateParametersEditor,AlfaDesign");

            Assert.NotNull(editorType);
            Assert.True(typeof(AlfaIDEditor).IsAssignableFrom(editorType));
            Assert.NotNull(editorType.GetConstructor(new[] { typeof(AlfaModelSource) }));
        }

        [Fact]
        public void AConnectionDescriptorFindsItsTemplateByTheNameItHandsOn()
        {
            // ConnectionDescriptor's base call names its template "...ConnectionTemplate,AlfaDesign".
            FieldInfo[] members = QuanoLix.AlfaPropGridCodeManager.GetTemplateMembers(
                "AlfaDesign.ExternalSourceDescriptors.ConnectionTemplate,AlfaDesign");

            Assert.NotNull(members);
            Assert.Contains("connString", members.Select(m => m.Name));
        }

        [Fact]
        public void AnLdapSourceGetsTheLdapHandlerWithAnLdapConnectorOnThatSource()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaExternalSource source = new AlfaExternalSource { Name = "Directory", Type = AlfaExternalSource.Types.LDAP };

            ExternalSourceDesignHandler handler = ExternalSourceDesignHandler.CreateHandler(ms, source);

            Assert.IsType<LDAPDesignHandler>(handler);
            // The LDAP handler reads its connector as AlfaExtLDAPConnector.
            Assert.IsType<AlfaExtLDAPConnector>(handler.Connecter);
            Assert.Same(source, handler.Connecter.Source);
            Assert.Same(ms, handler.Connecter.ModelSource);
        }
    }
}
