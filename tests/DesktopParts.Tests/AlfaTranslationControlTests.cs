/*
 * Loads one original text ("City", public, culture 1033) and an empty compilation for culture 1031
 * into the translation control, then reaches its private grid, filter check box and filter method
 * by reflection to act as a user would. It checks that a translation typed into a row that the
 * no-translation filter then hides is still returned by GetChangedVocabularies.
 */
using System.Reflection;
using System.Windows.Forms;
using AlfaCore;
using AlfaDesign;
using BellaTra;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
	/// <summary>
	/// 045's translation editor control: a translation typed into the grid is returned for saving
	/// even after the no-translation filter has hidden its row.
	/// </summary>
	public class AlfaTranslationControlTests
	{
		[Fact]
		public void ATranslationWhoseRowTheNoTranslationFilterHidesIsStillReturnedForSaving()
		{
			AssembliesPanelTests.EnsureDisplay();
			// The model source is static runtime state, so the previous one is put back in the
			// finally block for the tests that run after this one.
			AlfaModelSource previous = AlfaRunTimeEnv.ModelSource;
			AlfaRunTimeEnv.ModelSource = new AlfaModelSource(true);
			try
			{
				AlfaVocCompilation originals = new AlfaVocCompilation();
				originals.Metamodel.AddOriginal("City", AlfaAccessibility.Public, true, 1033);
				using (AlfaTranslationControl control = new AlfaTranslationControl())
				{
					control.SetOriginals(originals);
					control.SetTranslations(new AlfaVocCompilation(1031), true);
					// These private field names must match the control's own; renaming them there
					// breaks this lookup.
					AlfaGrid grid = (AlfaGrid)typeof(AlfaTranslationControl).GetField("grid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
					CheckBox noTranslation = (CheckBox)typeof(AlfaTranslationControl).GetField("cbxNoTranslation", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);

					// the user fills in the translation, checks the filter and searches
					AlfaDataSetRow row = Assert.Single(grid.DataSet.Rows);
					row.Values[grid.DataSet.GetColIndex(AlfaVocCompilation.METAMODEL_SOURCE)].Set("Stadt");
					// The value is written straight into the data set, so the test sets the row's
					// Changed flag itself.
					row.Changed = true;
					noTranslation.Checked = true;
					// With the check box set, the filter drops the now-translated row, so the grid
					// is left with no rows.
					typeof(AlfaTranslationControl).GetMethod("FilterTranslations", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, null);
					Assert.Empty(grid.DataSet.Rows);

					// The edit must survive the filter: one changed vocabulary, for the metamodel
					// source, holding "Stadt" for "City".
					AlfaVocabulary voc = Assert.Single(control.GetChangedVocabularies().changedVocabularies);
					Assert.Equal(AlfaVocCompilation.METAMODEL_SOURCE, voc.Source);
					Assert.Equal("Stadt", voc.Entries["City"].Translation);
				}
			}
			finally
			{
				AlfaRunTimeEnv.ModelSource = previous;
			}
		}
	}
}
