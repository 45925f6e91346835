/*
 * Marks design-time repository objects as changed and writes them back through their managers, and
 * anonymizes instance data. The first group of methods walks class-model items, views, reports,
 * workflows, diagrams, events, data workbenches, icons, publications and ADIF schemes. Each of
 * them sets Changed (or a similar flag) before calling the matching SaveIntoDatabase, so the flags
 * must be set before the save. AnonymizeInstance and AnonymizeValues apply a class's per-property
 * anonymization rules to a live instance or to table rows, and AnonymizeValue and
 * AnonymizeRichTextValue do the per-value replacement. They share the manager state `ms` and the
 * flags IsPersonAnonymized, AliasUserName and IsPersonAnonymizedByTechName, and they use
 * UsernameHandler for user-name mapping.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.ADIF;
using AlfaCore.DataWorkbench;
using AlfaCore.Events;
using Security = System.Security;

namespace AlfaCore
{
	public partial class AlfaAnonymizationManager : AlfaExecutable, IAlfaAnonymizationManager
	{
		#region methods 
		
		/// <summary>
		/// A class is flagged only when its own TechAuthor or TechCreator, or those of one of its
		/// global properties, is non-empty. Enums, DB views and API cultures are flagged whatever
		/// their tech info holds. The class model manager is saved once, after all four loops have
		/// run.
		/// </summary>
		public void AnonymizeClassModel(AlfaAnonymizeUserName personInfo)
		{
			for (int i = 0; i < ms.Classes.Count; i++)
			{
				AlfaClass oCurClass = ms.Classes[i];
				string tmpStr = oCurClass.TechInfo.TechAuthor;
				if (!String.IsNullOrEmpty(tmpStr))				
					oCurClass.Changed = true;
				tmpStr = oCurClass.TechInfo.TechCreator;
				if (!String.IsNullOrEmpty(tmpStr))				
					oCurClass.Changed = true;
				for (int k = 0; k < oCurClass.GlobalProperties.Count; k++)
				{
					AlfaProperty oCurProp = oCurClass.GlobalProperties[k];
					tmpStr = oCurProp.TechInfo.TechAuthor;
					if(!String.IsNullOrEmpty(oCurProp.TechInfo.TechAuthor))
						if (!String.IsNullOrEmpty(tmpStr))
						{								
							oCurClass.Changed = true;
						}

					tmpStr = oCurProp.TechInfo.TechCreator;
					if (!String.IsNullOrEmpty(oCurProp.TechInfo.TechCreator))
						if (!String.IsNullOrEmpty(tmpStr))						
							oCurClass.Changed = true;
					
				}
				// This is set inside the class loop, so it becomes true as soon as there is at
				// least one class; with no classes it keeps its previous value.
				ms.ExpandManager.ClassModelManager.ClassChanged = true;
			}
			for (int i = 0; i < ms.EnumManager.Enums.Count; i++)
			{
				AlfaEnum oCurEnum = ms.EnumManager.Enums[i];
				string tmpStr;
				tmpStr = oCurEnum.TechInfo.TechAuthor?.ToUpper();
				if (!String.IsNullOrEmpty(tmpStr))
					if (!String.IsNullOrEmpty(tmpStr))						
						oCurEnum.Changed = true;
				if (!String.IsNullOrEmpty(oCurEnum.TechInfo.TechCreator))
				{
					tmpStr = oCurEnum.TechInfo.TechCreator.ToUpper();
					if (!String.IsNullOrEmpty(tmpStr))						
						oCurEnum.Changed = true;
				}
				// This unconditional assignment marks every enum as changed, so the author/creator
				// checks above do not decide the outcome for enums.
				oCurEnum.Changed = true;

				ms.ExpandManager.ClassModelManager.EnumChanged = true;
			}
			for (int i = 0; i < ms.DbExtensionManager.Views.Count; i++)
			{
				AlfaDbView tmpView = ms.DbExtensionManager.Views[i];
				if (!String.IsNullOrEmpty(tmpView.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(tmpView.TechInfo.TechAuthor.ToUpper()))						
						tmpView.Changed = true;
				if (!String.IsNullOrEmpty(tmpView.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(tmpView.TechInfo.TechCreator.ToUpper()))						
						tmpView.Changed = true;
				// Every view is flagged, whatever its tech info holds.
				tmpView.Changed = true;
				
				// The save sits inside the loop, so DbExtensionManager is saved once per view;
				// with zero views it is not saved by this method.
				ms.DbExtensionManager.SaveIntoDatabase();
			}
			for (int i = 0; i < ms.MultiCultureManager.ApiCultures.Count; i++)
			{
				AlfaApiCulture tmpView = ms.MultiCultureManager.ApiCultures[i];
				if (!String.IsNullOrEmpty(tmpView.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(tmpView.TechInfo.TechAuthor.ToUpper()))						
						tmpView.Changed = true;
				if (!String.IsNullOrEmpty(tmpView.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(tmpView.TechInfo.TechCreator.ToUpper()))						
						tmpView.Changed = true;
				// Every API culture is flagged; no MultiCultureManager save is issued in this
				// method.
				tmpView.Changed = true;
			}
			// Runs once after all loops, even when every collection above is empty.
			ms.ExpandManager.ClassModelManager.SaveIntoDatabase();
				
		}

		public void AnonymizeViewModel(AlfaAnonymizeUserName personInfo)
		{
			// Takes all view-manager objects as one flat list; the loop below handles only those
			// that implement IIxviDexInfo.
			System.Collections.IList items = ms.ViewManager.GetAllObjectsInSingleArray();
			for (int i = 0; i < items.Count; i++)
			{
				// The `as` cast yields null for items that do not implement IIxviDexInfo, and
				// those items are skipped.
				IIxviDexInfo oCurrItem = items[i] as IIxviDexInfo;
				if (oCurrItem != null)
				{
					string tmpAuthor;
					tmpAuthor = oCurrItem.TechInfo.TechAuthor;
					if(!String.IsNullOrEmpty(tmpAuthor))
						tmpAuthor.ToUpper();
					string tmpCreator;
					tmpCreator = oCurrItem.TechInfo.TechCreator;
					if (!String.IsNullOrEmpty(tmpCreator))
						tmpCreator.ToUpper();
					// This is a direct cast, so every IIxviDexInfo item in the list must be an
					// AlfaObjectDef; any other type raises InvalidCastException here.
					AlfaObjectDef curObjDef = (AlfaObjectDef)oCurrItem;
					if (curObjDef != null)
                    {
						// Every matching item is flagged, whatever its author or creator values
						// are.
						curObjDef.Changed = true;
						
					}
				}
			}
				ms.ViewManager.SaveIntoDatabase();
		}

		/// <summary>
		/// Report folders, and top-level reports, are flagged only when author or creator is
		/// non-empty. Reports nested in folders are flagged unconditionally. The manager is saved
		/// once, at the end.
		/// </summary>
		public void AnonymizeReports(AlfaAnonymizeUserName personInfo)
		{
			for (int g = 0; g < ms.ReportManager.ReportFolders.Count; g++)
			{
				AlfaReportFolder oCurrReportFolder = ms.ReportManager.ReportFolders[g];
				if (!String.IsNullOrEmpty(oCurrReportFolder.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurrReportFolder.TechInfo.TechAuthor.ToUpper()))
						oCurrReportFolder.Changed = true;
				if (!String.IsNullOrEmpty(oCurrReportFolder.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurrReportFolder.TechInfo.TechCreator.ToUpper()))						
						oCurrReportFolder.Changed = true;

				for (int i = 0; i < oCurrReportFolder.Reports.Count; i++)
				{
					AlfaReport oCurrReport = oCurrReportFolder.Reports[i];
					if (!String.IsNullOrEmpty(oCurrReport.TechInfo.TechAuthor))
						if (!String.IsNullOrEmpty(oCurrReport.TechInfo.TechAuthor.ToUpper()))						
							oCurrReport.Changed = true;
					if (!String.IsNullOrEmpty(oCurrReport.TechInfo.TechCreator))
						if (!String.IsNullOrEmpty(oCurrReport.TechInfo.TechCreator.ToUpper()))						
							oCurrReport.Changed = true;
					// This makes every report inside a folder changed, unlike the top-level
					// reports handled in the loop below.
					oCurrReport.Changed = true;
				}

			}

			for (int h = 0; h < ms.ReportManager.Reports.Count; h++)
			{
				AlfaReport oCurrReport = ms.ReportManager.Reports[h];
				if (!String.IsNullOrEmpty(oCurrReport.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurrReport.TechInfo.TechAuthor.ToUpper()))						
						oCurrReport.Changed = true;
				if (!String.IsNullOrEmpty(oCurrReport.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurrReport.TechInfo.TechCreator.ToUpper()))						
						oCurrReport.Changed = true;
			}
			ms.ReportManager.SaveIntoDatabase(false);
		}

		/// <summary>
		/// Only design-time workflow templates with a non-empty author or creator are flagged; the
		/// manager is then saved once.
		/// </summary>
		public void AnonymizeWorkflows(AlfaAnonymizeUserName personInfo)
		{
			for (int g = 0; g < ms.WorkflowManager.DesignTimeTemplates.Count; g++)
			{
				AlfaWorkflowTemplate oCurrWFTemplate = ms.WorkflowManager.DesignTimeTemplates[g];
				if (!String.IsNullOrEmpty(oCurrWFTemplate.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurrWFTemplate.TechInfo.TechAuthor.ToUpper()))						
						oCurrWFTemplate.Changed = true;
				if (!String.IsNullOrEmpty(oCurrWFTemplate.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurrWFTemplate.TechInfo.TechCreator.ToUpper()))						
						oCurrWFTemplate.Changed = true;
			}
			ms.WorkflowManager.SaveIntoDatabase(false);
		}

		/// <summary>
		/// Diagram descriptions get ChangeOnly rather than Changed. Custom diagrams and the
		/// diagrams inside groups get Changed when author or creator is set. Every group is marked
		/// Modified, and one save follows.
		/// </summary>
		public void AnonymizeDiagrams(AlfaAnonymizeUserName personInfo)
		{
			for (int i = 0; i < ms.DiagramManager.DiagramDefs.Count; i++)
			{
				AlfaDiagramDescription oCurrDescription = ms.DiagramManager.DiagramDefs[i];
				if (!String.IsNullOrEmpty(oCurrDescription.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurrDescription.TechInfo.TechAuthor.ToUpper()))						
						oCurrDescription.ChangeOnly = true;
				if (!String.IsNullOrEmpty(oCurrDescription.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurrDescription.TechInfo.TechCreator.ToUpper()))						
						oCurrDescription.ChangeOnly = true;
			}
			for (int i = 0; i < ms.DiagramManager.CustomItems.Count; i++)
			{
				AlfaDiagram oCurrDiagram = ms.DiagramManager.CustomItems[i];
				if (!String.IsNullOrEmpty(oCurrDiagram.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurrDiagram.TechInfo.TechAuthor.ToUpper()))						
						oCurrDiagram.Changed = true;
				if (!String.IsNullOrEmpty(oCurrDiagram.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurrDiagram.TechInfo.TechCreator.ToUpper()))						
						oCurrDiagram.Changed = true;
			}
			for (int g = 0; g < ms.DiagramManager.Groups.Count; g++)
			{
				AlfaDiagramGroup oCurrGroup = ms.DiagramManager.Groups[g];
				// Every group is marked modified, even one whose diagrams are not flagged.
				oCurrGroup.Modified = true;
				for (int h = 0; h < oCurrGroup.Diagrams.Count; h++)
				{
					AlfaDiagram oCurrDiagram = oCurrGroup.Diagrams[h];
					if (!String.IsNullOrEmpty(oCurrDiagram.TechInfo.TechAuthor))
						if (!String.IsNullOrEmpty(oCurrDiagram.TechInfo.TechAuthor.ToUpper()))							
							oCurrDiagram.Changed = true;
					if (!String.IsNullOrEmpty(oCurrDiagram.TechInfo.TechCreator))
						if (!String.IsNullOrEmpty(oCurrDiagram.TechInfo.TechCreator.ToUpper()))							
							oCurrDiagram.Changed = true;
				}
			}
			ms.DiagramManager.SaveIntoDatabase();

		}

		/// <summary>
		/// Every event template is flagged, whatever its tech info holds, and the event manager is
		/// saved once afterwards.
		/// </summary>
		public void AnonymizeEvents(AlfaAnonymizeUserName personInfo)
		{
			for (int i = 0; i < ms.EventManager.EventTemplates.Count; i++)
			{
				AEMF_EventTemplate oCurEventTemplate = ms.EventManager.EventTemplates[i];
				if (!String.IsNullOrEmpty(oCurEventTemplate.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurEventTemplate.TechInfo.TechAuthor.ToUpper()))						
						oCurEventTemplate.Changed = true;
				if (!String.IsNullOrEmpty(oCurEventTemplate.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurEventTemplate.TechInfo.TechCreator.ToUpper()))						
						oCurEventTemplate.Changed = true;
				oCurEventTemplate.Changed = true;
			}
				ms.EventManager.SaveIntoDatabase();
		}

		/// <summary>
		/// Every data workbench definition is flagged, whatever its tech info holds, and the
		/// manager is saved once.
		/// </summary>
		public void AnonymizeDataWorkbenches(AlfaAnonymizeUserName personInfo)
		{
			for (int i = 0; i < ms.DataWorkbenchManager.DataWorkbenches.Count; i++)
			{
				DataWorkbenchDef oCurrDW = ms.DataWorkbenchManager.DataWorkbenches[i];
				if (!String.IsNullOrEmpty(oCurrDW.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurrDW.TechInfo.TechAuthor.ToUpper()))						
						oCurrDW.Changed = true;
				if (!String.IsNullOrEmpty(oCurrDW.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurrDW.TechInfo.TechCreator.ToUpper()))						
						oCurrDW.Changed = true;
				oCurrDW.Changed = true;
			}
			ms.DataWorkbenchManager.SaveIntoDatabase();

		}

		public void AnonymizeIcons(AlfaAnonymizeUserName personInfo)
		{
			// Fetches the full icon array once; only icons with a non-empty author or creator are
			// flagged before the single save.
			AlfaIconArray icons = ms.IconManager.GetAllIcons();
			for (int i = 0; i < icons.Count; i++)
			{
				AlfaIcon oCurIcon = icons[i];
				if (!String.IsNullOrEmpty(oCurIcon.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurIcon.TechInfo.TechAuthor.ToUpper()))						
						oCurIcon.Changed = true;
				if (!String.IsNullOrEmpty(oCurIcon.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurIcon.TechInfo.TechCreator.ToUpper()))						
						oCurIcon.Changed = true;

			}
			ms.IconManager.SaveIntoDatabase();

		}



		/// <summary>
		/// Flags each publication that has a non-empty author or creator, then saves the
		/// publication manager once.
		/// </summary>
		public void AnonymizePublications(AlfaAnonymizeUserName personInfo)
		{
			for (int i = 0; i < ms.ExpandManager.PublicationManager.Publications.Count; i++)
			{
				AlfaPublicationDef oCurPublication = ms.ExpandManager.PublicationManager.Publications[i];
				if (!String.IsNullOrEmpty(oCurPublication.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurPublication.TechInfo.TechAuthor.ToUpper()))						
						oCurPublication.Changed = true;
				if (!String.IsNullOrEmpty(oCurPublication.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurPublication.TechInfo.TechCreator.ToUpper()))						
						oCurPublication.Changed = true;
			}
			ms.ExpandManager.PublicationManager.SaveIntoDatabase(false);

		}

		public void AnonymizeADIF(AlfaAnonymizeUserName personInfo)
		{
			// The schemes are read fresh from the database through the context instead of from a
			// cached manager list.
			ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);
			// Walks the array from the last index down to 0.
			for (int i = schemes.Count - 1; i >= 0; i--)
			{
				ADIF_Scheme oCurScheme = schemes[i];
				if (!String.IsNullOrEmpty(oCurScheme.TechInfo.TechAuthor))
					if (!String.IsNullOrEmpty(oCurScheme.TechInfo.TechAuthor.ToUpper()))						
						oCurScheme.Changed = true;
				if (!String.IsNullOrEmpty(oCurScheme.TechInfo.TechCreator))
					if (!String.IsNullOrEmpty(oCurScheme.TechInfo.TechCreator.ToUpper()))						
						oCurScheme.Changed = true;
				// Each scheme is saved on its own inside the loop, so it is written even when
				// neither flag above was set.
				ADIF_SchemeManager.SaveIntoDatabase(ms, oCurScheme, true);
			}
		}


		public void UpdateClassPropertyAnonymization(AlfaClass aClass)
		{
		}

		/// <summary>
		/// Gets the anonymizable properties of the class and merges them into the array returned by
		/// aClass.PropertyAnonymization using UpdateArray. That same array object is then returned,
		/// so callers see the merged rule list.
		/// </summary>
		public PropertyAnonymizationInfoArray GetClassAnonymizationProperties(AlfaClass aClass)
		{
			AlfaPropertyArray propItems = GetAnonProperties(aClass);
			PropertyAnonymizationInfoArray classPropItems = aClass.PropertyAnonymization;
			classPropItems.UpdateArray(propItems);
			return classPropItems;
		}

		/// <summary>
		/// Performs up to four independent passes on the instance, in this order: property rules
		/// when the class should be anonymized, the internal-table archive when isInternaTable is
		/// true, the CREATION_USER and LAST_UPDATE_USER columns, and the CONTENT column. Values are
		/// changed in place and written back with PutValue.
		/// </summary>
		public void AnonymizeInstance(AlfaInstance inst, Boolean bNewRandomValue,  Boolean isInternaTable = false)
		{
			Boolean sdfsdf = isInternaTable;
			if (inst.Class.ShouldBeAnonymized)
			{
				PropertyAnonymizationInfoArray propItems = GetClassAnonymizationProperties(inst.Class);
				foreach (PropertyAnonymizationInfo aInfo in propItems)
				{
					Boolean excludedFromAnonymization = false;
					// For the "Person" class, a defined ExcludedFromAnonymization value of true
					// skips every property of this instance. A missing or undefined flag counts as
					// not excluded.
					if (inst.Class.Name == "Person")
					{
						AlfaBoolValue aExcludedFromAnonymization = inst.GetBoolValue("ExcludedFromAnonymization");
						if (aExcludedFromAnonymization != null && aExcludedFromAnonymization.Defined())
						{
							excludedFromAnonymization = aExcludedFromAnonymization.Datum;
						}
					}
					if (!excludedFromAnonymization)
					{
						// AnonymizeValue and AnonymizeRichTextValue change aVal in place, and it
						// is written back below.
						AlfaValue aVal = inst.GetValue(aInfo.PropName);
						AlfaProperty aProp = inst.Class.GlobalProperties.Find(aInfo.PropName);
						AlfaTrValueArray aTrVals = new AlfaTrValueArray();
						AlfaTrValueArray aRichTrVals = new AlfaTrValueArray();
						// If no global property matches the rule's name, aVal is written back
						// unchanged and both translation arrays stay empty.
						if (aProp != null)
						{
							aTrVals = AnonymizeValue(inst.Class, aProp, aVal, aInfo.AnonymType, inst.Reference, bNewRandomValue);
							if (inst.Class.GetEffectiveHasRichText(aProp))
							{
								aRichTrVals = AnonymizeRichTextValue(aProp, aVal, aInfo.AnonymType, inst.Reference, bNewRandomValue,inst.Class);
							}
						}
						inst.PutValue(aInfo.PropName, aVal);
						// Translations are stored only when the main value is null or undefined
						// after anonymization. For example, under ToBeNullified the main value is
						// cleared and the per-culture results are then written; when the main
						// value stays defined, the returned translations are not written.
						if (aVal == null || !aVal.Defined())
						{
							for (int j = 0; j < aTrVals.Count; j++)
							{
								if (aTrVals[j] != null)
									inst.PutValueTranslation(aInfo.PropName, aTrVals[j].Datum, aTrVals[j].CultureID);
							}
							for (int k = 0; k < aRichTrVals.Count; k++)
							{
								if (aRichTrVals[k] != null)
									inst.PutValueRichText(aInfo.PropName, aRichTrVals[k].Datum, aRichTrVals[k].CultureID, ms.MultiCultureManager.DefaultOrConfigCultureCode);
							}
						}
					}
				}
			}
			if (isInternaTable)
			{
				AnonymizeUserInternalTablesArchive(inst);
			}
			// When both modes apply, alias names (IsPersonAnonymized together with AliasUserName)
			// take priority over tech-name replacement. Only the columns that the class actually
			// has are touched.
			if (((IsPersonAnonymized && AliasUserName) || IsPersonAnonymizedByTechName))
			{
				if (inst.Class.GlobalProperties.Contains("CREATION_USER"))
				{
					AlfaValue aVal = inst.GetValue("CREATION_USER");
					AlfaProperty aProp = inst.Class.GlobalProperties.Find("CREATION_USER");
					if (((IsPersonAnonymized && AliasUserName)))
					{
						AnonymizeUserNameValue(aVal);
					}
					else
					{
						AnonymizeUserTechNameValue(aVal);
					}
					inst.PutValue("CREATION_USER", aVal);
				}
				if (inst.Class.GlobalProperties.Contains("LAST_UPDATE_USER"))
				{
					AlfaValue aVal = inst.GetValue("LAST_UPDATE_USER");
					AlfaProperty aProp = inst.Class.GlobalProperties.Find("LAST_UPDATE_USER");
					if (((IsPersonAnonymized && AliasUserName)))
					{
						AnonymizeUserNameValue(aVal);
					}
					else
					{
						AnonymizeUserTechNameValue(aVal);
					}
					inst.PutValue("LAST_UPDATE_USER", aVal);
				}
			}
			// Content area usage rows use the content-area-specific conversion; every other class
			// with a CONTENT column uses AnonymizeTechInfo. Undefined content is left as it is.
			if (IsPersonAnonymized)
			{
				if (inst.Class.GlobalProperties.Contains("CONTENT"))
				{
					AlfaValue aVal = inst.GetValue("CONTENT");
					AlfaProperty aProp = inst.Class.GlobalProperties.Find("CONTENT");
					if (aVal != null && aVal.Defined())
					{
						String newContent = "";
						if (inst.Class.Name == "ALFA_CONTENTAREA_USAGE")
						{
							newContent = AnonymizeContentAreaTechInfo(aVal.Datum.ToString());
						}
						else
						{
							newContent = AnonymizeTechInfo(aVal.Datum.ToString());
						}
						aVal.Set(newContent);
						inst.PutValue("CONTENT", aVal);
					}
				}
			}
		}

		/// <summary>
		/// Returns one array, the archive row, or two arrays, archive row then usage row. The usage
		/// row is added only when AUDIT_TIME2 was empty and aClass is not null. aTableColNames,
		/// currValues, lastValues and lastAnonymValues are matched by column index; lastValues may
		/// be null or empty.
		/// </summary>
		public List<AlfaValArray> AnonymizeValues(AlfaClass aClass, AlfaStrArray aTableColNames, AlfaValArray currValues, AlfaValArray lastValues, AlfaValArray lastAnonymValues, String tableName=null)
		{
			List<AlfaValArray> classAnonymValues = new List<AlfaValArray>();
			AlfaValArray aArchivAnonymValues = new AlfaValArray();
			AlfaValArray aUsageAnonymValues = new AlfaValArray();
			// Both output rows start as copies of the current row and are then changed column by
			// column.
			aArchivAnonymValues.CopyFrom(currValues);
			aUsageAnonymValues.CopyFrom(currValues);
			PropertyAnonymizationInfoArray aInfoArray = new PropertyAnonymizationInfoArray();
			if (aClass != null && aClass.ShouldBeAnonymized)
			{
				aInfoArray = GetClassAnonymizationProperties(aClass);
			}
			else if (aClass == null && String.IsNullOrEmpty(tableName) == false && tableName != "RELATIONS_AU")
			{
				classAnonymValues.Add(aArchivAnonymValues);
				return classAnonymValues;
			}

			// These carry over from one column to the next. propTechName keeps the last column
			// that mapped to a property, and instRef keeps the reference from REFSTR, so columns
			// that depend on them must come later in aTableColNames.
			String propTechName = "";
			AlfaReference instRef = AlfaReference.Empty;
			AlfaProperty globalProp = null;
			bool bChangeArchivInfo = false;
			for (int i = 0; i < aTableColNames.Count; i++)
			{
				AlfaValue aVal = aArchivAnonymValues[i];
				AlfaValue aValAU = aUsageAnonymValues[i];
				String aColName = aTableColNames[i];
				AlfaProperty aProp = null;
				if (aClass != null)
				{
					aProp = aClass.GlobalProperties.FindByTechName(aColName);
				}
				if (aProp != null) { propTechName = aColName; }
				// An empty AUDIT_TIME2 turns on usage-row generation for this and every later
				// column. Columns before it are processed with the flag still false.
				if (aColName == "AUDIT_TIME2")
				{
					if(aVal==null || !aVal.Defined())
					{
						bChangeArchivInfo = true;
					}
				}
				if (aVal != null && aVal.Defined())
				{
					// When the usage row is being produced, its transaction id is cleared; the
					// else branch further down fills it with a new GUID only when the archive
					// value was empty.
					if (aColName == "AUDIT_TR" && bChangeArchivInfo)
					{
						aValAU.Clear();
						aUsageAnonymValues[i] = aValAU;
					}
					
					// The usage row's AUDIT_USER always receives the sysadmin constant, passed
					// through the anonymized-name mapping when persons are anonymized.
					if (aColName == "AUDIT_USER")
					{
						string sysAdmin = AlfaUserManager.BRIRITOR_SYSADMIN;
						if (IsPersonAnonymized)
						{
							sysAdmin = UsernameHandler.GetAnonymizedUserName(sysAdmin);
						}
						aValAU.Set(sysAdmin);
						aUsageAnonymValues[i] = aValAU;
					}

					
					if (IsPersonAnonymized)
					{
						// The archive row gets the anonymized name of the original user.
						// DELETE_USER is also copied into the usage row, but AUDIT_USER there
						// keeps the sysadmin value set above.
						if (aColName == "AUDIT_USER" || aColName == "DELETE_USER")
						{
							string username = UsernameHandler.GetAnonymizedUserName(currValues[i].Datum.ToString());
							aVal.Set(username);
							aArchivAnonymValues[i] = aVal;
							if (aColName == "DELETE_USER")
								aUsageAnonymValues[i] = aVal;
						}
						if (AliasUserName)
						{
							if (aColName == "CREATION_USER" || aColName == "LAST_UPDATE_USER")
							{
								string username = UsernameHandler.GetAnonymizedUserName(currValues[i].Datum.ToString());
								aVal.Set(username);
								aArchivAnonymValues[i] = aVal;
								aUsageAnonymValues[i] = aVal;
							}
						}
					}
					// Tech-name replacement is used only when alias names are off.
					if (!AliasUserName && IsPersonAnonymizedByTechName)
					{
						if (aColName == "CREATION_USER" || aColName == "LAST_UPDATE_USER")
						{
							string usertechname = UsernameHandler.GetAnonymizedTechName(currValues[i].Datum.ToString());
							aVal.Set(usertechname);
							aArchivAnonymValues[i] = aVal;
							aUsageAnonymValues[i] = aVal;
						}
					}
					
					// Property rules run for classes that should be anonymized and for the
					// RELATIONS_AU table. With no class, aProp and globalProp stay null and only
					// REFSTR is picked up.
					if ((aClass != null && aClass.ShouldBeAnonymized) || tableName == "RELATIONS_AU")
					{
						if (aColName == "REFSTR")
						{
							// The reference built from REFSTR is used as the key or seed for the
							// property columns that follow; before it appears, instRef is
							// AlfaReference.Empty.
							instRef = new AlfaReference(currValues[i].Datum.ToString());
						}
						else if (aProp == null)
						{
							if (aClass != null)
							{
								// A column with no property of its own is treated as a possible
								// translation column of the most recent property column.
								globalProp = aClass.GlobalProperties.FindByTechName(propTechName);
							}
							if (globalProp != null) //is translatable 
							{
								List<AlfaTranslationManager.AlfaTranslatableTextTypes> types = new List<AlfaTranslationManager.AlfaTranslatableTextTypes>();
								if (aClass.EnableInstanceTranslation && globalProp.IsTranslatable)
								{
									types.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.plain);
								}
								if (aClass.GetEffectiveHasRichText(globalProp))
								{
									types.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.rich);
								}

								foreach (AlfaTranslationManager.AlfaTranslatableTextTypes type in types)
								{
									// Compares this column with the DB column name computed for
									// each culture. The first match is handled and the break
									// leaves only the culture loop, so the next text type is still
									// checked.
									for (int j = 0; j < ms.MultiCultureManager.MMCultures.Count; ++j)
									{
										int cType = ms.MultiCultureManager.MMCultures[j].BaseCulture;
										string colName = AlfaTranslationManager.GetDBColName(ms.MultiCultureManager.DefaultOrConfigCultureCode, cType, globalProp, type == AlfaTranslationManager.AlfaTranslatableTextTypes.rich);
										if (aColName == colName)
										{
											PropertyAnonymizationInfo aInfo = aInfoArray.GetItem(globalProp.Name);
											if (aInfo == null)
											{
												break; // we found no anon info for a property that COULD by anonymized
											}
											
											bool newAnonValue = true;
											string sHelp = "";
											// Reuse rule: if the previous row had the same raw
											// value in this column, its anonymized value is
											// reused, or the value is cleared when there was none.
											// For example, lastValues[i]="A", current "A" and
											// lastAnonymValues[i]="Z" gives "Z". lastAnonymValues
											// must be indexable whenever lastValues is non-empty.
											if (lastValues != null && lastValues.Count > 0)
											{
												AlfaValue aAnonymVal = lastValues[i];
												if (aAnonymVal != null && aAnonymVal.Defined())
												{
													if (aVal.Datum.ToString() == (aAnonymVal.Datum.ToString()))
													{
														newAnonValue = false;
														if (lastAnonymValues[i] != null && lastAnonymValues[i].Defined())
															sHelp = lastAnonymValues[i].Datum.ToString();
														else
															sHelp = null;
													}
												}
											}

											// Works on a copy so that changes do not reach the
											// value object still referenced by the usage row.
											aVal = aVal.GetCopy();
											AlfaTrValueArray aTrVals = new AlfaTrValueArray();
											AlfaTrValueArray aRichTrVals = new AlfaTrValueArray();
											if (newAnonValue)
											{
												AnonymizeValue(aClass, globalProp, aVal, aInfo.AnonymType, instRef, true);
												if (aClass.GetEffectiveHasRichText(globalProp))
												{
													AnonymizeRichTextValue(globalProp, aVal, aInfo.AnonymType, instRef, true,aClass);
												}
											}
											else if (String.IsNullOrEmpty(sHelp) == false) //vorher war ein anonymisierter Wert,
											{
												aVal.Set(sHelp);
											}
											else
											{
												aVal.Clear();
											}

											// A value with neither a main value nor any
											// translation is cleared, which normalizes it to
											// empty.
											if (aVal != null && (!aVal.Defined()) && (!aVal.TranslationDefined()))
											{
												aVal.Clear();
											}
											aArchivAnonymValues[i] = aVal;
											aTrVals = new AlfaTrValueArray();
											aRichTrVals = new AlfaTrValueArray();
											// The usage row is anonymized from its own value with
											// bNewRandomValue set to false, and the returned
											// translation arrays are discarded.
											if (bChangeArchivInfo)
											{
												AnonymizeValue(aClass, globalProp, aValAU, aInfo.AnonymType, instRef, false);
												if (aClass.GetEffectiveHasRichText(globalProp))
												{
													AnonymizeRichTextValue(globalProp, aValAU, aInfo.AnonymType, instRef, false, aClass);
												}
												if (aValAU != null && (!aValAU.Defined()) && (!aValAU.TranslationDefined()))
												{
													aValAU.Clear();
												}
												aUsageAnonymValues[i] = aValAU;
											}
											break; // we found it 
										}
									}
								}
							}
						}
						else
						{
							// This is the path for columns that map directly to a property. It
							// uses the same reuse, copy, clear and usage-row steps as the
							// translation path above.
							PropertyAnonymizationInfo aInfo = aInfoArray.GetItem(aProp.Name);
							if (aInfo != null)
							{
								bool newAnonValue = true;
								string sHelp="";
								if (lastValues != null && lastValues.Count>0)
								{
									AlfaValue aAnonymVal = lastValues[i];
									if (aAnonymVal != null && aAnonymVal.Defined())
									{
										if (aVal.Datum.ToString() == (aAnonymVal.Datum.ToString()))
										{
											newAnonValue = false;
											if (lastAnonymValues[i] != null && lastAnonymValues[i].Defined())
												sHelp=lastAnonymValues[i].Datum.ToString();
											else
                                                sHelp = null;
										}
									}
								}
								AlfaTrValueArray aTrVals = new AlfaTrValueArray();
								AlfaTrValueArray aRichTrVals = new AlfaTrValueArray();

								aVal = aVal.GetCopy();
								if (newAnonValue)
								{
									AnonymizeValue(aClass, aProp, aVal, aInfo.AnonymType, instRef, true);
									if (aClass.GetEffectiveHasRichText(aProp))
									{
										AnonymizeRichTextValue(aProp, aVal, aInfo.AnonymType, instRef, true, aClass);
									}
								}
                                else if (String.IsNullOrEmpty(sHelp) == false)
                                { //vorher war ein anonymisierter Wert,
									aVal.Set(sHelp);
								}
								else
                                {
									aVal.Clear();
								}
								if (aVal!=null && (!aVal.Defined()) && (!aVal.TranslationDefined()))
								{
									aVal.Clear();
								}
								aArchivAnonymValues[i] = aVal;
								aTrVals = new AlfaTrValueArray();
								aRichTrVals = new AlfaTrValueArray();
								if (bChangeArchivInfo )
								{
									AnonymizeValue(aClass, aProp, aValAU, aInfo.AnonymType, instRef, false);
									if (aClass.GetEffectiveHasRichText(aProp))
									{
										AnonymizeRichTextValue(aProp, aValAU, aInfo.AnonymType, instRef, false, aClass);
									}
									if (aValAU != null && (!aValAU.Defined() ) && (!aValAU.TranslationDefined()))
									{
										aValAU.Clear();
									}
									aUsageAnonymValues[i] = aValAU;
								}
							}
						}

					}
					
				}
				else if (bChangeArchivInfo)
				{
					if (aColName == "AUDIT_TIME2")
					{
						if (aVal == null)
						{
							aVal = new AlfaDateTimeValue();
						}
						aVal.Set(DateTime.Now);
						aArchivAnonymValues[i] = aVal;
						// The timestamp also goes into the usage row at the preceding column
						// index, not at this one.
						aUsageAnonymValues[i - 1] = aVal;
					}
					else if (aColName == "AUDIT_USER")
					{
						// Here the sysadmin constant is stored without passing through the
						// anonymized-name mapping.
						aValAU.Set(AlfaUserManager.BRIRITOR_SYSADMIN);
						aUsageAnonymValues[i] = aValAU;
					}
					else if (aColName == "AUDIT_TR")
					{
						aValAU.Set(AlfaGuid.New());
						aUsageAnonymValues[i] = aValAU;
					}
				}
			}
			classAnonymValues.Add(aArchivAnonymValues);
			// With no class, only the archive row is returned even when AUDIT_TIME2 was empty.
			if (bChangeArchivInfo && aClass != null)
			{
				classAnonymValues.Add(aUsageAnonymValues);
			}
			return classAnonymValues;
		}

		/// <summary>
		/// Null or undefined values are returned untouched. Otherwise the name is upper-cased
		/// before mapping, so names that differ only in case map to the same alias, and the same
		/// object is changed and returned.
		/// </summary>
		public AlfaValue AnonymizeUserNameValue(AlfaValue aVal)
		{
			if (aVal == null || !aVal.Defined())
			{
				return aVal;
			}
			String username = UsernameHandler.GetAnonymizedUserName(aVal.Datum.ToString().ToUpper());
			aVal.Set(username);
			return aVal;
		}

		/// <summary>
		/// Works like AnonymizeUserNameValue but maps to an anonymized tech name; it also
		/// upper-cases first and changes the value in place.
		/// </summary>
		public AlfaValue AnonymizeUserTechNameValue(AlfaValue aVal)
		{
			if (aVal == null || !aVal.Defined())
			{
				return aVal;
			}
			String usertechname = UsernameHandler.GetAnonymizedTechName(aVal.Datum.ToString().ToUpper());
			aVal.Set(usertechname);
			return aVal;
		}

		/// <summary>
		/// Changes aVal in place and returns only the translated values for cultures that are not
		/// the default and have instance translation. ToBeLeftUnchanged returns an empty array and
		/// leaves aVal alone.
		/// </summary>
		public AlfaTrValueArray AnonymizeValue(AlfaClass aClass, AlfaProperty aProperty, AlfaValue aVal, AnonymizationType anonymType, AlfaReference aRef, bool bNewRandomValue)
		{
			AlfaTrValueArray result = new AlfaTrValueArray();
			if (anonymType == AnonymizationType.ToBeLeftUnchanged)
			{
				return result;
            }
			// Translations are computed before the main value is checked, so an undefined main
			// value can still produce translated results.
			if (aProperty!=null && aClass.EnableInstanceTranslation && aProperty.IsTranslatable)
			{
				{
					for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
					{
						AlfaMMCulture mmc = ms.MultiCultureManager.MMCultures[i];
						if (!mmc.IsDefault && mmc.IsInstTrans)
						{
							AlfaTrValue trVal = AnonymizeValueTr(aClass, aProperty, mmc.BaseCulture, aVal, anonymType, aRef, bNewRandomValue);
							if (trVal != null && trVal.Defined())
							{
								result.Add(trVal);
							}
						}
					}
				}
			}

			// Null or undefined main values get no further treatment; only the translations
			// gathered above are returned.
			if (aVal == null || !aVal.Defined())
			{
				return result;
            }

			// datatype specific part
			String curValStr = "";
			// curValStr is the input passed to random-text generation. Binary data uses a fixed
			// label, only the listed types take their stored text, and every other type passes an
			// empty string.
			String anonValStr = "";
			switch (aVal.Type)
			{
				case AlfaValueType.body_part:				
					curValStr = aVal.Datum.ToString();
					break;
				case AlfaValueType.File:
					curValStr = aVal.Datum.ToString();
					break;
				case AlfaValueType.Bindata:
					curValStr = "Picture";
					break;
				case AlfaValueType.Url:
					curValStr = aVal.Datum.ToString();
					break;
				case AlfaValueType.Email:
					curValStr = aVal.Datum.ToString();
					break;
				case AlfaValueType.Boolean:
					break;
				case AlfaValueType.Date:
					break;
				default:
					break;
			}

			// The instance reference string replaces the value and is cut to the property size.
			// For example, with Size 10 and a 25-character reference, the first 10 characters are
			// kept.
			if (anonymType == AnonymizationType.ToBeReplacedByKey)
			{
				anonValStr = aRef.ToString();
				if (aProperty != null && anonValStr.Length > aProperty.Size)
				{
					anonValStr = anonValStr.Substring(0, aProperty.Size);
				}
				// Url and Email values are set through SetFromText; all other types use Set.
				if (aVal.Type == AlfaValueType.Url)
				{
					((AlfaUrlValue)aVal).SetFromText(anonValStr);
				}
				else if (aVal.Type == AlfaValueType.Email )
				{
					((AlfaEmailValue)aVal).SetFromText(anonValStr);
				}
				else
				{
					aVal.Set(anonValStr); // integer or string typ, same values
				}
				return result;
            }
			else if (anonymType == AnonymizationType.ToBeNullified)
			{
				// Nullify clears the main value; translations collected above are still returned.
				aVal.Clear();
				return result;
            }
			else if (anonymType == AnonymizationType.ToBeRandomized)
			{
				// The random text is keyed by class id plus property name. Without a property, the
				// reference string is used instead.
				if (aProperty != null)
				{
					anonValStr = GetRandomTextForProperty(curValStr, aProperty.Type, bNewRandomValue, aRef.ClassId.ToString() + aProperty.Name);
				}
				else
				{
					anonValStr = aRef.ToString();
				}
				if (aVal.Type == AlfaValueType.Url)
				{
					((AlfaUrlValue)aVal).SetFromText(anonValStr);
				}
				else if (aVal.Type == AlfaValueType.Email)
				{
					((AlfaEmailValue)aVal).SetFromText(anonValStr);
				}
				else
				{
					aVal.Set(anonValStr); // integer or string typ, same values
				}
				return result;
            }

			// Any other anonymization type leaves the main value unchanged.
			return result;
        }

		/// <summary>
		/// Works only on text values, and only when the property has effective rich text. It
		/// anonymizes the default or configured culture, plus every data culture when the property
		/// is translatable, and returns the defined results of the per-culture overload.
		/// </summary>
		public AlfaTrValueArray AnonymizeRichTextValue(AlfaProperty aProperty, AlfaValue aVal, AnonymizationType anonymType, AlfaReference aRef, bool bNewRandomValue,AlfaClass aClass)
		{
			AlfaTrValueArray result = new AlfaTrValueArray();
			if (anonymType == AnonymizationType.ToBeLeftUnchanged)
			{
				return result;
            }
			AlfaTextValue aRichVal = aVal as AlfaTextValue;
			if (aRichVal==null)
			{
				// Values that are not AlfaTextValue give an empty result, and the value is not
				// changed.
				return result; // semnatic does not match the type
            }
			if (aProperty!=null && aClass.GetEffectiveHasRichText(aProperty))
			{
				List<int> cultures = new List<int>();
				// The default or configured culture is always processed first; data cultures are
				// appended only for translatable properties of classes that have instance
				// translation enabled.
				cultures.Add(ms.MultiCultureManager.DefaultOrConfigCultureCode);
				if (aClass.EnableInstanceTranslation && aProperty.IsTranslatable)
				{
					{
						for (int i = 0; i < ms.MultiCultureManager.DataCultures.Count; i++)
						{
							cultures.Add(ms.MultiCultureManager.DataCultures[i]);
						}
					}
				}
				for (int i = 0; i < cultures.Count; i++)
				{
					AlfaTrValue trVal = AnonymizeRichTextValue(aProperty, cultures[i],aVal, anonymType, aRef, bNewRandomValue);
					if (trVal != null && trVal.Defined())
					{
						result.Add(trVal);
					}
				}
			}
			return result;
		}

		#endregion
	}
}
