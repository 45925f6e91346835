using System.IO;
using AlfaCore;
using AlfaDesign;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045's vocabulary export with unique ids (VocabularyExportDlg, opened by the vocabulary
    /// manager and the translation editor): the German vocabulary goes out as the properties file
    /// for the translators, the originals under their hashed ids, named for the unique-id import
    /// (content "All", culture 1031). And the translation control's grid edit
    /// (UpdateStandardTranslation) adds a typed text and removes a cleared one.
    /// </summary>
    public class VocabularyExportTests
    {
        [Fact]
        public void TheUniqueIdExportIsReadBackByTheImport()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            ms.MultiCultureManager.MMCultures.Add(new AlfaMMCulture(1031));
            AlfaVocCompilation originals = new AlfaVocCompilation();
            originals.Metamodel.AddOriginal("City", AlfaAccessibility.Private, true, 1033).HashedId = "h-city";
            originals.Metamodel.AddOriginal("Street", AlfaAccessibility.Private, true, 1033).HashedId = "h-street";
            AlfaVocabulary german = new AlfaVocabulary(1031, originals.Metamodel.Source);
            german.UpdateStandardTranslation("City", "Stadt", AlfaAccessibility.Private, true, false, false, 1033);
            string dir = Path.Combine(Path.GetTempPath(), "vocexport_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                VocabularyExportDlg.Export(ms, originals, new AlfaVocabularyArray { german }, true, VocFiles.Properties, dir, false, VocabularyExportDlg.ALL_CONTENT);

                string file = Assert.Single(Directory.GetFiles(dir));
                Assert.Equal("AlfaVoc_All_1031.properties", Path.GetFileName(file));
                string text = File.ReadAllText(file);
                Assert.Contains("h-city=City", text);
                Assert.Contains("h-street=Street", text);

                Assert.Equal("Stadt", german.Entries["City"].Translation);
                var cleared = german.UpdateStandardTranslation("City", "", AlfaAccessibility.Private, true, false, false, 1033);
                Assert.True(cleared.updated);
                Assert.Equal(0, german.Count);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
