using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A grid report definition object is read again when another definition is loaded into it.
    /// </summary>
    public class GridReportDefTests
    {
        [Fact]
        public void ASecondDefinitionDoesNotKeepThePictureColumnOfTheFirst()
        {
            GridReportDef def = new GridReportDef();
            def.ReadXml("<GridReportDef PictureColumn=\"Photo\"></GridReportDef>");
            Assert.Equal("Photo", def.PictureColumn);

            def.ReadXml("<GridReportDef></GridReportDef>");

            Assert.Equal("", def.PictureColumn);
        }
    }
}
