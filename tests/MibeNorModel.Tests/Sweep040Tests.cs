using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class Sweep040Tests
{
    private sealed class Generator : PubDefGeneratorBase
    {
        public Generator() : base(new AlfaPublicationGenerator(new AlfaModelSource(true)), new AlfaPublicationDef())
        {
        }

        public object Format(AlfaDataSet aDs, AlfaMappingInfo anInfo) => GetFormattedObject(aDs, anInfo);
    }

    /// <summary>
    /// A publication mapping formatted as a data set hands its data set to the exporter, which
    /// builds a table from it; the generator handed a data set back only under Layered, which no
    /// mapping holds, so such a mapping put nothing into the publication.
    /// </summary>
    [Fact]
    public void PublicationMappingFormattedAsDataSetHandsBackItsDataSet()
    {
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("NAME", AlfaValueType.String);
        ds.AddEmptyRow();
        AlfaMappingInfo mapping = new AlfaMappingInfo("Apps") { StringFormattingType = AlfaMappingInfo.MappingStringFormatting.DataSet };

        Assert.Same(ds, new Generator().Format(ds, mapping));
    }
}
