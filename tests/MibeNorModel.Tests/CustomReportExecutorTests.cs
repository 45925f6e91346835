using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class CustomReportExecutorTests
{
    // An executor that maps a filter view's edit box as its native SQL parameter mapping does
    // (SourceControlType Edit, the bound property's type), as the editable class view's mapping
    // manager derives from it.
    private class EditBoxExecutor : CustomReportExecutor
    {
        public EditBoxExecutor() : base(new AlfaModelSource(true))
        {
        }

        public string ToNativeSql(AlfaValue aValue, AlfaValueType aPropertyType)
        {
            return ConvertAlfaValueToSQLParamValue(new QueryParameterMappingContext
                                                   {
                                                       ParameterName = "@COST",
                                                       ParameterValue = aValue,
                                                       SourceControlType = ControlTypeNames.Edit,
                                                       SourceControlDefinedValueType = aPropertyType
                                                   }, false);
        }
    }

    /// <summary>
    /// Text typed into an edit box bound to a real property goes into the native SQL as a quoted
    /// string, as text for other property types does; a quote in it is doubled.
    /// </summary>
    [Fact]
    public void TextInAnEditBoundToARealPropertyIsQuoted()
    {
        Assert.Equal("N'1''000'", new EditBoxExecutor().ToNativeSql(new AlfaStrValue("1'000"), AlfaValueType.Real));
    }
}
