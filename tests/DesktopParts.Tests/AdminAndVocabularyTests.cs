/*
 * Two tests of desktop helpers, each on a model source created with new AlfaModelSource(true) and
 * never started. The first wraps a report item in a ProfileMenuItemDescriptor and changes its
 * TargetType_Design member as the property grid would, passing a description string rather than
 * the enum value. The second builds metamodel originals and a German vocabulary, exports them into
 * a fresh temporary folder, and reads the only written file back to see which entries were kept.
 */
using System.IO;
using System.Linq;
using System.Xml;
using AlfaCore;
using AlfaDesign;
using PrideRen;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045's admin tree edits a profile menu item through 046's ProfileMenuItemDescriptor; 045's
    /// vocabulary export (VocabularyUtils) writes each vocabulary to a file of its own.
    /// </summary>
    public class AdminAndVocabularyTests
    {
        [Fact]
        public void PickingATargetTypeInTheGridStoresThatTypeAndClearsTheTarget()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            ProfileMenuItem item = new ProfileMenuItem { Type = ProfileMenuItem.Types.Item, TargetType = AlfaViewType.Report, Target = "Sales" };
            ZendeLin.ProfileMenuItemDescriptor d = new ZendeLin.ProfileMenuItemDescriptor(
                new AlfaPresentationPropertyGrid(ms, null), item, new AlfaUserProfile());
            // The descriptor exposes the target type through this separately named member, looked
            // up by its name.
            AlfaMemberDescriptor md = d.FindMember("TargetType_Design");
            // The grid offers the descriptions and hands back the one picked.
            string picked = AlfaViewType.BusinessFunction.GetDescription();

            Assert.Contains(picked, d.GetMemberCollection(md).Cast<string>());
            // ChangeMember takes the description text, stores the matching enum value, and, as the
            // next asserts show, empties the former target.
            Assert.True(d.ChangeMember(md, picked));
            Assert.Equal(AlfaViewType.BusinessFunction, item.TargetType);
            Assert.Equal("", item.Target);
        }

        [Fact]
        public void AnExportedTranslationHoldsTheCurrentOriginalsAndNoAutomatedTranslation()
        {
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaVocCompilation originals = new AlfaVocCompilation();
            originals.Metamodel.AddOriginal("Name", AlfaAccessibility.Public, true, 1033);
            originals.Metamodel.AddOriginal("City", AlfaAccessibility.Public, true, 1033);
            AlfaVocabulary german = new AlfaVocabulary(1031, AlfaVocCompilation.METAMODEL_SOURCE);
            // The three entries cover three cases: Name has an original and a manual translation,
            // City has an original but an automated translation, and Gone has no original.
            german.Entries.Add(new AlfaVocEntry("Name") { trans = "Name (de)" });
            german.Entries.Add(new AlfaVocEntry("City") { trans = "Stadt", auto = true });
            german.Entries.Add(new AlfaVocEntry("Gone") { trans = "Weg" });
            string dir = Path.Combine(Path.GetTempPath(), "vocexport_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The result is the number of vocabularies written, 1 for the single German one,
                // each in its own file under dir.
                int count = VocabularyUtils.Export(ms, originals, new AlfaVocabularyArray { german }, VocFiles.Voc, dir, false);

                Assert.Equal(1, count);
                AlfaVocabulary written = new AlfaVocabulary();
                using (XmlReader r = XmlReader.Create(Directory.GetFiles(dir).Single()))
                {
                    // MoveToContent skips the XML declaration so that ReadXml starts on the root
                    // element.
                    r.MoveToContent();
                    written.ReadXml(r);
                }
                Assert.Equal(1031, written.Culture);
                // Only Name is left: City is dropped as automated, and Gone because the originals
                // do not hold it.
                Assert.Equal(new[] { "Name" }, written.Entries.Keys.ToArray());
            }
            finally
            {
                // The unique folder is removed even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
