/*
 * Lists a user's content repository configuration entries and deletes the selected ones. OnGetData
 * resolves the user once, then copies up to 300 entries into a display dataset with translated
 * type, object and config captions. The caption bar shows either the row count or a warning that
 * the cap was reached. On "btnDelete", OnExecuteAction clears each selected entry's workbench
 * data, removes page item configurations for content area page entries, deletes the entry, and
 * finally raises a content area rescan event.
 */
using System;
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Microsoft.Extensions.DependencyInjection;
using ContentAreaRepository = AlfaCore.ContentAreaRepository;

namespace ITPlanSolution
{
	/// <summary>
	/// Content Repository items PO
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]

	public class USER_ContentRepositoryItems : AlfaExecutable
	{
		///<summary>USER_ContentRepositoryItems</summary>
		public USER_ContentRepositoryItems()
		{
		}

        /// <summary>
        /// Implementation of all object operations
        /// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			AlfaModelSource source = Cntx.ModelSource;
			try
			{
				if (anInfo.Name == "btnDelete")
				{
					// The service lookup uses GetRequiredService, which throws when the service is
					// not registered; that exception ends up in ErrorState.
					var configTable = new ContentAreaRepository.ViewConfigurationTable(source);
					var customizationService = source.ServiceProvider.GetRequiredService<CA_CustomizationManager>();

					if (anObject.DataSet != null)
					{
						AlfaRefArray refs = anObject.DataSet.GetSelection();
						if (refs != null && refs.Count > 0)
						{
							for (int i = 0; i < refs.Count; i++)
							{
								var itemRef = refs[i];
								// Each item is processed in this order: clear its runtime
								// workbench items, read the instance while it still exists, remove
								// page item configurations if it is a CAPage entry, and then
								// delete the instance.
								Cntx.ModelSource.RuntimeDataWorkbenchManager.ClearContentRepoItems(itemRef);

								var item = source.GetInstance(itemRef);
								// For a diagram config of a content area: delete its page item configs
								if (ContentAreaRepository.ViewConfigurationTable.GetConfigurationType(item) == ContentAreaRepository.ViewConfigurationTable.EntryType.CAPage)
								{
									var entry = configTable.GetViewEntryFromInstance(item);
									customizationService.DeletePageItemsConfigurations(entry, AlfaReference.Empty);
								}
								source.DeleteInstance(refs[i]);
							}
							// The selection is cleared so it does not point at rows that were just
							// deleted.
							anObject.DataSet.ClearSelect();
						}

						// The rescan event is raised whenever DataSet is non-null, even if the
						// selection was empty or null, and it receives refs as obtained above.
						RescanContentAreasJob.GenerateEvent_RescanContentAreasAfterUserRepositoryItemDeletion(source, refs);
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

        private void DeleteDefaultContentPageItemsConfiguration(AlfaReference aRef)
        {
            const string table = ContentAreaRepository.ViewConfigurationTable.PropNames.ClassName;
            const string userRefColumn = ContentAreaRepository.ViewConfigurationTable.PropNames.UserCol;
            const string parentReProRefColumn = ContentAreaRepository.ViewConfigurationTable.PropNames.ParentItemCol;
            // Selects the default configurations under aRef, meaning rows whose user column is
            // NULL; quotes in the reference are doubled for the SQL literal.
            string sql = $"SELECT REFSTR FROM {table} WHERE {parentReProRefColumn} = '{aRef.ToString().Replace("'", "''")}' AND {userRefColumn} IS NULL ";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            var defaultConfigRefs = ds.GetColumnRefArray(ContentAreaRepository.ViewConfigurationTable.PropNames.ReferenceCol);
            // DeleteInstances is called only when at least one default configuration was found.
            if (defaultConfigRefs.Count > 0)
            {
                Cntx.ModelSource.DeleteInstances(defaultConfigRefs);
            }
        }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// The user is resolved only on the first call: BaseReference if it is a Person,
				// otherwise the current user. Later calls reuse userRef even if BaseReference
				// changes.
				if (!bInit)
				{
					if (Cntx.IsA(anObject.BaseReference, "Person"))
					{
						userRef = anObject.BaseReference;
					}
					else
					{
						userRef = Cntx.GetCurrentUser().Reference;
					}

					bInit = true;
				}
				// The search text gets automatic wildcards, then quotes are doubled and '*'
				// becomes the SQL '%' wildcard, so o'k* becomes o''k%.
				string searchStringName = Cntx.GetStrValue(anObject.ContextReference, "ConfigName");
				if (!String.IsNullOrEmpty(searchStringName))
				{
					searchStringName = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchStringName);
					searchStringName = searchStringName.Replace("'", "''");
					searchStringName = searchStringName.Replace("*", "%");
				}
				var configTab = new ContentAreaRepository.ViewConfigurationTable(Cntx.ModelSource);
				// Six columns are added, but only the five display columns get column info;
				// OBJECT_REF gets none.
				AlfaDataSet outDs = Cntx.CreateDataSet("", "");
				outDs.IsTree = false;
				outDs.AddColumn("CREATOR", AlfaValueType.String, true);
				outDs.AddColumn("OBJECT_NAME", AlfaValueType.String, true);
				outDs.AddColumn("OBJECT_REF", AlfaValueType.Reference, true);
				outDs.AddColumn("CONFIG_NAME", AlfaValueType.String, true);
				outDs.AddColumn("CONFIG_COMMENT", AlfaValueType.String, true);
				outDs.AddColumn("OBJECT_TYPE", AlfaValueType.String, true);
				outDs.Info = new AlfaDataSetInfo();
				outDs.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Creator.GetDescription()), outDs.GetColIndex("CREATOR"));
				outDs.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.ViewName.GetDescription()), outDs.GetColIndex("OBJECT_NAME"));
				outDs.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.ConfigName.GetDescription()), outDs.GetColIndex("CONFIG_NAME"));
				outDs.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Description.GetDescription()), outDs.GetColIndex("CONFIG_COMMENT"));
				outDs.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.ConfigurationType.GetDescription()), outDs.GetColIndex("OBJECT_TYPE"));

				bool atMaxCount = false;
				bool hasExpandAccess = Cntx.ModelSource.User?.HasExpandAccess == true;
				// The query asks for 301 rows so that a 301st row shows the 300 cap was exceeded.
				// It filters by userRef.
				AlfaDataSet configs = configTab.GetUsersContentItems(userRef, searchStringName, 301, hasExpandAccess); // limit: 300 items

				for (int j = 0; j < configs.Count; j++)
				{
					// A row is counted only once it is added, so exactly 300 results leave
					// atMaxCount false; it becomes true only when a 301st row arrives.
					if(outDs.Count >= 300)
					{
						atMaxCount = true;
						break;
					}

					AlfaReference itemRef = new AlfaReference(configs.GetString(j, ContentAreaRepository.ViewConfigurationTable.PropNames.ReferenceCol));
					AlfaReference objectRef = configs.GetReference(j, "OBJECT_REF");
					string configType = configs.GetString(j, ContentAreaRepository.ViewConfigurationTable.PropNames.TypeCol);
					var row = outDs.AddEmptyRow();
					row.Reference = itemRef;
					outDs.PutValue(outDs.Count - 1, "OBJECT_REF", objectRef);
					// The type text is the enum's description when the value parses and the
					// description is non-empty; otherwise it is the raw type string. Either is
					// then translated.
					string configTypeTr = configType;
					if (Enum.TryParse<ContentAreaRepository.ViewConfigurationTable.EntryType>(configType, out var configTypeEnumVal))
					{
						string configTypeTrSetting = configTypeEnumVal.GetDescription();
						if (!string.IsNullOrEmpty(configTypeTrSetting))
						{
							configTypeTr = configTypeTrSetting;
						}
					}
					outDs.PutValue(outDs.Count - 1, "OBJECT_TYPE", Tr.Translate(configTypeTr));

					// check configType
					string cfgCaption = configs.GetString(j, ContentAreaRepository.ViewConfigurationTable.PropNames.CaptionCol);
					string objCaption = "";
					string objName = configs.GetString(j, "OBJECT_NAME");
					// The object caption depends on the type: DataWorkbench reads Caption from the
					// XML in CONTENT, Dashboard uses OBJECT_CAPTION, and View looks up the view by
					// name. Any other type, or a view that is not found, leaves the caption empty.
					if (configType == AlfaViewEntry.Types.DataWorkbench.ToString())
					{
						string content = configs.GetString(j, "CONTENT");
						var dashDef = new AlfaCore.DataWorkbench.DataWorkbenchDef();
						XmlSerializableUtils.ReadXml(dashDef, content);
						objCaption = Tr.TranslateMM(dashDef.Caption);
					}
					else if (configType == AlfaViewEntry.Types.Dashboard.ToString())
					{
						objCaption = configs.GetString(j, "OBJECT_CAPTION");
						objCaption = Tr.TranslateMM(objCaption);
					}
					else if (configType == "View")
					{
						var viewDef = Cntx.ModelSource.ViewManager.Views.FindByName(objName);
						if(viewDef != null)
						{
							objCaption = Tr.TranslateMM(viewDef.Caption);
						}
					}
					// Caption "Sales" with name "SalesView" gives "Sales (SalesView)"; an empty
					// caption gives " (SalesView)".
					outDs.PutValue(outDs.Count - 1, "OBJECT_NAME", objCaption + " (" + objName + ")");
					// When a creator reference is present, the name written is that of
					// ModelSource.User.
					if (!AlfaReference.IsNullOrEmpty(configs.GetReference(j, ContentAreaRepository.ViewConfigurationTable.PropNames.CreatorCol)))
					{
						outDs.PutValue(outDs.Count - 1, "CREATOR", Cntx.ModelSource.User.Name);
					}
					
					outDs.PutValue(outDs.Count - 1, "CONFIG_NAME", cfgCaption);
					outDs.PutValue(outDs.Count - 1, "CONFIG_COMMENT", configs.GetString(j, ContentAreaRepository.ViewConfigurationTable.PropNames.DescriptionCol));
					// Tag keeps the raw object name and config caption with the row, apart from
					// the formatted display text.
					row.Tag = new Tuple<string,string>(objName, cfgCaption);
				}

				// Both cases use the same first-results message: the warning shows the cap of 300,
				// and the info message shows the actual row count.
				if(atMaxCount)
				{
                    anObject.CaptionBarType = CaptionBarType.Warning;
					anObject.CaptionBarString = string.Format(Tr.Translate(AlfaInfo.ALFA_DS_FIRST_RESULTS.GetDescription()), 300);
				}
				else
				{
                    anObject.CaptionBarType = CaptionBarType.Info;
					anObject.CaptionBarString = string.Format(Tr.Translate(AlfaInfo.ALFA_DS_FIRST_RESULTS.GetDescription()), outDs.Count);
				}

				anObject.DataSet = outDs;
				mainDS = outDs;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// bInit and userRef hold the user resolved by the first OnGetData call for this handler
		/// instance.
		/// </summary>
		private bool bInit = false;
		private AlfaDataSet mainDS = null;
		private AlfaReference userRef = AlfaReference.Empty;
	}
}
