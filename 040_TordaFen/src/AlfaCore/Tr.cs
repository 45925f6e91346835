/*
 * Keeps an in-memory cache of translations per culture and answers lookups from it. Tables are
 * filled from the database (InitRuntimeTranslation, AdjoinRuntimeTranslation), from LocTr.bin
 * (InitRuntimeTranslationFromFile) or from vocabularies (AddToRuntime).
 * CreateOrUpdateMMTranslation writes changes to the ALFA_VOCABULARIES table and updates the cache
 * with them. Every lookup goes through GetTranslation, which builds the key from a source name and
 * the original passed through PreprocessString, and falls back to the original text when nothing
 * matches. A second store, _tableRuntimeArray, maps design-template paths to originals that
 * TranslateDescriptorAttribute then translates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using QuanoLix;

namespace AlfaCore {
	/// <summary>
	/// Static cache of translations keyed by LCID, then by "source_original". Writers take
	/// _lockObject, but HasTranslation reads _tableArray without it, and lookups read the inner tables without it.
	/// </summary>
	public static class Tr {

		/// <summary>
		/// Outer key is an LCID; inner key is the source name, an underscore and the preprocessed
		/// original. A culture with no entry here has no translations, so lookups for it return
		/// originals.
		/// </summary>
		private static Dictionary<int, Dictionary<string, string>> _tableArray = new Dictionary<int, Dictionary<string, string>>();
		/// <summary>
		/// Design-template originals looked up by identifier path; replaced as a whole on each
		/// reload and read by GetRuntimeOriginal.
		/// </summary>
		private static AlfaDesignTemplateOriginals _tableRuntimeArray = new AlfaDesignTemplateOriginals();
		/// <summary>
		/// Monitor locks are reentrant, so methods that already hold this lock can still call
		/// GetVocabularyTable, which takes it again.
		/// </summary>
		public static readonly object _lockObject = new object();

		public static List<CultureInfo> GetAllCultures() {
			List<CultureInfo> culturesOut = new List<CultureInfo>();
			lock ( _lockObject ) {
				foreach ( int lcid in _tableArray.Keys ) {
					CultureInfo ci = new CultureInfo(lcid);
					culturesOut.Add(ci);
				}
			}
			// LCID 1033 is appended when absent, so the list always has at least one culture even
			// when the cache is empty.
			CultureInfo enCItmp = new CultureInfo(1033);
			if ( !culturesOut.Contains(enCItmp) ) { 
				culturesOut.Add(enCItmp); 
			}
			return culturesOut;
		}

		public static void ClearRuntimeTranslation() {
			lock ( _lockObject ) {
				_tableArray.Clear();
				if ( _tableRuntimeArray != null && _tableRuntimeArray.Entries != null )
					_tableRuntimeArray.Entries.Clear();
			}
		}

		public static void Clear(int iCulture) {
			lock ( _lockObject ) {
				_tableArray.Remove(iCulture);
			}
		}

		public static void InitRuntimeTranslation(AlfaModelSource ms) {
			InitRuntimeTranslation(ms, -1);
		}

		public static void InitDesignTemplatesRuntimeTranslation(AlfaModelSource ms) {
			lock ( _lockObject ) {
				AlfaDBTranslationManager tm = new AlfaDBTranslationManager(ms);
				_tableRuntimeArray = tm.ReadDesignTemplateOriginals();
			}
		}

		/// <summary>
		///  Загрузка перевода в _tableArray
		/// </summary>
		/// <param name="ms"></param>
		/// <param name="iCulture">-1 - все культуры, иначе указанная культура</param> 
		public static void InitRuntimeTranslation(AlfaModelSource ms, int iCulture) {
			lock ( _lockObject ) {
				// -1 drops every cached culture; any other value drops only that culture's table
				// before reloading it.
				if ( iCulture == -1 ) {
					_tableArray.Clear();
				} else {
					_tableArray.Remove(iCulture);
				}
				AlfaDBTranslationManager tm = new AlfaDBTranslationManager(ms);
				// Design-template originals are reloaded only for these three products; for any
				// other product the existing _tableRuntimeArray is kept.
				if ( ms.AlfaProduct == AlfaProducts.Developer || ms.AlfaProduct == AlfaProducts.ExpandWeb || ms.AlfaProduct == AlfaProducts.ExpandWindows ) {
					_tableRuntimeArray = tm.ReadDesignTemplateOriginals();
				}
				List<CultureInfo> cult = new List<CultureInfo>(tm.GetAllCultures());
				if ( iCulture == -1 ) {
					// A fresh table is created for each culture the database reports and is then
					// filled in place by ReadTmpRuntimeTranslations.
					for ( int i = 0; i < cult.Count; i++ ) {
						Dictionary<string, string> table = GetVocabularyTable(cult[i].LCID, true);
						tm.ReadTmpRuntimeTranslations(cult[i].LCID, table);
					}
				} else {
					// If the requested culture is not among the database cultures, no table is
					// created, so after the Remove above its lookups return originals.
					if ( cult.Exists(ci => ci.LCID == iCulture) ) {
						Dictionary<string, string> table = GetVocabularyTable(iCulture, true);
						tm.ReadTmpRuntimeTranslations(iCulture, table);
					}
				}
			}
		}

		/// <summary>
		///  Загрузка перевода в _tableArray
		/// </summary> 
		public static void InitRuntimeTranslationFromFile() {
			// Read from the application base directory under the same name as LocTr.FILENAME.
			var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocTr.bin");
			lock ( _lockObject ) {
				_tableArray.Clear();
				try {
					LocTr ltr = new LocTr();
					ltr.ReadFromFile(file);
					foreach ( KeyValuePair<string, string> trEntry in ltr.Translation ) {
						string sAux = trEntry.Key;
						AlfaStrArray strArr = new AlfaStrArray(sAux, "_");
						// Only keys for which AlfaStrArray gives three parts with "_" are loaded:
						// part 0 is the LCID, part 1 the source, part 2 the original.
						if ( strArr.Count == 3 ) {
							try {
								int ci = int.Parse(strArr[0]);
								string culturedKey = strArr[1].ToString();
								string orig = strArr[2].ToString();
								string tr = trEntry.Value;
								sAux = culturedKey + "_" + PreprocessString(orig);
								// Add throws on a duplicate key and int.Parse on a non-numeric
								// prefix; the inner catch logs either one and drops only that
								// entry.
								GetVocabularyTable(ci, true).Add(sAux, tr);
							} catch ( Exception exx ) {
								LogHelper.WriteDebug(LogSubjects.None, exx.Message, exx);
							}
						}
					} 
				} catch ( Exception ex ) {
					// Any failure while reading the file is logged, leaving the cache cleared or
					// only partly filled.
					LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
				}
			}
		}

		public static void RegisterEnvTranslation() {
			try {
				// Button labels are assigned between Unregister and Register; any exception is
				// logged instead of being thrown.
				MessageBoxManager.Unregister();
				MessageBoxManager.OK = Tr.Translate("OK");
				MessageBoxManager.Cancel = Tr.Translate("Cancel");
				MessageBoxManager.Yes = Tr.Translate("Yes");
				MessageBoxManager.No = Tr.Translate("No");
				MessageBoxManager.Abort = Tr.Translate("Abort");
				MessageBoxManager.Ignore = Tr.Translate("Ignore");
				MessageBoxManager.Retry = Tr.Translate("Retry");
				MessageBoxManager.Register();
			} catch ( Exception ex ) {
				LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
			}
		}

		public static void UnregisterEnvTranslation() {
			try {
				MessageBoxManager.Unregister();
			} catch ( Exception ex ) {
				LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
			}
		}

		/// <summary>
		/// Формирование массива перевода
		/// </summary>
		/// <param name="ms"></param>
		/// <param name="iCulture"></param>
		/// <returns></returns>
		public static byte[] CreateRuntimeTranslation(AlfaModelSource ms, int iCulture) {
			// With false, a culture that has no cached table gives null instead of an empty
			// buffer.
			Dictionary<string, string> table = GetVocabularyTable(iCulture, false);
			if ( table == null ) { return null; }
			using ( AlfaBuffer b = new AlfaBuffer() ) {
				b.Put(iCulture); //пишем Culture
				// Pairs with an empty original or translation are left out, so the count written
				// first is that of the pairs that follow.
				List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
				foreach ( KeyValuePair<string, string> tr in table ) {
					if ( !string.IsNullOrEmpty(tr.Key) && !string.IsNullOrEmpty(tr.Value) ) {
						entries.Add(tr);
					}
				}
				b.Put(entries.Count); //пишем количество записей
				foreach ( KeyValuePair<string, string> tr in entries ) {
					b.Put(tr.Key);
					b.Put(tr.Value);
				}
				b.Position = 0;
				byte[] bytes = b.GetBytes(b.Size);
				// The serialized layout (culture, count, then key/value pairs) is compressed
				// before it is returned.
				bytes = ZipUtils.CompressData("RuntimeTranslation", bytes, "");
				return bytes;
			}
		}

		/// <summary>
		/// Проверить наличие перевода в memory cache, если оно отсутствует, то загружаем его из базы
		/// </summary>
		/// <param name="ms"></param>
		/// <param name="iCulture"></param>
		public static void AdjoinRuntimeTranslation(AlfaModelSource ms, int iCulture) {
			// Cultures the model's MultiCultureManager does not know are ignored.
			if (ms.MultiCultureManager.MMCultures.Find(iCulture) == null) {
				return;
			}
			lock ( _lockObject ) {
				// A culture that is already cached is not reloaded; -1 skips this check and
				// reloads all cultures.
				if ( iCulture != -1 && GetVocabularyTable(iCulture, false) != null ) {
					return;
				}
				InitRuntimeTranslation(ms, iCulture);
			}
		}

		/// <summary>
		/// Получить таблицу переводов по лок. ID
		///  Для мульти-культуры вернется таблица, для не мульти-культуры таблицы не будет и вернется null
		/// </summary>
		/// <param name="iCulture"></param>
		/// <param name="bCreateIfNotExists"></param>
		/// <returns></returns>
		public static Dictionary<string, string> GetVocabularyTable(int iCulture, bool bCreateIfNotExists) {
			lock ( _lockObject ) {
				// With bCreateIfNotExists false, a missing culture yields null. With true, an
				// empty table is stored and returned, so the caller can fill it in place.
				bool exists = _tableArray.TryGetValue(iCulture, out Dictionary<string, string> table);
				if ( exists == false ) {
					if ( bCreateIfNotExists ) {
						table = new Dictionary<string, string>();
						_tableArray[iCulture] = table;
					}
				}
				return table;
			}
		}

		/// <summary>
		/// Добавление или обновление по оригиналу и переводу
		/// </summary>
		/// <param name="aComp"></param>
		public static void AddToRuntime(AlfaVocCompilation aComp) {
			AlfaVocabularyArray avrs = aComp.GetAllVocabularies();
			for ( int i = 0; i < avrs.Count; i++ ) {
				AddToRuntime(avrs[i]);
			}
		}

		public static void AddToRuntime(AlfaVocabulary aVoc) {
			lock ( _lockObject ) {
				// Unlike LocTr.CreateTable the key has no culture prefix, because the culture
				// already selects the table.
				Dictionary<string, string> table = GetVocabularyTable(aVoc.Culture, true);
				string source = aVoc.Source;
				foreach ( KeyValuePair<string, AlfaVocEntry> item in aVoc.Entries ) {
					AlfaVocEntry entry = item.Value;
					if ( entry.IsTranslated ) {
						string trans = PreprocessString(entry.GetTranslation());
						// Entries that translate to an empty string are skipped, so the original
						// stays visible; an existing key is overwritten.
						if ( trans != "" ) {
							string key = source + "_" + PreprocessString(entry.Original);
							table[key] = trans;
						}
					}
				}
			}
		}

		//Обработка строк для замены в вокабуляриях 
		public static string PreprocessString(string aStr) {
			// Turns two-character backslash escapes into the characters they stand for: the text
			// a, backslash, n becomes a followed by a line feed. An unknown escape such as
			// backslash x copies the backslash and continues after it, so x stays plain text. A
			// null aStr throws at IndexOf.
			string sOut = "";
			string sWrk = aStr;
			while ( true ) {
				int slashInd = sWrk.IndexOf('\\');
				if ( slashInd == -1 ) { //"\"
					sOut += sWrk;
					break;
				} else {
					sOut += sWrk.Substring(0, slashInd);
				}
				sWrk = sWrk.Substring(slashInd);
				// A lone backslash at the end is copied as is.
				if ( sWrk.Length < 2 ) { //"\"
					sOut += sWrk;
					break;
				}
				switch ( sWrk[1] ) {
					case '"': //"\\""
						sOut += "\""; //"\""
						sWrk = sWrk.Substring(2);
						break;
					case 'n': //"\\n"
						sOut += "\n"; //"\n"
						sWrk = sWrk.Substring(2);
						break;
					case 'r': //"\\r"
						sOut += "\r"; //"\r"
						sWrk = sWrk.Substring(2);
						break;
					case 't': //"\\t"
						sOut += "\t"; //"\t";
						sWrk = sWrk.Substring(2);
						break;
					case 'v': //"\\v":
						sOut += "\u000b"; //"\v"
						sWrk = sWrk.Substring(2);
						break;
					case 'f': //"\\f":
						sOut += "\u000c"; //"\f"
						sWrk = sWrk.Substring(2);
						break;
					case '\\': //"\\\\"
						sOut += "\\"; //"\\"
						sWrk = sWrk.Substring(2);
						break;
					default:
						sOut += sWrk.Substring(0, 1);
						sWrk = sWrk.Substring(1);
						break;
				}
			}
			return sOut;
		}

		/// <summary>
		/// Нормализация переводов строк: одиночный \n заменяется на \r\n
		/// </summary>
		/// <param name="entry"></param>
		/// <returns></returns>
		public static bool RescanString(AlfaVocEntry entry) {
			// Uses | rather than || so all three fields are normalized even after one of them
			// reports a change.
			return RescanString(ref entry.orig) | RescanString(ref entry.trans) | RescanString(ref entry.custom);
		}

		public static bool RescanString(ref string str) {
			if ( string.IsNullOrWhiteSpace(str) ) { return false; }
			bool changed = false;
			// "a\nb" becomes "a\r\nb" and gives true. "a\r\nb" first becomes "a\r\r\nb";
			// collapsing \r\r gives back the input, so the result is false. Null or
			// whitespace-only strings are left alone.
			string tmp = str.Replace("\n", "\r\n");
			if ( !tmp.Equals(str) ) {
				tmp = tmp.Replace("\r\r", "\r");
				changed = !tmp.Equals(str);
				str = tmp;
			}
			return changed;
		}

		/// <summary>
		/// Overloads without an iCulture argument use the calling thread's culture.
		/// </summary>
		private static int CurrentCulture => Thread.CurrentThread.CurrentCulture.LCID;

		public static bool HasTranslationForCurrentCulture() {
			return HasTranslation(CurrentCulture);
		}

		public static bool HasTranslation(int iCulture) {
			bool res = _tableArray.TryGetValue(iCulture, out Dictionary<string, string> table);
			// A culture whose table is empty counts as having no translation.
			bool has = res && table.Count > 0;
			return has;
		}

		/// <summary>
		/// Записать перевод в таблицу TORLAFEN_VOCABULARIES
		/// Если в мета-модели нет классов перевода то перевод не запишется
		/// </summary>
		/// <param name="ms">Модель</param>
		/// <param name="anOriginal">Оригинал</param>
		/// <param name="aTranslation">Перевод</param>
		/// <param name="iCulture">ID Культуры</param>
		/// <param name="aSource">Источник</param>
		/// <param name="accessibility">Доступность Кастомер\Пользовательская факт-таблица = 1 или не кастомер (значит фонд. справочник и может меняться) = 0</param>
		/// <param name="oriCulture">ID Культуры оригинала</param>
		/// <param name="bIsCustomer">Записывать в CUSTOMER_TRANSLATION, иначе в TRANSLATION</param>
		/// <param name="bIsAuto">Приходит из онлайн переводчика или вручную впечатано</param>
		/// <param name="aDB">База в которой создается или обновляется  перевод, если null то обновляется  в базе мета-модели. 
		/// (при загрузке интерфейса нельзя работать с базой метамодели, иначе OutOfMemoryExecution</param>		
		public static AlfaInstance CreateOrUpdateMMTranslation(AlfaModelSource ms, string anOriginal, string aTranslation, int iCulture, 
			string aSource, AlfaAccessibility accessibility, int oriCulture, bool bIsCustomer = true, bool bIsAuto = false, AlfaDatabase aDB = null)
		{
			AlfaInstance inst = null;
			try {
				// An empty original or translation changes nothing and returns null.
				if ( string.IsNullOrEmpty(anOriginal) || string.IsNullOrEmpty(aTranslation) ) {
					return inst;
				}
				int customerLength = 2000;
				var table = GetVocabularyTable(iCulture, true);
				if ( table == null ) {
					return inst;
				}
				// The original is cut to 850 characters and the translation to 2000 before hashing
				// and storing.
				if ( anOriginal.Length > 850 ) {
					anOriginal = anOriginal.Substring(0, 850);
				}
				if ( aTranslation.Length > customerLength ) {
					aTranslation = aTranslation.Substring(0, customerLength);
				}  
				// Line endings of the original are normalized before hashing, so the same text
				// with \n or \r\n maps to one HASHED_ID.
				RescanString(ref anOriginal);
				// HASHED_ID hashes the source, an underscore and the original without
				// PreprocessString; the cache key below does apply it.
				string sha1 = AlfaDBTranslationManager.Sha1Hash(aSource + "_" + anOriginal);
				string key = aSource + "_" + PreprocessString(anOriginal);
				lock ( _lockObject ) {
					if ( table.TryGetValue(key, out string era) ) {
						// An identical cached translation means nothing is written. Otherwise the
						// UPDATE goes to aDB when it is given, else to the model database, and
						// then the cache is updated. inst stays null on this path.
						if ( era != aTranslation ) { //If contains update if not equal translation 
							int isAutoTranslation = 0;
							if ( bIsAuto ) {	
								isAutoTranslation = 1;
							}
							string sSql = "";
							if ( bIsCustomer ) {
								sSql = $"UPDATE ALFA_VOCABULARIES SET CUSTOMER_TRANSLATION = {AlfaSql.GetSqlString(aTranslation)}, AUTOMATED_TRANSLATION = {isAutoTranslation} WHERE HASHED_ID = '{sha1}' AND CULTURE = {iCulture} AND ORIG_CULTURE = {oriCulture} ";
							} else {
								sSql = $"UPDATE ALFA_VOCABULARIES SET TRANSLATION = {AlfaSql.GetSqlString(aTranslation)}, AUTOMATED_TRANSLATION = {isAutoTranslation} WHERE HASHED_ID = '{sha1}' AND CULTURE = {iCulture} AND ORIG_CULTURE = {oriCulture} ";
							}
							if ( aDB != null ) {
								aDB.ExecuteSql(sSql);
							} else {
								ms.ExecuteNativeSqlDirect(sSql);
							}
							table[key] = aTranslation;
						}
					} else {
						//Create translation
						try {
							AlfaClass cl = ms.FindClassByName("ALFA_VOCABULARIES");
							// With aDB the instance is built in memory with id 0 and a new Guid,
							// instead of through the model's CreateInstance.
							if (aDB != null) {
								inst = new AlfaInstance{
									Class = cl,
									ClassId = cl.Id,
									Guid = AlfaGuid.New(),
									id = 0
								};
								inst.InitValues(cl);
							} else {
								inst = ms.CreateInstance(cl);
							}
							inst.PutValue("ORIGINAL", anOriginal);
							if ( bIsCustomer ) {
								inst.PutValue("CUSTOMER_TRANSLATION", aTranslation);
							} else {
								inst.PutValue("TRANSLATION", aTranslation);
							}
							inst.PutValue("HASHED_ID", sha1);
							inst.PutValue("SOURCE", aSource);
							inst.PutValue("CULTURE", iCulture);
							inst.PutValue("ACCESSIBILITY", accessibility);
							inst.PutValue("AUTOMATED_TRANSLATION", bIsAuto);                   
							inst.PutValue("ORIG_CULTURE", oriCulture);  
							// The cache is updated once the values are set; this branch is the
							// only one that can return a non-null instance.
							table[key] = aTranslation;
						} catch ( Exception ex ) {
							LogHelper.WriteDebug(LogSubjects.None, ex.Message);
						}
					}
				}
			} catch ( Exception ex ) {
				LogHelper.WriteDebug(LogSubjects.None, string.Format(Tr.Translate("Error Updating Meta-Model Translation '{0}'"), ex.Message), ex);
			}
			return inst;
		}

		private static string GetTranslation(string anOriginal, string aSource, int iCulture) {
			if ( string.IsNullOrEmpty(anOriginal) ) {
				return string.Empty;
			} else if ( anOriginal.StartsWith("@") ) {
				return anOriginal.Substring(1);
			}
			var table = GetVocabularyTable(iCulture, false);
			if ( table == null ) {
				// No table for the culture, or no matching key, returns the original unchanged.
				return anOriginal;
			}
			string key = aSource + "_" + PreprocessString(anOriginal);
			if ( table.TryGetValue(key, out string translation) ) {
				return translation;
			} else {
				return anOriginal;
			}
		}

		private static string GetTranslation(string anOriginal, string aSource) {
			return GetTranslation(anOriginal, aSource, CurrentCulture);
		}

		/// <summary>
		/// Перевод енама
		/// </summary>
		public static string Translate(Enum anEnumValue) {
			return Translate(anEnumValue.GetDescription());
		}

		/// <summary>
		/// Перевод по тексту
		/// </summary>
		public static string Translate(string anOriginal) {
			// Platform strings use source "PLATFORM"; the overloads below differ only in source
			// name and culture.
			return GetTranslation(anOriginal, "PLATFORM");
		}

		public static string TranslateMM(string anOriginal) {
				return GetTranslation(anOriginal, "METAMODEL");
		}

		public static string TranslateSolution(string solutionName, string anOriginal) {
			return GetTranslation(anOriginal, solutionName);
		}

		public static string TranslateSolution(string solutionName, string anOriginal, int iCulture) {
			return GetTranslation(anOriginal, solutionName, iCulture);
		}

		public static string TranslateMM(string anOriginal, int iCulture) {
				return GetTranslation(anOriginal, "METAMODEL", iCulture);
		}

		public static string Translate(string anOriginal, int iCulture) {
				return GetTranslation(anOriginal, "PLATFORM", iCulture);
		}

		public static string TranslateGP(string anOriginal, int iCulture) {
			return GetTranslation(anOriginal, "GUIDEPAGES", iCulture);
		}

		/// <summary>
		///  Пропускает константы через себя.  Используется в генераторе концевика
		/// </summary>
		/// <param name="anOriginal"></param>
		/// <returns></returns>
		public static string ScanConst(string anOriginal) {
			return anOriginal;
		}

		public static string TrPlatformConst(this string anOriginal) {
			return GetTranslation(anOriginal, "PLATFORM");
		}

		private static bool GetRuntimeOriginal(string path, out string original) {
			bool res = false;
			original = "";
			if ( _tableRuntimeArray != null ) {
				// Reads _tableRuntimeArray without the lock; an entry whose Original is blank
				// counts as not found.
				AlfaDesignTemplateOriginal orig = _tableRuntimeArray.Entries.Find(v => v.Identifier == path);
				if ( orig != null && !string.IsNullOrWhiteSpace(orig.Original) ) {
					original = orig.Original;
					res = true;
				}
			}
			return res;
		}

		/// <summary>
		/// Перевод атрибутов дескрипторов из выгруженных/предварительно скомпилированных дизайн-шаблонов
		/// </summary>
		/// <param name="path">Путь с учетом таба и свойства</param>
		/// <param name="aDefaultValue">Перевод по умолчанию, на случай если нет перевода</param>
		/// <returns></returns>
		public static string TranslateDescriptorAttribute(string path, string aDefaultValue = "", bool bNative = false) {
			string orig = "";
			bool bRes = GetRuntimeOriginal(path, out orig);
			if ( bRes == false ) {
				orig = aDefaultValue;
			}
			// bNative returns the original or default text untranslated, and an empty text is
			// returned without a lookup; otherwise it is looked up under source "DesignTemplates".
			return (bNative || string.IsNullOrEmpty(orig)) ? orig : GetTranslation(orig, "DesignTemplates");
		}

		public static string TrSolutionConst(this string anOriginal, string solutionName) {
			return GetTranslation(anOriginal, solutionName);
		}

		public static string TrGPConst(this string anOriginal, int iCulture) {
			return GetTranslation(anOriginal, "GUIDEPAGES", iCulture);
		}

	}
}
