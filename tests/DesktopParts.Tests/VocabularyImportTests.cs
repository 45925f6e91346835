/*
 * Builds three metamodel originals with hashed ids and writes a German properties file keyed by
 * those ids. The translation manager turns the file into one vocabulary for the metamodel source.
 * A second call then sets that vocabulary's culture and records one history row with its counts of
 * standard and customer translations.
 */
using System.IO;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045's vocabulary import with unique ids (VocabularyImportDlg): a translated properties file
    /// of the unique-id export ("AlfaVoc_&lt;content&gt;_&lt;culture&gt;.properties", texts under the
    /// originals' HashedIds) becomes one vocabulary per source in the file's culture, with a history
    /// row per vocabulary.
    /// </summary>
    public class VocabularyImportTests
    {
        [Fact]
        public void ATranslatedPropertiesFileBecomesTheVocabularyOfItsCulture()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            ms.MultiCultureManager.MMCultures.Add(new AlfaMMCulture(1031));
            AlfaVocCompilation originals = new AlfaVocCompilation();
            originals.Metamodel.AddOriginal("City", AlfaAccessibility.Private, true, 1033).HashedId = "h-city";
            originals.Metamodel.AddOriginal("Name", AlfaAccessibility.Public, true, 1033).HashedId = "h-name";
            originals.Metamodel.AddOriginal("Street", AlfaAccessibility.Private, true, 1033).HashedId = "h-street";
            string dir = Path.Combine(Path.GetTempPath(), "vocimport_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "AlfaVoc_Standard_1031.properties");
                // Each line is hashed id, equals sign, text; the Street text begins with XXX_, and
                // the assertions below expect no Street entry for it.
                File.WriteAllText(file, "h-city=Stadt\nh-name=Name (de)\nh-street=XXX_Street\n");
                AlfaTranslationManager manager = new AlfaTranslationManager(ms);

                int culture;
                AlfaVocabularyArray vocs = manager.GenerateVocabularyArrayFromFile(new FileInfo(file), originals, out culture, null);

                Assert.Equal(1031, culture);
                AlfaVocabulary voc = Assert.Single(vocs);
                Assert.Equal(originals.Metamodel.Source, voc.Source);
                Assert.Equal("Stadt", voc.Entries["City"].Translation);
                // City's original is private and lands as a standard translation, while the public
                // Name lands as a customer translation.
                Assert.Equal("Name (de)", voc.Entries["Name"].CustomerTranslation);
                Assert.False(voc.Entries.ContainsKey("Street"));

                AlfaVocUpdateHistoryInfoArray history;
                // The vocabulary's culture is asserted only after this call; the history counts of
                // 1 and 1 are City as standard and Name as customer.
                manager.SetVocArrayCultureAndHistory(vocs, new AlfaMMCulture(1031).DisplayName, "AlfaVoc_Standard_1031.properties", out history);
                AlfaVocUpdateHistoryInfo info = Assert.Single(history);
                Assert.Equal(1031, voc.Culture);
                Assert.Equal(1, info.StandardTransCount);
                Assert.Equal(1, info.CustomTransCount);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
