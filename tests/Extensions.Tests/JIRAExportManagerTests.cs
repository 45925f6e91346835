/*
 * Checks that the JIRA export manager's data-type lookup, asked for an array of option items with
 * no custom type, returns the definition whose custom type name is empty, not the multi-select
 * one.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.UIHandlers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>024: array data types configured once plain and once for a custom type.</summary>
    public class JIRAExportManagerTests
    {
        [Fact]
        public void ArrayFieldWithoutCustomTypeGetsThePlainEntry()
        {
            var mgr = new JIRAExportManager("<JIRAExportManager/>", null);
            var plain = new DefinedJiraDataType(mgr, null) { Name = "OptionArray", JiraTypeName = "array", JiraArrayItem = "option", JiraCustomTypeName = string.Empty };
            var multiSelect = new DefinedJiraDataType(mgr, null) { Name = "MultiSelect", JiraTypeName = "array", JiraArrayItem = "option", JiraCustomTypeName = "com.atlassian.jira.plugin.system.customfieldtypes:multiselect" };
            mgr.DataTypes = new List<DefinedJiraDataType> { plain, multiSelect };

            // Both definitions share "array" and "option", so JiraCustomTypeName alone tells them
            // apart; a null custom type must match the empty one.
            Assert.Same(plain, mgr.GetDataType("array", "option", null));
        }
    }
}
