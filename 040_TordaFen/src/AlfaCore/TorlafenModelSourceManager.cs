/*
 * Keeps the class model of one model source together with its sub-managers (views, workbench,
 * enums, users, icons, diagrams, cultures, mandates, guide pages, database extensions, license
 * templates, configurations, themes), fills them from the database or from a memory storage
 * bridge, and rebuilds the indexes derived from the class list. Init reads cultures first, then
 * the class model and enums, then every other manager in its own try block, so a failing manager
 * is recorded in the error list or logged and loading goes on. RescanClasses links parents by name
 * through the class hash, collects root classes, then rebuilds integrity info, relation info and
 * the full relation hash in that order. A remote subclass opens a server bridge just long enough
 * to fetch the server options.
 */
using QuanoLix;
using AlfaCore.Licensing.V3;
using AlfaCore.Providers.Bridge;
using AlfaCore.UIThemes;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
namespace AlfaCore {
	public class AlfaModelSourceManager {
		#region Private members
		/// <summary>
		/// Model source passed to every sub-manager constructor; each manager reads its data
		/// through it.
		/// </summary>
		internal AlfaModelSource ms;
		internal AlfaViewManager viewManager;
		internal DataWorkbench.DataWorkbenchManager dwbManager;
		internal AlfaEnumManager enumManager;
		internal AlfaUserManager userManager;
		internal AlfaIconManager iconManager;
		internal AlfaDiagramManager diagramManager;
		internal AlfaMultiCultureManager cultureManager;
		internal AlfaMandateManager mandateManager;
		internal GuidePagesManager gpManager;
		internal AlfaDbExtManager dbExtManager;
		internal AlfaLicenseTemplateManager anLicTemplateManager;
		internal AlfaMultiConfigManager multiConfigManager;
		internal AlfaClassModelManager classModelManager;
		
		internal DefMultipleConfigManager defMultipleConfigManager;

		/// <summary>
		/// Filled by Init through ReadFromDatabase; a read failure leaves the defaults and adds an
		/// error message.
		/// </summary>
		internal AlfaEnvOptions envOptions = new AlfaEnvOptions();

		/// <summary>
		/// Used only by InitMemoryDatabase, which dereferences it for most steps, so it has to be
		/// assigned before that call.
		/// </summary>
		internal IAlfaMMStorageManagerBridge mmStorageManager;
		/// <summary>
		/// Name index over the classes list, searched with FindByName while linking parents and
		/// building integrity and relation data; it has to be rebuilt whenever classes change, as
		/// RescanClasses does.
		/// </summary>
		internal ClassModelDefs.AlfaClassHash classHash = new ClassModelDefs.AlfaClassHash();

		internal UIThemes.UIThemeManager themeManager;

		/// <summary>
		/// Starts with room for 512 classes; the list grows beyond that as needed.
		/// </summary>
		internal AlfaClassArray classes = new AlfaClassArray(512);
		internal AlfaClassArray rootClasses = new AlfaClassArray();
		/// <summary>
		/// Maps a referenced class name to a ClassRelationInfoArray holding every persistent
		/// reference or reference-array property that points at it, filled by
		/// RebuildFullRelationHash.
		/// </summary>
		internal Hashtable fullRelationHash = new Hashtable();
		/// <summary>
		/// Messages gathered by Init and InitMemoryDatabase; callers read a copy through GetErrors
		/// and empty it with ClearErrors.
		/// </summary>
		protected AlfaStrArray errorMessages = new AlfaStrArray();
		#endregion

		#region TorlafenModelSourceManager constructor
		/// <summary>
		/// Calls InitAssemblyManager and creates every sub-manager bound to the model source, so no
		/// field is null before Init runs; Init later replaces most of them with fresh instances.
		/// </summary>
		internal AlfaModelSourceManager(AlfaModelSource aModelSource) {
			ms = aModelSource;
			AlfaRunTimeEnv.InitAssemblyManager();
			viewManager = new AlfaViewManager(ms);
			dwbManager = new DataWorkbench.DataWorkbenchManager(ms);
			enumManager = new AlfaEnumManager(ms);
			classModelManager = new AlfaClassModelManager(ms);
			userManager = new AlfaUserManager(ms);
			iconManager = new AlfaIconManager(ms);
			diagramManager = new AlfaDiagramManager(ms);
			cultureManager = new AlfaMultiCultureManager(ms);
			mandateManager = new AlfaMandateManager(ms);
			gpManager = new GuidePagesManager(ms);
			dbExtManager = new AlfaDbExtManager(ms);
			anLicTemplateManager = new AlfaLicenseTemplateManager(ms);
			multiConfigManager = new AlfaMultiConfigManager(ms);
			themeManager = new AlfaCore.UIThemes.UIThemeManager();
			this.defMultipleConfigManager = new DefMultipleConfigManager(ms);

		}
		#endregion
		#region TorlafenModelSourceManager properties
		public System.Collections.Hashtable FullRelationHash {
			get { return this.fullRelationHash; }
		}

		public AlfaClassArray Classes {
			get { return this.classes; }
		}

		public AlfaClassArray RootClasses {
			get { return this.rootClasses; }
		}
		#endregion

		#region TorlafenModelSourceManager methods
		/// <summary>
		/// Tears down in a fixed order: the class hash is emptied before the class list, and each
		/// class's code executor is disposed before the class list is cleared. The diagram manager
		/// is disposed rather than cleared, and the license template manager is guarded with a null
		/// check.
		/// </summary>
		internal void Clear() {
			iconManager.Clear();
			viewManager.Clear();
			dwbManager.Clear();
			DeleteClassesHash();
			enumManager.Clear();
			classModelManager.Clear();
			for (int i = 0; i < this.classes.Count; i++) {
				this.classes[i].DisposeCodeExecutor();
			}
			this.classes.Clear();
			this.rootClasses.Clear();

			diagramManager.Dispose();
			cultureManager.Clear();
			multiConfigManager.Clear();
			mandateManager.Clear();
			gpManager.Clear();
			dbExtManager.Clear();
			this.fullRelationHash.Clear();
			WebViewManager.Clear();
			anLicTemplateManager?.Clear();
			this.themeManager.Clear();
			this.userManager.Clear();
		}

		/// <summary>
		/// Each manager is recreated and read in its own try block, so one failure leaves that
		/// manager empty and does not stop the rest. Class model manager errors are only written to
		/// the debug log, not to the error list.
		/// </summary>
		internal void Init() {
			try {       // CultureManager must be created before "ReadClassModel"
				cultureManager = new AlfaMultiCultureManager(ms);

				cultureManager.ReadFromDatabase();
			} catch (Exception e) {
				String s = "Culture Manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}

			// Runs outside any try block, so an exception while reading classes leaves Init. Its
			// result is ignored.
			this.ReadClassModel();

			try {
				classModelManager = new AlfaClassModelManager(ms);
				this.classModelManager.ReadFromDatabase();
			} catch(Exception ex) {
				LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
			}

			try {
				envOptions.ReadFromDatabase(ms);
			} catch(Exception e) {
				String s = "Environment options initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}

			// Presentations are built right after the view definitions are read, because
			// CreateAllPresentations works on the loaded views.
			try {
				viewManager = new AlfaViewManager(ms);
				viewManager.ReadFromDatabase();
				viewManager.CreateAllPresentations();
			} catch(Exception e) {
				String s = "view manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				dwbManager = new DataWorkbench.DataWorkbenchManager(ms);
				dwbManager.ReadFromDatabase();
			} catch (Exception e) {
				String s = "dwb manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				iconManager = new AlfaIconManager(ms);
				// With the resource service on, the icon manager is still recreated but stays
				// empty.
				if(!ms.UseResourceService) {
					iconManager.ReadFromDatabase();
				}
			} catch(Exception e) {
				String s = "icon manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				userManager = new AlfaUserManager(ms);
				userManager.ReadFromDatabase();
			} catch(Exception e) {
				String s = "user manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				mandateManager = new AlfaMandateManager(ms);
				mandateManager.Init();
			} catch(Exception e) {
				String s = "mandate manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				diagramManager = new AlfaDiagramManager(ms);
				diagramManager.ReadFromDatabase();
			} catch(Exception e) {
				String s = "diagram manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				dbExtManager = new AlfaDbExtManager(ms);
				dbExtManager.ReadFromDatabase();
			} catch(Exception e) {
				String s = "database extension manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				
				// Only the Developer product reloads license templates; other products keep the
				// instance made by the constructor. The elapsed read time is logged in seconds.
				if (ms.AlfaProduct == AlfaProducts.Developer) {
					var started = DateTime.Now;
					this.anLicTemplateManager = new AlfaLicenseTemplateManager(ms);
					this.anLicTemplateManager.ReadFromDatabase(AlfaReference.Empty);
					LogHelper.WriteInfo(LogSubjects.Model, $"Reading license template items compelted in {DateTime.Now.Subtract(started).TotalSeconds}");

				}
			} catch (Exception e) {
				String s = "AlfaLicenseTemplateManager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
				// Unlike the other steps, this failure is also written to the error log.
				LogHelper.WriteError(LogSubjects.Model, s);
			}
			try {
				multiConfigManager = new AlfaMultiConfigManager(ms);
				multiConfigManager.ReadFromDatabase();
			} catch(Exception e) {
				String s = "Multiple Configuration Manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				themeManager = new AlfaCore.UIThemes.UIThemeManager();
				themeManager.Initialize(ms);
			} catch(Exception e) {
				String s = "ThemeManager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				// Only these three products reload the default configuration manager; the others
				// keep the one made by the constructor.
				if (ms.AlfaProduct == AlfaProducts.ExpandWindows ||
				ms.AlfaProduct == AlfaProducts.Developer ||
				ms.AlfaProduct == AlfaProducts.Admin) 
				{
					this.defMultipleConfigManager = new DefMultipleConfigManager(ms);
					this.defMultipleConfigManager.ReadFromDatabase();
				}
			} catch(Exception e) {
				String s = "DefMultipleConfigManager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
		}
		/// <summary>
		/// Same sequence as Init, but classes, enumerations, property groups, cultures, options,
		/// presentations, icons, diagrams and database extensions come from the memory storage
		/// bridge. Users, mandates, license templates and multiple configurations are still read by
		/// their own managers, and themes and the default configuration manager are not touched.
		/// Failures on classes, enums and property groups only go to the debug log.
		/// </summary>
		internal void InitMemoryDatabase() {
			try {
				mmStorageManager.ReadMultiCulures();
			} catch (Exception e) {
				String s = "Culture Manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				mmStorageManager.ReadClasses();
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
			}
			try {
				mmStorageManager.ReadEnumerations();
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
			}
			try {
				mmStorageManager.ReadPropertyGroups();

			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
			}
			try {
				mmStorageManager.ReadEnvOptions();
			} catch (Exception e) {
				String s = "Environment options initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				mmStorageManager.ReadPresentationModel();
				// Uses the existing view manager, which is not recreated here, so presentations
				// are built from whatever ReadPresentationModel put into it.
				viewManager.CreateAllPresentations();
			} catch (Exception e) {
				String s = "view manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				if (!ms.UseResourceService) {
					mmStorageManager.ReadIcons();
				}
			} catch (Exception e) {
				String s = "icon manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				userManager = new AlfaUserManager(ms);
				userManager.ReadFromDatabase();
			} catch (Exception e) {
				String s = "user manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				mandateManager = new AlfaMandateManager(ms);
				mandateManager.Init();
			} catch (Exception e) {
				String s = "mandate manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				mmStorageManager.ReadDiagrams();
			} catch (Exception e) {
				String s = "diagram manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				mmStorageManager.ReadDbExtensions();
			} catch (Exception e) {
				String s = "database extension manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
			try {
				if (ms.AlfaProduct == AlfaProducts.Developer) {
					var started = DateTime.Now;
					this.anLicTemplateManager = new AlfaLicenseTemplateManager(ms);
					this.anLicTemplateManager.ReadFromDatabase(AlfaReference.Empty);
					LogHelper.WriteInfo(LogSubjects.Model, $"Reading license template items compelted in {DateTime.Now.Subtract(started).TotalSeconds}");

				}
			} catch (Exception e) {
				String s = "AlfaLicenseTemplateManager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
				LogHelper.WriteError(LogSubjects.Model, s);
			}
			try {
				multiConfigManager = new AlfaMultiConfigManager(ms);
				multiConfigManager.ReadFromDatabase();
			} catch (Exception e) {
				String s = "Multiple Configuration Manager initialization error: ";
				s += e.Message;
				errorMessages.Add(s);
			}
		}
		/// <summary>
		/// Returns a new array filled from the internal list, so a later ClearErrors does not empty
		/// an array already handed out.
		/// </summary>
		public AlfaStrArray GetErrors() {
			AlfaStrArray a = new AlfaStrArray();
			a.Adjoin(this.errorMessages);
			return a;
		}
		public void ClearErrors() {
			this.errorMessages.Clear();
		}

		/// <summary>
		/// Empties the model source's class lists, reads all classes through the database layer,
		/// rescans them, then recreates and reads the enum manager. Only the enum step is guarded;
		/// an exception in the first steps propagates. The result is always true.
		/// </summary>
		internal bool ReadClassModel() {
			ms.Classes.Clear();
			ms.RootClasses.Clear();
			ms.DB.ReadAllClasses();
			ms.RescanClasses();
			try {
				enumManager = new AlfaEnumManager(ms);
				enumManager.ReadFromDatabase();
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
			}
			return true;
		}

		/// <summary>
		/// Each class gets its executor from the model source's assembly manager; a class that
		/// fails is logged at debug level and the loop goes on with the next class.
		/// </summary>
		public void InitClassCodeExecutor() {
			for(int i = 0; i < this.Classes.Count; i++) {
				AlfaClass aClass = this.Classes[i];
				try {
					aClass.InitCodeExecutor(ms.AssemblyManager);
				} catch(Exception ex) {
					LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// Empties the current hash before swapping in a new, empty one; classes must be added
		/// again with AddClassInHash or RebuildClassesHash.
		/// </summary>
		public void CreateClassesHash() {
			this.DeleteClassesHash();
			this.classHash = new ClassModelDefs.AlfaClassHash();
		}

		/// <summary>
		/// Builds the hash from scratch out of every entry in the classes list, so it always
		/// matches the list at the time of the call.
		/// </summary>
		public void RebuildClassesHash() {
			this.CreateClassesHash();
			for(int a = 0; a < this.classes.Count; a++) {
				AddClassInHash(this.classes[a]);
			}
		}

		internal void DeleteClassesHash() {
			this.classHash.Clear();
		}

		public void AddClassInHash(AlfaClass aClass) {
			this.classHash.Add(aClass);
		}

		internal void RemoveClassFromHash(AlfaClass aClass) {
			this.classHash.Remove(aClass);
		}
		/// <summary>
		/// Sorts by name, rebuilds the hash and links each class to the parents named in
		/// ParentNames, split on commas and spaces, so "A, B" gives the names A and B. Names that
		/// the hash cannot resolve are skipped without error.
		/// </summary>
		internal void RescanClasses() {
			classes.SortByName();
			this.RebuildClassesHash();
			for(int a = 0; a < classes.Count; a++) {
				AlfaClass aClass = classes[a];
				if(aClass.ParentNames != "") {
					AlfaStrArray pNames = new AlfaStrArray(aClass.ParentNames, new Char[] { ',', ' ' });
					for(int i = 0; i < pNames.Count; i++) {
						AlfaClass parent = classHash.FindByName(pNames[i]);
						if(parent != null) {
							aClass.AddParent(parent);
						}
					}
				}
			}
			// Runs as a second pass so every parent link exists before properties are rescanned
			// and HasParents decides which classes are roots. Code executor failures here are
			// swallowed with no log entry.
			rootClasses.Clear();
			for(int a = 0; a < classes.Count; a++) {
				AlfaClass aClass = classes[a];
				aClass.RescanProperties(true);
				if(!aClass.HasParents()) {
					rootClasses.Add(aClass);
				}
				try {
					aClass.InitCodeExecutor(AlfaRunTimeEnv.AssemblyManager);
				} catch(Exception) {
				}
			}
			// Integrity info has to be rebuilt before relation info, because
			// RebuildClassRelationsInfo drops relations already covered by GetFullIntegrityInfo.
			this.RebuildClassIntegrityInfo();
			this.RebuildClassRelationsInfo();
			this.RebuildFullRelationHash();
		}

		/// <summary>
		/// First pass removes entries whose master class is the class itself; those are the copies
		/// the second pass added on an earlier run. Without it, each rebuild would add the copies
		/// again. It walks backwards so removals do not skip entries.
		/// </summary>
		public void RebuildClassIntegrityInfo() {
			for(int c = 0; c < this.classes.Count; c++) {
				AlfaClass aClass = this.classes[c];
				for(int i = aClass.IntegrityInfo.Count - 1; i >= 0; i--) {
					IntegrityInfo info = aClass.IntegrityInfo[i];
					if((!String.IsNullOrEmpty(info.MasterClassName)) && (info.MasterClassName.Equals(aClass.Name))) {
						aClass.IntegrityInfo.RemoveObject(info);
					}
				}
			}

			// Copies each entry that names another class as master into that master's list with
			// MasterClassName set, so the copy has a master equal to its holder's name. That is
			// why this pass skips such entries and the first pass can find them again.
			for (int c = 0; c < this.classes.Count; c++) {
				AlfaClass aClass = this.classes[c];
				for (int i = 0; i < aClass.IntegrityInfo.Count; i++) {
					IntegrityInfo info = aClass.IntegrityInfo[i];
					if ((!String.IsNullOrEmpty(info.MasterClassName)) && (!aClass.Name.Equals(info.MasterClassName))) {
						AlfaClass masterClass = this.classHash.FindByName(info.MasterClassName);
						if (masterClass != null) {
							IntegrityInfo ii = new IntegrityInfo(info.ClassName, info.PropNames);
							ii.MasterClassName = info.MasterClassName;
							masterClass.IntegrityInfo.Adjoin(ii);
						}
					}
				}
			}

			// For each persistent, non-static integrity reference with a back reference, checks
			// every table-backed class that GetAllChildren returns for each target type. Where
			// that class has a persistent, non-static reference property of the same name, it
			// records the pair on the owning class.
			for(int i = 0; i < classes.Count; i++) {
				AlfaClass aClass = classes[i];
				if(aClass.HasTable) {
					for(int k = 0; k < aClass.GlobalProperties.Count; k++) {
						AlfaProperty prop = aClass.GlobalProperties[k];
						if((!prop.IsStatic) && prop.IsPersistent && prop.IsReference() && prop.IsIntegrity &&
							(prop.TypeInfo.Count != 0) && (prop.BackReference != "")) {
							for(int j = 0; j < prop.TypeInfo.Count; j++) {
								AlfaClass typeClass = classHash.FindByName((String)prop.TypeInfo[j]);
								if(typeClass != null) {
									AlfaClassArray childArray = new AlfaClassArray();
									typeClass.GetAllChildren(childArray);
									for(int t = 0; t < childArray.Count; t++) {
										AlfaClass child = childArray[t];
										if(child.HasTable) {
											AlfaProperty backRef = child.GetProperty(prop.BackReference);
											if(backRef != null && !backRef.IsStatic) {
												if(backRef.IsPersistent && backRef.Type == AlfaValueType.Reference) {
													IntegrityInfo info = new IntegrityInfo(child.Name, backRef.Name);
													aClass.IntegrityInfo.Adjoin(info);
													// Clearing IsIntegrity makes later rebuilds skip
													// this property.
													prop.IsIntegrity = false;
												}
											}
										}
									} // for(int t
								}
							} // for (int j
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects relations keyed by referenced class name from every table-backed class. Only
		/// plain references that are not shadows and reference arrays without ref support are
		/// counted; the targets are the table-backed children GetAllChildren returns for each type.
		/// Example: Order has a Customer property typed Customer, so every table-backed class that
		/// GetAllChildren returns for Customer gets an entry for Order and Customer.
		/// </summary>
		public void RebuildClassRelationsInfo() {
			Hashtable childHash = new Hashtable();
			AlfaClassArray childArray = new AlfaClassArray(100);
			for(int c = 0; c < classes.Count; c++) {
				AlfaClass aClass = classes[c];
				if(aClass.HasTable) {
					for(int a = 0; a < aClass.GlobalProperties.Count; a++) {
						AlfaProperty prop = aClass.GlobalProperties[a];
						if((!prop.IsStatic) && prop.IsPersistent && (prop.TypeInfo.Count != 0)) {
							if(
								((prop.Type == AlfaValueType.Reference) && !prop.IsShadow)
								||
								((prop.Type == AlfaValueType.ReferenceArray) && !prop.HasRefSupport)) {

								for(int j = 0; j < prop.TypeInfo.Count; j++) {
									AlfaClass typeClass = classHash.FindByName((String)prop.TypeInfo[j]);
									if(typeClass != null) {
										// The work array is shared across iterations, so it is
										// cleared before each GetAllChildren fill.
										childArray.Clear();
										typeClass.GetAllChildren(childArray);
										for(int k = 0; k < childArray.Count; k++) {
											AlfaClass child = childArray[k];
											if(child.HasTable) {
												ClassRelationInfo relInfo = new ClassRelationInfo(aClass.Name, aClass.DBTableName, prop.Name, aClass.DBFieldName(prop));
												relInfo.IsRefArray = (prop.Type == AlfaValueType.ReferenceArray);
												ClassRelationInfoArray rels = (ClassRelationInfoArray)childHash[child.Name];
												if(rels == null) {
													rels = new ClassRelationInfoArray();
													rels.Add(relInfo);
													childHash[child.Name] = rels;
												} else {
													rels.Add(relInfo);
												}
											}
										} // for(int k
									}
								} // for (int j
							}
						}
					}
				}
			}
			// Every class's RelationsInfo is cleared, including classes without a table. Table
			// classes keep only those collected relations whose class and property name are not
			// already in their full integrity info.
			for(int c = 0; c < classes.Count; c++) {
				AlfaClass aClass = classes[c];
				aClass.RelationsInfo.Clear();
				if(aClass.HasTable) {
					ClassRelationInfoArray rels = (ClassRelationInfoArray)childHash[aClass.Name];
					if(rels != null) {
						IntegrityInfoArray allInfo = aClass.GetFullIntegrityInfo();
						for(int j = 0; j < rels.Count; j++) {
							ClassRelationInfo relInfo = rels[j];
							if(allInfo.FindByName(relInfo.ClassName, relInfo.PropName) == null) {
								aClass.RelationsInfo.Add(relInfo);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Same walk as the first pass of RebuildClassRelationsInfo, but it keeps every reference
		/// and reference array whatever their shadow or ref-support flags are, and applies no
		/// integrity filter. The result is exposed through FullRelationHash.
		/// </summary>
		public void RebuildFullRelationHash() {
			fullRelationHash.Clear();
			AlfaClassArray childArray = new AlfaClassArray(100);
			for(int c = 0; c < classes.Count; c++) {
				AlfaClass aClass = classes[c];
				if(aClass.HasTable) {
					for(int a = 0; a < aClass.GlobalProperties.Count; a++) {
						AlfaProperty prop = aClass.GlobalProperties[a];
						if((!prop.IsStatic) && prop.IsPersistent && (prop.TypeInfo.Count != 0)) {
							if(
								((prop.Type == AlfaValueType.Reference))
								||
								((prop.Type == AlfaValueType.ReferenceArray))
							) {
								for(int j = 0; j < prop.TypeInfo.Count; j++) {
									AlfaClass typeClass = classHash.FindByName((String)prop.TypeInfo[j]);
									if(typeClass != null) {
										childArray.Clear();
										typeClass.GetAllChildren(childArray);
										for(int k = 0; k < childArray.Count; k++) {
											AlfaClass child = childArray[k];
											if(child.HasTable) {
												ClassRelationInfo relInfo = new ClassRelationInfo(aClass.Name, aClass.DBTableName, prop.Name, aClass.DBFieldName(prop));
												relInfo.IsRefArray = (prop.Type == AlfaValueType.ReferenceArray);
												ClassRelationInfoArray rels = (ClassRelationInfoArray)fullRelationHash[child.Name];
												if(rels == null) {
													rels = new ClassRelationInfoArray();
													rels.Add(relInfo);
													fullRelationHash[child.Name] = rels;
												} else {
													rels.Add(relInfo);
												}
											}
										} // for(int k
									}
								} // for (int j
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Classes are checked first, then the enum manager's enums, so classes always come before
		/// enums in the result.
		/// </summary>
		public AlfaObjectArray GetChangedObjectsByFilter(IxviDexInfoFilter aFilter) {
			AlfaObjectArray result = new AlfaObjectArray();
			for(int i = 0; i < this.Classes.Count; i++) {
				AlfaClass aClass = this.Classes[i];
				if(aFilter.Check(aClass.TechInfo, aClass.Name)) {
					result.Add(aClass);
				}
			}
			for(int i = 0; i < this.enumManager.Enums.Count; i++) {
				AlfaEnum aEnum = this.enumManager.Enums[i];
				if(aFilter.Check(aEnum.TechInfo, aEnum.Name)) {
					result.Add(aEnum);
				}
			}
			return result;
		}

		/// <summary>
		/// Only the view manager is told about the rename; the class list and hash are not touched
		/// here.
		/// </summary>
		public void RenameClass(String anOldName, String aNewName) {
			viewManager.RenameClass(anOldName, aNewName);
		}
		#endregion
		internal ClassModelDefs.AlfaClassHash ClassHash { get { return this.classHash; } }

		public AlfaMultiCultureManager MultiCultureManager { get { return this.cultureManager; } }

		/// <summary>
		/// Init replaces this field with a new manager, so a replacement made before Init does not
		/// survive it.
		/// </summary>
		public void ReplaceThemeManager(UIThemes.UIThemeManager newThemeManager) {
			this.themeManager = newThemeManager;
		}
		public DefMultipleConfigManager MultipleConfigManager { get { return this.defMultipleConfigManager; } }
	}

	/// <summary>
	/// Model source that reaches its data through a server bridge instead of a local database.
	/// </summary>
	public class AlfaRemoteModelSource : AlfaModelSource {
        #region TorlafenRemoteModelSource class implementation
        protected AlfaServerBridge serverBridge;
        /// <summary>
        /// Records the login on this source and sets the run-time alias, then resets state and
        /// creates both mutexes. It connects, stores the server options on the alias, and
        /// disconnects. The closing Clear leaves serverBridge null, so GetServerOptions,
        /// ServerShutDownTime and BroadcastMsgStamp cannot be used until a bridge is set again.
        /// </summary>
        public void CheckRemoteConnection(AlfaLoginInfo anInfo, bool bReadMetaModel) {
            anInfo.ModelSource = this;
            loginInfo = anInfo;
            alias = anInfo.Alias;
            AlfaRunTimeEnv.Alias = alias;
            // Also disconnects and drops any bridge left from an earlier call.
            Clear();
            instanceMutex = new System.Threading.Mutex(false);
            lockMutex = new System.Threading.Mutex(false);
            serverBridge = new AlfaServerBridge(this);
            serverBridge.Connect(anInfo.Alias, bReadMetaModel);
            // Has to run between Connect and Disconnect, because GetServerOptions reads through
            // the live bridge.
            alias.ServerOptions = GetServerOptions();
            serverBridge.Disconnect();
            Clear();
        }

        /// <summary>
        /// The base state is reset first, then an existing bridge is disconnected and released;
        /// with no bridge, only the base reset happens.
        /// </summary>
        public override void Clear() {
            base.Clear();
            if (serverBridge != null)
                serverBridge.Disconnect();
            serverBridge = null;
        }


        public override AlfaServerOptions GetServerOptions() {
            return serverBridge.GetServerOptions();
        }

        public DateTime ServerShutDownTime {
            get {
                return serverBridge.ServerShutDownTime;
            }
        }
        public DateTime BroadcastMsgStamp {
            get {
                return serverBridge.BroadcastMsgStamp;
            }
        }

        #endregion
    }
}
