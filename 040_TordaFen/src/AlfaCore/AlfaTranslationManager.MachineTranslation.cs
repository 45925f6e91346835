using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaTranslationManager
	{
		/// <summary>
		/// The kinds of translatable text: plain text or rich (formatted) text. The name is
		/// compared with the text type strings that callers pass (IS_RICH_TEXT column).
		/// </summary>
		public enum AlfaTranslatableTextTypes
		{
			plain,
			rich,
			/// <summary>Plain text, as named in the changed-properties list of the instance translation event.</summary>
			PlainText,
			/// <summary>Rich (formatted) text, as named in the changed-properties list of the instance translation event.</summary>
			RichText,
			/// <summary>Text of a plain (not rich) text control.</summary>
			Text,
		}

		/// <summary>
		/// Who started a scan of the originals. The name is written to the rescan log
		/// (column EXECUTEDBY); Undefined writes no log entry.
		/// </summary>
		public enum ScanExecutedBy
		{
			Undefined,
			None,
			REGULAR,
			Internal,
			User,
			UserAction,
			Manual,
			Cmd,
			Scan,
			Caches,
			Vocabularies,
			VocabularyManager,
			Designer,
			sebDesigner,
			DeveloperStudio,
			MetaModelMgr,
			CommandTranslate,
			ExportWithUniqueIds,
			ImportOriginals,
			git
		}
		/// <summary>
		/// Translates the text from fromCulture into toCulture with the active translation service.
		/// A positive maxLength cuts the result to that many characters (the width of the column it
		/// goes into); -1 keeps it whole. textType is "plain" or a rich (html) type.
		/// </summary>
		/// <exception cref="AlfaCoreException">No translation service is active.</exception>
		public string GetAutomatedTranslation(string original, int toCulture, int fromCulture, int maxLength, string textType = "plain")
		{
			if (string.IsNullOrEmpty(original) || toCulture == fromCulture)
				return original;

			AlfaTranslationServiceInfo service = AlfaTranslationServicesManager.ActiveTranslateService;
			if (service == null)
				throw new AlfaCoreException(Tr.Translate("No automated translation service is active"));

			string translated = service.Translate(original, fromCulture, toCulture, textType) ?? "";
			if (maxLength > 0 && translated.Length > maxLength)
				translated = translated.Substring(0, maxLength);
			return translated;
		}

		private static readonly Regex bracedRegex = new Regex(@"\{[^{}]*\}");

		/// <summary>
		/// True when the translation keeps the braced parts of the original (placeholders such as
		/// "{0}" are not to be translated): the same braced parts, in any order, and as many
		/// opening and closing braces as the original.
		/// </summary>
		public static bool ValidateBraces(string original, string translation)
		{
			original = original ?? "";
			translation = translation ?? "";
			if (CountChar(original, '{') != CountChar(translation, '{') || CountChar(original, '}') != CountChar(translation, '}'))
				return false;

			List<string> origParts = new List<string>();
			foreach (Match m in bracedRegex.Matches(original))
				origParts.Add(m.Value);
			List<string> transParts = new List<string>();
			foreach (Match m in bracedRegex.Matches(translation))
				transParts.Add(m.Value);
			if (origParts.Count != transParts.Count)
				return false;
			origParts.Sort(StringComparer.Ordinal);
			transParts.Sort(StringComparer.Ordinal);
			for (int i = 0; i < origParts.Count; i++)
			{
				if (!string.Equals(origParts[i], transParts[i], StringComparison.Ordinal))
					return false;
			}
			return true;
		}

		private static int CountChar(string aText, char c)
		{
			int n = 0;
			foreach (char ch in aText)
			{
				if (ch == c)
					n++;
			}
			return n;
		}
		/// <summary>
		/// Gets automated translations into toCulture for the originals written in fromCulture
		/// (Int32.MinValue: any culture other than toCulture) that have no translation into
		/// toCulture yet, and inserts them into the vocabulary table flagged as automated.
		/// vocs names the sources to handle (its vocabularies' Source); null handles all sources.
		/// </summary>
		/// <returns>The number of translations inserted</returns>
		/// <exception cref="AlfaCoreException">Automated translations are not enabled or the translation service failed</exception>
		public int GetAutoTranslations(AlfaAccessibility accesibility, int toCulture, AlfaVocabularyArray vocs, int fromCulture)
		{
			if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
				throw new AlfaCoreException(Tr.Translate("Automated translations services are not enabled"));

			string vocTable = AlfaDBTranslationManager.DBTABLE_VOCS;
			AlfaClass cVocabularies = ms.FindClassByName(vocTable);
			if (cVocabularies == null || !ms.DB.IsTableInDatabase(vocTable))
				return 0;

			// The same column choice as for the meta model translations: protected texts outside
			// Expand, and every text of a non-developer inside Expand, go to the customer column.
			string translationFieldName = AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString();
			if ((ms.ExpandManager == null && accesibility == AlfaAccessibility.Protected) ||
				(ms.ExpandManager != null && !ms.ExpandManager.IsDeveloper))
				translationFieldName = AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString();

			HashSet<string> sources = null;
			if (vocs != null)
			{
				sources = new HashSet<string>();
				for (int i = 0; i < vocs.Count; i++)
					sources.Add(vocs[i].Source);
			}

			// The originals already translated into toCulture (key: source and original).
			HashSet<string> translated = new HashSet<string>();
			string sql = " SELECT B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL + ", B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE +
				" FROM " + vocTable + " B " +
				" WHERE ( B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION + " IS NOT NULL OR B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION + " IS NOT NULL ) " +
				" AND B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY + " = '" + accesibility.ToString() + "' " +
				" AND B." + AlfaDBTranslationManager.DBVOCTABLE_COLS.CULTURE + " = " + toCulture.ToString();
			AlfaDbReader reader = ms.DB.CreateReader();
			try
			{
				reader.Execute(sql);
				while (reader.NextRecord())
				{
					bool bIsNull;
					string original = reader.GetStringField(0, out bIsNull);
					string source = reader.GetStringField(1, out bIsNull);
					translated.Add(source + "\n" + original);
				}
			}
			finally
			{
				reader.Close();
			}

			AlfaVocCompilation allVocs = ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Undefined);
			AlfaVocabularyArray allVocsArray = new AlfaVocabularyArray();
			allVocs.GetAllVocabularies(allVocsArray);

			Dictionary<string, string> cache = new Dictionary<string, string>();
			AlfaInstArray instancesToInsert = new AlfaInstArray();
			for (int i = 0; i < allVocsArray.Count; i++)
			{
				AlfaVocabulary v = allVocsArray[i];
				if (sources != null && !sources.Contains(v.Source))
					continue;

				foreach (KeyValuePair<string, AlfaVocEntry> origEntry in v.Entries)
				{
					AlfaVocEntry e = origEntry.Value;
					int origCulture = e.OrigCulture == Int32.MinValue ? AlfaRunTimeEnv.CULTURE : e.OrigCulture;
					if (e.Accessibility != accesibility ||
						string.IsNullOrEmpty(e.Original) ||
						e.Original.Length > maxOriginalSize ||
						origCulture == toCulture ||
						(fromCulture != Int32.MinValue && origCulture != fromCulture) ||
						!translated.Add(v.Source + "\n" + e.Original))
						continue;

					string translation;
					string cacheKey = origCulture.ToString() + "\n" + e.Original;
					if (!cache.TryGetValue(cacheKey, out translation))
					{
						try
						{
							translation = GetAutomatedTranslation(e.Original, toCulture, origCulture, AlfaVocabulary.maxInDbStringWidth, AlfaTranslatableTextTypes.plain.ToString());
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
							throw new AlfaCoreException(ex.Message);
						}
						if (!ValidateBraces(e.Original, translation))
							translation = "";
						cache[cacheKey] = translation;
					}
					if (string.IsNullOrEmpty(translation))
						continue;

					AlfaInstance newInstance = cVocabularies.CreateInstance(ms.ReserveInstanceId(cVocabularies, 1));
					newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString(), true);
					newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), e.Original);
					newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), v.Source);
					newInstance.PutValue(translationFieldName, translation);
					newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), accesibility.ToString());
					newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID.ToString(), AlfaDBTranslationManager.Sha1Hash(v.Source + '_' + e.Original));
					newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.CULTURE.ToString(), toCulture);
					newInstance.PutValue(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIG_CULTURE.ToString(), origCulture);
					instancesToInsert.Add(newInstance);
				}
			}

			if (instancesToInsert.Count > 0)
				ms.InsertInstancesIntoDatabase(instancesToInsert);
			return instancesToInsert.Count;
		}
		/// <summary>
		/// Removes the automated translation records (AUTO_TRANS_TABLE) of the instance for the
		/// properties its configuration excludes from automated translation (the keys of
		/// noAutoTranslatableProps, e.g. properties set to "Manual"): their texts are no longer
		/// automated ones.
		/// </summary>
		public void RemoveAutoTextsForInstanceConfig(AlfaReference aRef, Dictionary<string, string> noAutoTranslatableProps)
		{
			if (AlfaReference.IsNullOrEmpty(aRef) || noAutoTranslatableProps == null || noAutoTranslatableProps.Count == 0)
				return;
			if (!ms.DB.IsTableInDatabase(AUTO_TRANS_TABLE))
				return;

			foreach (string propName in noAutoTranslatableProps.Keys)
			{
				string strSql = "DELETE FROM " + AUTO_TRANS_TABLE +
					" WHERE A_REF = " + aRef.ToSqlString() +
					" AND PROP_NAME = '" + EscapeSqlLiteral(propName) + "'";
				ms.ExecuteNativeSqlDirect(strSql);
			}
		}

		/// <summary>
		/// The translations of a file that VocabularyUtils.ExportWithUniqueIds wrote and a
		/// translator filled in ("AlfaVoc_&lt;content&gt;_&lt;culture&gt;.properties" or .xlsx, each
		/// text under the HashedId of its original): one vocabulary per source of anOriginals that
		/// holds an original the file lists, with that original translated by the file's text (the
		/// customer translation for a public original, the standard one else, as the export reads
		/// them). A text the export left as "XXX_" plus the original is no translation. A .bin file
		/// holds whole vocabularies (a count, then each vocabulary), which are taken as they are.
		/// </summary>
		/// <param name="aFile">The file.</param>
		/// <param name="anOriginals">The originals whose ids the file names.</param>
		/// <param name="aCulture">The culture the file name ends with; int.MinValue when it names none.</param>
		/// <param name="aFileData">The sheet of a spreadsheet file, already read (columns ID and Text); null for the other files.</param>
		public AlfaVocabularyArray GenerateVocabularyArrayFromFile(FileInfo aFile, AlfaVocCompilation anOriginals, out int aCulture, AlfaDataSet aFileData)
		{
			aCulture = int.MinValue;
			AlfaVocabularyArray result = new AlfaVocabularyArray();

			if (aFile.Extension.ToUpperInvariant() == ".BIN")
			{
				using (BinaryReader reader = new BinaryReader(aFile.OpenRead()))
				{
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						AlfaVocabulary voc = new AlfaVocabulary();
						voc.GetFromStream(reader);
						result.Add(voc);
					}
				}
				if (result.Count > 0)
					aCulture = result[0].Culture;
				return result;
			}

			string name = Path.GetFileNameWithoutExtension(aFile.Name);
			int pos = name.LastIndexOf('_');
			int culture;
			if (pos >= 0 && int.TryParse(name.Substring(pos + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out culture))
				aCulture = culture;

			Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.Ordinal);
			if (aFileData != null)
			{
				for (int i = 0; i < aFileData.Count; i++)
				{
					string id = aFileData.GetString(i, "ID");
					if (!string.IsNullOrEmpty(id))
						texts[id.Trim()] = aFileData.GetString(i, "Text");
				}
			}
			else
			{
				foreach (DictionaryEntry entry in PropertiesUtility.LoadProperties(aFile.FullName))
					texts[((string)entry.Key).Trim()] = (string)entry.Value;
			}

			AlfaVocabularyArray originals = anOriginals.GetAllVocabularies();
			for (int i = 0; i < originals.Count; i++)
			{
				AlfaVocabulary voc = new AlfaVocabulary(aCulture, originals[i].Source);
				foreach (AlfaVocEntry orig in originals[i].Entries.Values)
				{
					string text;
					if (string.IsNullOrEmpty(orig.HashedId) || !texts.TryGetValue(orig.HashedId, out text)
						|| string.IsNullOrEmpty(text) || text == "XXX_" + orig.Original)
						continue;
					AlfaVocEntry entry = new AlfaVocEntry(orig.Original);
					entry.HashedId = orig.HashedId;
					if (orig.Accessibility == AlfaAccessibility.Public)
						entry.CustomerTranslation = text;
					else
						entry.Translation = text;
					voc.Entries.Add(entry);
				}
				if (voc.Entries.Count > 0)
					result.Add(voc);
			}
			return result;
		}

		/// <summary>
		/// Puts the vocabularies read from one file into the culture that the import names by its
		/// display name ("Original" for the originals), and gives one update history row per
		/// translation: the file, the time and how many standard and custom translations it brings.
		/// </summary>
		/// <exception cref="AlfaSystemException">The name is no culture of the model.</exception>
		public AlfaVocabularyArray SetVocArrayCultureAndHistory(AlfaVocabularyArray aVocs, string aCultureName, string aFileName, out AlfaVocUpdateHistoryInfoArray aHistory)
		{
			int culture = int.MinValue;
			if (aCultureName == "Original")
				culture = AlfaMultiCultureManager.Invariant;
			else
			{
				AlfaMMCultureArray cultures = ms.MultiCultureManager.MMCultures;
				for (int i = 0; i < cultures.Count; i++)
				{
					if (cultures[i].DisplayName == aCultureName)
					{
						culture = cultures[i].BaseCulture;
						break;
					}
				}
			}
			if (culture == int.MinValue)
				throw new AlfaSystemException(string.Format(Tr.Translate("The culture of the file {0} is not defined."), aFileName));

			aHistory = new AlfaVocUpdateHistoryInfoArray();
			DateTime now = DateTime.Now;
			for (int i = 0; i < aVocs.Count; i++)
			{
				AlfaVocabulary voc = aVocs[i];
				voc.Culture = culture;
				if (culture == AlfaMultiCultureManager.Invariant)
					continue;
				AlfaVocUpdateHistoryInfo info = new AlfaVocUpdateHistoryInfo();
				info.Culture = culture;
				info.Source = voc.Source;
				info.UpdateFile = aFileName;
				info.UpdateTime = now;
				foreach (AlfaVocEntry entry in voc.Entries.Values)
				{
					if (!string.IsNullOrEmpty(entry.trans))
						info.StandardTransCount++;
					if (!string.IsNullOrEmpty(entry.custom))
						info.CustomTransCount++;
				}
				aHistory.Add(info);
			}
			return aVocs;
		}
	}
}
