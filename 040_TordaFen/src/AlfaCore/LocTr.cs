/*
 * Builds and reads a flat binary translation file. SaveIntoFile merges the translated entries of
 * all given vocabularies into one table keyed "culture_source_original". It writes a record count
 * followed by key/translation string pairs through an AlfaBuffer. ReadFromFile reads that layout
 * back into Translation and collects the distinct cultures named by the key prefixes.
 * Tr.InitRuntimeTranslationFromFile loads this file into the runtime cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuanoLix;

namespace AlfaCore {

	public class LocTr {

		public const string FILENAME = "LocTr.bin";

		public Dictionary<string, string> Translation = new Dictionary<string, string>();
		public List<CultureInfo> Cultures = new List<CultureInfo>();

		public int CurrentCulture { get; set; } = 127;

		public LocTr() {
		}

		/// <summary>
		/// Формирование словаря перевода для выгрузки
		/// </summary>
		private static void CreateTable(AlfaVocabulary aVoc, Dictionary<string, string> srcTable) {
			// Key prefix: culture 1033 with source "PLATFORM" gives "1033_PLATFORM", and the
			// preprocessed original follows after another underscore.
			string source = aVoc.Culture.ToString() + "_" + aVoc.Source;
			foreach ( var item in aVoc.Entries ) {
				AlfaVocEntry entry = item.Value;
				if ( entry.IsTranslated ) {
					string trans = Tr.PreprocessString(entry.GetTranslation());
					// Entries whose translation preprocesses to empty are skipped. When two
					// vocabularies produce the same key, the later one wins because the indexer
					// overwrites.
					if ( trans != "" ) {
						string key = source + "_" + Tr.PreprocessString(entry.Original);
						srcTable[key] = trans;
					}
				}
			}
		}

		/// <summary>
		/// Выгрузка перевода в файл
		/// </summary>
		/// <param name="vocs"></param>
		/// <param name="outputFile"></param>
		public static void SaveIntoFile(AlfaVocabularyArray vocs, string outputFile) {
			// File.OpenWrite does not truncate, so without the delete a shorter new file would
			// keep trailing bytes of the old one.
			if ( File.Exists(outputFile) ) {
				File.Delete(outputFile); //Часть перевода может иметь неактуальное содержимое
			}
			Dictionary<string, string> table = new Dictionary<string, string>();
			for ( int i = 0; i < vocs.Count; i++ ) {
				CreateTable(vocs[i], table);
			}
			using ( Stream fs = File.OpenWrite(outputFile) ) {
				using ( BinaryWriter wr = new BinaryWriter(fs) ) {
					using ( AlfaBuffer b = new AlfaBuffer() ) {
						int vCount = table.Count;
						b.Put(vCount); //writing the total number of records
						foreach ( KeyValuePair<string, string> item in table ) {
							string orig = item.Key;
							string trans = item.Value;
							b.Put(orig);
							b.Put(trans);
						}
						b.Position = 0;
						byte[] bytes = b.GetBytes(b.Size);
						wr.Write(bytes);
					}
				}
			}
		}

		public void ReadFromFile(string srcFilename) {
			Translation.Clear();
			if ( File.Exists(srcFilename) == false ) { return; }
			using ( Stream fs = File.OpenRead(srcFilename) ) {
				using ( BinaryReader rd = new BinaryReader(fs) ) {
					using ( AlfaBuffer b = new AlfaBuffer(rd.ReadBytes((int)fs.Length)) ) {
						b.Position = 0;
						while ( b.Position < b.Length ) {
							int vCount = b.GetInt(); //reading the total number of records
							for ( int i = 0; i < vCount; i++ ) {
								string orig = b.GetString();
								string trans = b.GetString();
								// Add throws on a duplicate key, which ends the read with an
								// exception.
								Translation.Add(orig, trans);

								// Takes the characters before the first underscore as an LCID.
								int sep = orig.IndexOf('_');
								if ( sep > 0 && int.TryParse(orig.Substring(0, sep), out int ci) ) {
									// new CultureInfo throws for an LCID the system does not know;
									// a key "1033_PLATFORM_OK" adds culture 1033.
									CultureInfo currentCulture = new CultureInfo(ci);
									if( !Cultures.Contains(currentCulture) ){
										Cultures.Add(currentCulture);
									}
								}
							}
							// Only one count block is read; any bytes after it are ignored.
							break;
						}
					}
				}
			}
		}
	}
}
