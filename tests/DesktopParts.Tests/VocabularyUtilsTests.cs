/*
 * Runs two binary vocabulary exporters on the same data: one from AlfaDesign, and one from
 * ZendeLin whose Export takes the vocabularies before the originals. The data is one German
 * vocabulary of the metamodel source that translates only City. ReadBack gives each export a fresh
 * temporary folder and expects the export to return 1. It then reads the single written file as an
 * Int32 count followed by the vocabulary in its own stream format.
 */
using System.IO;
using System.Linq;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// The binary vocabulary export (045's and 046's VocabularyUtils.Export) writes one file: the
    /// number of vocabularies, then each vocabulary, as the binary import reads it back.
    /// </summary>
    public class VocabularyUtilsTests
    {
        [Fact]
        public void TheBinaryExportIsReadBackByTheImport()
        {
            ReadBack(dir => AlfaDesign.VocabularyUtils.Export(NewModelSource(), Originals(), new AlfaVocabularyArray { German() }, VocFiles.Bin, dir, false));
        }

        [Fact]
        public void TheBuildBinaryExportIsReadBackByTheImport()
        {
            ReadBack(dir => ZendeLin.VocabularyUtils.Export(NewModelSource(), new AlfaVocabularyArray { German() }, Originals(), VocFiles.Bin, dir, false));
        }

        private static AlfaModelSource NewModelSource()
        {
            return new AlfaModelSource(true);
        }

        private static AlfaVocCompilation Originals()
        {
            AlfaVocCompilation originals = new AlfaVocCompilation();
            originals.Metamodel.AddOriginal("Name", AlfaAccessibility.Public, true, 1033);
            originals.Metamodel.AddOriginal("City", AlfaAccessibility.Public, true, 1033);
            return originals;
        }

        private static AlfaVocabulary German()
        {
            // The source is the metamodel constant, matching the originals' metamodel; only City
            // gets a translation, so Name stays untranslated.
            AlfaVocabulary german = new AlfaVocabulary(1031, AlfaVocCompilation.METAMODEL_SOURCE);
            german.Entries.Add(new AlfaVocEntry("City") { trans = "Stadt" });
            return german;
        }

        private static void ReadBack(System.Func<string, int> export)
        {
            string dir = Path.Combine(Path.GetTempPath(), "vocexport_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The export must return 1 for the one vocabulary passed to it.
                Assert.Equal(1, export(dir));

                // Single throws unless the export wrote exactly one file into the folder.
                using (BinaryReader reader = new BinaryReader(File.OpenRead(Directory.GetFiles(dir).Single())))
                {
                    Assert.Equal(1, reader.ReadInt32());
                    AlfaVocabulary written = new AlfaVocabulary();
                    // GetFromStream reads on from the position right after the count, so the count
                    // has to be read first.
                    written.GetFromStream(reader);
                    Assert.Equal(1031, written.Culture);
                    Assert.Equal(AlfaVocCompilation.METAMODEL_SOURCE, written.Source);
                    Assert.Equal("Stadt", written.Entries["City"].Translation);
                }
            }
            finally
            {
                // The recursive delete removes the folder and whatever the export wrote into it.
                Directory.Delete(dir, true);
            }
        }
    }
}
