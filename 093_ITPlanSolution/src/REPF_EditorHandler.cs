/*
 * Edits a report folder record by keeping an AlfaReportFolder object in step with the instance's
 * fields and serialising it into the CONTENT property. OnEnterView either finds the existing
 * folder in the report manager and locks its name, or builds a folder object for a new instance.
 * For a new instance whose UI behaviour value parses, it also pushes that behaviour to the listed
 * folders and their reports. OnExitView validates the name, rejects a duplicate name for new
 * instances, copies name, caption and description into the folder, writes its XML, and registers
 * metamodel translations when instance translation is not allowed. OnGetUIBehaviourTypeSet
 * supplies the Visible/NotVisible choice list, and because the folder field is shared, OnEnterView
 * has to run before OnExitView.
 */
using System;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
#pragma warning disable 1591.

namespace ITPlanSolution
{
        [AlfaClass("EditorHandler")]
        public class REPF_EditorHandler : ArtifactEditorHandler
        {
		#region Fields

		/// <summary>
		/// Folder object for the edited instance, set in OnEnterView; it is null for an existing
		/// instance that the report manager does not find.
		/// </summary>
		AlfaReportFolder folder;
		/// <summary>
		/// Receives a copy of folder at the end of OnEnterView.
		/// </summary>
		private AlfaReportFolder folderBkp = new AlfaReportFolder();

		/// <summary>
		/// Starts as Visible and is overwritten with the found folder's behaviour for existing
		/// instances; for new instances it stays Visible and decides whether propagation runs.
		/// </summary>
		AlfaUIReportBehaviourTypes initialUIBehavior = AlfaUIReportBehaviourTypes.Visible;

		#endregion

		#region Constructors

        public REPF_EditorHandler()
        {
        }
		#endregion

		#region User events

		[AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
				// Existing folders keep their name, because the NAME control is disabled once the
				// instance is not new.
				if (!Cntx.IsInstanceNew(aView.BaseReference))
				{
					folder = Cntx.ModelSource.ReportManager.ReportFolders.Find(aView.BaseReference);
                    if (folder != null)
                    {
                        this.initialUIBehavior = folder.AlfaUIBehaviour;
                    }
                    IAlfaControl aNameCtrl = aView.FindControlByProperty("NAME");
					if (aNameCtrl != null)
						aNameCtrl.Enabled = false;
				}
				else
				{
					folder = new AlfaReportFolder(aView.BaseReference);

					string valueUI = Cntx.GetStrValue(aView.BaseReference, "ALFAUIBEHAVIOUR");
					// Propagation happens only when the field's text differs from the initial
					// behaviour (Visible for a new instance) and also parses as an enum member; an
					// empty or unrecognised value skips it.
					if(initialUIBehavior.ToString()!= valueUI)
					if (Enum.TryParse(valueUI, out AlfaUIReportBehaviourTypes reportBehaviour))
					{
						var rootFolder = folder;
						if (rootFolder != null)
						{
							var allFolders = new AlfaReportFolderArray();
							// If the filled array contains the root folder, that entry is left out
							// of the folder update, while the report loop still runs for every
							// entry in the array.
							rootFolder.GetAllFolders(allFolders);
							//Asignar propiedad a las carpetas hijo.
							for (int i = 0; i < allFolders.Count; i++)
							{
								if (allFolders[i].Reference != rootFolder.Reference)
								{
									allFolders[i].AlfaUIBehaviour = reportBehaviour;
									// Each changed child is written into an instance fetched for
									// update, so the new behaviour reaches the instance data and
									// not only the in-memory folder object.
									AlfaInstance aInstance = Cntx.GetInstanceForUpdate(allFolders[i].Reference);
									allFolders[i].PutIntoInstance(aInstance);
								}
								//asignar propiedad a los reports hijo.
								for (int j = 0; j < allFolders[i].Reports.Count; j++)
								{
									AlfaReport report = allFolders[i].Reports[j];
									if(report != null)
									{
										report.AlfaUIBehaviour = reportBehaviour;
										AlfaInstance aInstance = Cntx.GetInstanceForUpdate(report.Reference);
										report.PutIntoInstance(aInstance);
									}
								}
							}
						}
					}
				}
				// Copy of the folder as it stood on entry, taken after any propagation.
				XmlSerializableUtils.CopyTo(folder, folderBkp);
			}
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }


		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes)
				return;

			try
			{
				string name = Cntx.GetStrValue(aView.BaseReference, "NAME");
				// The name is checked with a limit of 64 before anything is written, and a failure
				// is caught below as the view's error.
				MMDesignUtils.CheckName(name, false, 64);

				if (Cntx.IsInstanceNew(aView.BaseReference))
				{
					// For new folders only, an exact-name query on ALFA_REPORTFOLDER blocks
					// duplicates; GetSqlString is applied to the name before it goes into the
					// quoted literal.
					AlfaSql sql = new AlfaSql("ALFA_REPORTFOLDER", "");
					sql.Where = "NAME = '" + AlfaSql.GetSqlString(name) + "'";
					if (Cntx.GetDataSet(sql).Count > 0)
						throw new AlfaSolutionException(String.Format(SolTr.Translate("Folder already exists with name {0}"), name));
				}

				// The folder first takes the view's values; the translation block below may
				// replace caption and description.
				folder.Name = Cntx.GetStrValue(aView.BaseReference, "NAME");
				folder.CaptionRealValue = Cntx.GetStrValue(aView.BaseReference, "CAPTION");
				folder.Description = Cntx.GetStrValue(aView.BaseReference, "DESCRIPTION");
				// Translation
				int engineCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
				int masterCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.ConfigCulture;
				// When the base culture is neither 127 nor the configuration culture, caption and
				// description become their translations into the configuration culture. If no
				// defined translation exists they become empty strings, and a null value leaves
				// the earlier text in place.
				if (engineCulture != 127 && engineCulture != masterCulture)
				{
					AlfaValue aVal = Cntx.GetValue(aView.BaseReference, "CAPTION");
					if (aVal != null)
					{
						AlfaTrValue aTrValue = aVal.GetTranslation(masterCulture);
						if (aTrValue != null && aTrValue.Defined())
							folder.CaptionRealValue = aTrValue.Datum;
						else
							folder.CaptionRealValue = "";
					}
					aVal = Cntx.GetValue(aView.BaseReference, "DESCRIPTION");
					if (aVal != null)
					{
						AlfaTrValue aTrValue = aVal.GetTranslation(masterCulture);
						if (aTrValue != null && aTrValue.Defined())
							folder.Description = aTrValue.Datum;
						else
							folder.Description = "";
					}
				}

				// Serialised after every field update, so CONTENT holds the final caption and
				// description.
				string data = XmlSerializableUtils.WriteXml(folder);
				Cntx.PutValue(aView.BaseReference, "CONTENT", data);


                #region Translations

                AlfaClass aClass = Cntx.ModelSource.FindClassByName("ALFA_REPORTFOLDER");

                // Instance translation counts as allowed only if the class exists, enables
                // instance translation, has auto-translatable properties, and is neither hidden
                // nor protected; automated translation services must also be enabled, as checked
                // next.
                bool translationOfInstance = aClass != null && aClass.EnableInstanceTranslation && aClass.HasAutoTranslatableProperties &&
                                             aClass.Visibility != Visibility.Hidden &&
                                             aClass.Accessibility !=
                                             AlfaAccessibility.Protected; // Must not be hidden or protected
                if (translationOfInstance && !AlfaTranslationServicesManager.AutomatedTranslationsEnabled) // If automated translation services are disabled, instance translation is forbidden
                    translationOfInstance = false;

                if (!translationOfInstance) // If instances don't allow translation
                {
                    // Each default or instance-translation culture other than the configuration
                    // culture gets metamodel entries that map the folder's caption, then its
                    // description, to that culture's text. The plain value is used for the base
                    // culture and the stored translation for any other culture. A pair is written
                    // only when both texts are non-empty.
                    for (int i = 0; i < this.Cntx.ModelSource.MultiCultureManager.MMCultures.Count; i++)
                    {
                        AlfaMMCulture mmCulture = this.Cntx.ModelSource.MultiCultureManager.MMCultures[i];
                        if (mmCulture.IsDefault || mmCulture.IsInstTrans) // All default and instance culture translations
                        {
                            int culture = mmCulture.BaseCulture;
                            if (culture != masterCulture)
                            {
                                string strMsg = folder.CaptionRealValue;
                                string strTrans = "";
                                AlfaValue aVal = this.Cntx.GetValue(aView.BaseReference, "CAPTION");
                                if (aVal != null)
                                {
                                    if (culture == engineCulture)
                                    {
                                        if (aVal.Defined())
                                            strTrans = (string)aVal.Datum;
                                    }
                                    else
                                    {
                                        AlfaTrValue item = aVal.GetTranslation(culture);
                                        if (item != null && item.Defined())
                                            strTrans = item.Datum;
                                    }
                                }
                                if (!string.IsNullOrEmpty(strMsg) && !string.IsNullOrEmpty(strTrans))
                                    Tr.CreateOrUpdateMMTranslation(this.Cntx.ModelSource, strMsg, strTrans, culture,
                                        "METAMODEL", folder.Accessibility, masterCulture, true, false);

                                strMsg = folder.Description;
                                strTrans = "";
                                aVal = this.Cntx.GetValue(aView.BaseReference, "DESCRIPTION");
                                if (aVal != null)
                                {
                                    if (culture == engineCulture)
                                    {
                                        if (aVal.Defined())
                                            strTrans = (string)aVal.Datum;
                                    }
                                    else
                                    {
                                        AlfaTrValue item = aVal.GetTranslation(culture);
                                        if (item != null && item.Defined())
                                            strTrans = item.Datum;
                                    }
                                }
                                if (!string.IsNullOrEmpty(strMsg) && !string.IsNullOrEmpty(strTrans))
                                    Tr.CreateOrUpdateMMTranslation(this.Cntx.ModelSource, strMsg, strTrans, culture,
                                        "METAMODEL", folder.Accessibility, masterCulture, true, false);

                            }
                        }
                    }
                }
                #endregion




                // The base handler runs last, after CONTENT has been put.
                base.OnExitView(aView, bRes);
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Builds a two-row list whose stored values are the enum names Visible and NotVisible,
		/// each shown through Tr.TranslateMM of the utility's string. If the current
		/// ALFAUIBEHAVIOUR is one of those names, that row is selected. Otherwise the field is
		/// rewritten to Visible and row 0 is selected; for example, an empty field becomes
		/// "Visible".
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetUIBehaviourTypeSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet dsValues = new AlfaDataSet("Name", "Name");
				dsValues.AddEmptyRow();
				AlfaStrValue val = new AlfaStrValue(AlfaUIReportBehaviourTypes.Visible.ToString(), Tr.TranslateMM(AlfaUIReportBehaviourTypesUtils.ToString(AlfaUIReportBehaviourTypes.Visible)));
				dsValues.PutValue(dsValues.Count - 1, "Name", val);
				dsValues.AddEmptyRow();
				val = new AlfaStrValue(AlfaUIReportBehaviourTypes.NotVisible.ToString(), Tr.TranslateMM(AlfaUIReportBehaviourTypesUtils.ToString(AlfaUIReportBehaviourTypes.NotVisible)));
				dsValues.PutValue(dsValues.Count - 1, "Name", val);

				var strArray = new AlfaStrArray();
				strArray.Add(AlfaUIReportBehaviourTypes.Visible.ToString());
				strArray.Add(AlfaUIReportBehaviourTypes.NotVisible.ToString());

				string aValue = Cntx.GetStrValue(aView.BaseReference, "ALFAUIBEHAVIOUR");

				if (dsValues.Count > 0)
				{
					if (strArray.IndexOf(aValue) != -1)
					{
						dsValues.Select(aValue, true);
					}
					else
					{
						Cntx.PutValue(aView.BaseReference, "ALFAUIBEHAVIOUR", strArray[0]);
						dsValues.Select(0, true);
					}
				}
				else
					Cntx.ClearValue(aView.BaseReference, "ALFAUIBEHAVIOUR");

				aCtrl.DataSet = dsValues;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}
}
#pragma warning restore 1591.
