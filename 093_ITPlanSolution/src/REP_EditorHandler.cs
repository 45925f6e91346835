/*
 * Drives the report editor view. OnEnterView loads or creates the AlfaReport kept in the report
 * field and fills the editor controls from it and from the instance properties. The three
 * OnGetControlData handlers fill the TYPE, ALFAUIBEHAVIOUR and STATE pick lists, and each writes
 * the first option back when the stored value is not in its list. OnExitView writes the edited
 * properties into that same report and serializes it into the CONTENT property, so the view must
 * have been entered first. When automated translation is not active for ALFA_REPORT, OnExitView
 * also records metamodel translations of caption, description and usage guideline for the other
 * cultures. Each handler body runs inside a try block that sends any exception to
 * aView.ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class REP_EditorHandler : ArtifactEditorHandler
	{
		/// <summary>
		/// Report being edited. OnEnterView sets it, either loaded from the report manager or built
		/// new, and OnExitView then updates and serializes it.
		/// </summary>
		private AlfaReport report;
		/// <summary>
		/// Receives a copy of the report's state at the end of OnEnterView, before any edits are
		/// applied.
		/// </summary>
		private AlfaReport reportBkp = new AlfaReport();

		public REP_EditorHandler()
			: base()
		{

		}

		/// <summary>
		/// Fills the Content control with the URL for Extern reports or with the QUERY text for
		/// every other type. For existing reports it disables NAME and TYPE so neither can be
		/// edited after creation.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				base.OnEnterView(aView);
				IAlfaControl ctrl = aView.FindControl("Content");
				string type = Cntx.GetStrValue(aView.BaseReference, "TYPE");
				if (ctrl != null && !string.IsNullOrEmpty(type))
				{
					// Enum.Parse throws when TYPE holds a name that AlfaReport.Types lacks. The
					// catch then records the error, and the rest of the method, including loading
					// the report, is skipped.
					if ((AlfaReport.Types)Enum.Parse(typeof(AlfaReport.Types), type) == AlfaReport.Types.Extern)
					{
						ctrl.Data = Cntx.GetStrValue(aView.BaseReference, "URL");
					}
					else
					{
						ctrl.Data = Cntx.GetStrValue(aView.BaseReference, "QUERY");
					}
                }

                // Existing instances load their stored report definition. New ones start from a
                // report built on the view's reference.
                if (!Cntx.IsInstanceNew(aView.BaseReference))
				{
                    report = Cntx.ModelSource.ReportManager.GetReport(aView.BaseReference);
                    ctrl = aView.FindControlByProperty("NAME");
                    if (ctrl != null)
                    {
                        ctrl.Enabled = false;
                    }
                    ctrl = aView.FindControlByProperty("TYPE");
                    if (ctrl != null)
                    {
                        ctrl.Enabled = false;
                    }
                }
				else
				{
					report = new AlfaReport(aView.BaseReference);
				}


                // The checkbox shows the report's admin-restriction flag as the strings True or
                // False and is enabled here. OnExitView only reads it back when it is found and
                // enabled.
                IAlfaControl ctrlAdminRestriction = aView.FindControl("RestrictToAdministrativeUserProfile");
                if (ctrlAdminRestriction != null)
                {
                    if (report.IsRestrictedToAdminProfiles)
                    {
                        ctrlAdminRestriction.Data = "True";
                    }
                    else
                    {
                        ctrlAdminRestriction.Data = "False";
                    }
                    ctrlAdminRestriction.Enabled = true;
                }

                // Taken last, after report is assigned, so the copy holds the report as it was
                // when the view opened.
                XmlSerializableUtils.CopyTo(report, reportBkp);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

		/// <summary>
		/// Fills the TYPE pick list. If the stored TYPE is not among the options, it is overwritten
		/// with the first option, Query, so the instance holds a value the list can show. An empty
		/// list clears TYPE instead.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetTypeSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray options = new AlfaStrArray();
                options.Add(AlfaReport.Types.Query.ToString());
                options.Add(AlfaReport.Types.Extern.ToString());
                options.Add(AlfaReport.Types.NativeSql.ToString());
                options.Add(AlfaReport.Types.Unknown.ToString());
                options.Add(AlfaReport.Types.Unknown.ToString());
                options.Add(AlfaReport.Types.Unknown.ToString());
                options.Add(AlfaReport.Types.Unknown.ToString());

                AlfaDataSet ds = Cntx.CreateStringDataSet(options, false, false);

                string value = Cntx.GetStrValue(aView.BaseReference, "TYPE");

                if (ds.Count > 0)
                {
                    if (options.IndexOf(value) != -1)
                    {
                        ds.Select(value);
                    }
                    else
                    {
                        Cntx.PutValue(aView.BaseReference, "TYPE", options[0]);
                        ds.Select(0);
                    }
                }
                else
                {
                    Cntx.ClearValue(aView.BaseReference, "TYPE");
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Builds the list by hand rather than with CreateStringDataSet so each row's key is the
		/// enum name while the shown text is the translated label. A stored ALFAUIBEHAVIOUR that is
		/// neither Visible nor Dialog, including an empty one, is replaced by Visible.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetUIBehaviourTypeSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = new AlfaDataSet("Name", "Name");

                ds.AddEmptyRow();
                AlfaStrValue sval = new AlfaStrValue(AlfaUIReportBehaviourTypes.Visible.ToString(), Tr.TranslateMM(AlfaUIReportBehaviourTypesUtils.ToString(AlfaUIReportBehaviourTypes.Visible)));
                ds.PutValue(ds.Count - 1, "Name", sval);

                ds.AddEmptyRow();
                sval = new AlfaStrValue(AlfaUIReportBehaviourTypes.Dialog.ToString(), Tr.TranslateMM(AlfaUIReportBehaviourTypesUtils.ToString(AlfaUIReportBehaviourTypes.Dialog)));
                ds.PutValue(ds.Count - 1, "Name", sval);

                // options mirrors the row keys in the same order, so IndexOf tells whether ds has
                // a row for the stored value, and options[0] matches row 0.
                AlfaStrArray options = new AlfaStrArray();
                options.Add(AlfaUIReportBehaviourTypes.Visible.ToString());
                options.Add(AlfaUIReportBehaviourTypes.Dialog.ToString());

                string value = Cntx.GetStrValue(aView.BaseReference, "ALFAUIBEHAVIOUR");

                if (ds.Count > 0)
                {
                    if (options.IndexOf(value) != -1)
                    {
                        ds.Select(value);
                    }
                    else
                    {
                        Cntx.PutValue(aView.BaseReference, "ALFAUIBEHAVIOUR", options[0]);
                        ds.Select(0);
                    }
                }
                else
                {
                    Cntx.ClearValue(aView.BaseReference, "ALFAUIBEHAVIOUR");
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Applies the same selection rule to STATE with Plan, Active and Retired, whose display
        /// texts are translated by TranslateMMDataSet. An unknown stored value is reset to Plan.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetStateSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray options = new AlfaStrArray();
                options.Add(AlfaReport.States.Plan.ToString());
                options.Add(AlfaReport.States.Active.ToString());
                options.Add(AlfaReport.States.Retired.ToString());

                AlfaDataSet ds = Cntx.CreateStringDataSet(options, false, false);
                CommonUtil.TranslateMMDataSet(ds);

                string value = Cntx.GetStrValue(aView.BaseReference, "STATE", false);

                if (ds.Count > 0)
                {
                    if (options.IndexOf(value) != -1)
                    {
                        ds.Select(value);
                    }
                    else
                    {
                        Cntx.PutValue(aView.BaseReference, "STATE", options[0]);
                        ds.Select(0);
                    }
                }
                else
                {
                    Cntx.ClearValue(aView.BaseReference, "STATE");
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Runs only when bRes is true. The name is validated, and for new reports checked for
        /// uniqueness, before base.OnExitView. A failing check therefore throws into the catch, and
        /// neither the base handling nor any report update happens.
        /// </summary>
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            try
            {
                string name = Cntx.GetStrValue(aView.BaseReference, "NAME");
                MMDesignUtils.CheckName(name, false, 64);

                if (Cntx.IsInstanceNew(aView.BaseReference))
                {
                    // Looks up ALFA_REPORT rows with the same NAME, and any match means the name
                    // is taken. Only new instances are checked, since OnEnterView disables the
                    // NAME control for existing ones.
                    AlfaSql sql = new AlfaSql("ALFA_REPORT", "");
                    sql.Where = "NAME = '" + AlfaSql.GetSqlString(name) + "'";
                    AlfaDataSet ds = Cntx.GetDataSet(sql);

                    if (ds.Count > 0)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Report already exists with name {0}"), name));
                    }
                }

                base.OnExitView(aView, bRes);

                // Plain values are copied first. When the default culture's base and config
                // cultures differ, the block below replaces caption, description and usage
                // guideline with their config-culture translations.
                report.Name = Cntx.GetStrValue(aView.BaseReference, "NAME");
                report.CaptionRealValue = Cntx.GetStrValue(aView.BaseReference, "CAPTION");
                report.Description = Cntx.GetStrValue(aView.BaseReference, "DESCRIPTION");
                report.UsageGuideline = Cntx.GetStrValue(aView.BaseReference, "USAGE_GUIDELINE");

                int bculture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                int cculture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.ConfigCulture;

                // Each replaced text becomes an empty string when the config culture has no
                // defined translation, rather than keeping the base value.
                if (bculture != 127 && bculture != cculture)
                {
                    AlfaValue val = Cntx.GetValue(aView.BaseReference, "CAPTION");
                    if (val != null)
                    {
                        AlfaTrValue trVal = val.GetTranslation(cculture);
                        if (trVal != null && trVal.Defined())
                        {
                            report.CaptionRealValue = trVal.Datum;
                        }
                        else
                        {
                            report.CaptionRealValue = "";
                        }
                    }

                    val = Cntx.GetValue(aView.BaseReference, "DESCRIPTION");
                    if (val != null)
                    {
                        AlfaTrValue trVal = val.GetTranslation(cculture);
                        if (trVal != null && trVal.Defined())
                        {
                            report.Description = trVal.Datum;
                        }
                        else
                        {
                            report.Description = "";
                        }
                    }

                    val = Cntx.GetValue(aView.BaseReference, "USAGE_GUIDELINE");
                    if (val != null)
                    {
                        AlfaTrValue trVal = val.GetTranslation(cculture);
                        if (trVal != null && trVal.Defined())
                        {
                            report.UsageGuideline = trVal.Datum;
                        }
                        else
                        {
                            report.UsageGuideline = "";
                        }
                    }
                }
                report.CheckRights = Cntx.GetBoolValue(aView.BaseReference, "CHECKRIGHTS");
                // Enum.Parse throws on a STATE or TYPE name the enum lacks. The exception reaches
                // the catch after earlier fields are already set on report but before CONTENT is
                // written, so the stored CONTENT stays as it was.
                report.State = (AlfaReport.States)Enum.Parse(typeof(AlfaReport.States), Cntx.GetStrValue(aView.BaseReference, "STATE", false));
                report.Type = (AlfaReport.Types)Enum.Parse(typeof(AlfaReport.Types), Cntx.GetStrValue(aView.BaseReference, "TYPE"));
                report.TechInfo.ChangeTechInfo();

                // The Content control holds either the URL or the query. The type parsed just
                // above decides which property receives it, matching how OnEnterView filled the
                // control.
                string content = aView.GetControlValue("Content", true);

                if (report.Type == AlfaReport.Types.Extern)
                {
                    Cntx.PutValue(aView.BaseReference, "URL", content);
                }
                else
                {
                    Cntx.PutValue(aView.BaseReference, "QUERY", content);
                }

                report.ApplicableForApi = Cntx.GetBoolValue(aView.BaseReference, "APPLICABLE_API");
                report.ApplicableForAlfaBot = Cntx.GetBoolValue(aView.BaseReference, "APPLICABLE_ALFABOT");

                AlfaUIReportBehaviourTypes reportBehaviour;

                // TryParse leaves AlfaUIBehaviour unchanged when the stored value is empty or not
                // a member of AlfaUIReportBehaviourTypes.
                if (Enum.TryParse(Cntx.GetStrValue(aView.BaseReference, "ALFAUIBEHAVIOUR"), out reportBehaviour))
                {
                    report.AlfaUIBehaviour = reportBehaviour;
                }

                IAlfaControl ctrl = aView.FindControl("RestrictToAdministrativeUserProfile");
                bool isRestrictedProfiles = false;
                // Only a found and enabled checkbox updates the flag. Otherwise
                // IsRestrictedToAdminProfiles keeps the value the report already had.
                if (ctrl != null && ctrl.Enabled)
                {
                    if (aView.GetControlValue("RestrictToAdministrativeUserProfile", true) == "True")
                    {
                        isRestrictedProfiles = true;
                    }

                    report.IsRestrictedToAdminProfiles = isRestrictedProfiles;
                }


                // Serialization must come after every report field is set, because changes made to
                // report after this line do not reach CONTENT.
                string x = XmlSerializableUtils.WriteXml(report);
                Cntx.PutValue(aView.BaseReference, "CONTENT", x);

                AlfaClass reportClass = Cntx.ModelSource.FindClassByName("ALFA_REPORT");
                // Automated translation counts as active only when ALFA_REPORT exists, enables
                // instance translation, has auto-translatable properties, is not Visible and is
                // not Private. The translation service must also be enabled.
                bool transEnabled = !(reportClass == null || !reportClass.EnableInstanceTranslation || !reportClass.HasAutoTranslatableProperties || reportClass.Visibility == Visibility.Visible || reportClass.Accessibility == AlfaAccessibility.Private);

                if (transEnabled && !AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
                {
                    transEnabled = false;
                }

                // Without automated translation, the entered translations are stored as metamodel
                // translations. This is done for each culture that is default or
                // instance-translated, other than the config culture, and pairs each field's
                // config-culture text on report with that culture's text.
                if (!transEnabled)
                {
                    for (int i = 0; i < Cntx.ModelSource.MultiCultureManager.MMCultures.Count; i++)
                    {
                        AlfaMMCulture curCulture = Cntx.ModelSource.MultiCultureManager.MMCultures[i];
                        if (!curCulture.IsDefault && !curCulture.IsInstTrans)
                        {
                            continue;
                        }

                        int curCult = curCulture.BaseCulture;
                        if (curCult == cculture)
                        {
                            continue;
                        }

                        string src = report.CaptionRealValue;
                        string dest = "";

                        AlfaValue val = Cntx.GetValue(aView.BaseReference, "CAPTION");
                        if (val != null)
                        {
                            // For the base culture the property's own value is the target text.
                            // Other cultures read their stored translation.
                            if (curCult == bculture)
                            {
                                if (val.Defined())
                                {
                                    dest = (string)val.Datum;
                                }
                            }
                            else
                            {
                                AlfaTrValue trVal = val.GetTranslation(curCult);
                                if (trVal != null && trVal.Defined())
                                {
                                    dest = trVal.Datum;
                                }
                            }
                        }

                        // An entry is created or updated only when both texts are non-empty, so a
                        // culture without a text, or an empty report field, adds nothing.
                        if (!string.IsNullOrEmpty(src) && !string.IsNullOrEmpty(dest))
                        {
                            Tr.CreateOrUpdateMMTranslation(Cntx.ModelSource, src, dest, curCult, "METAMODEL", report.Accessibility, cculture);
                        }

                        // Description and usage guideline follow the same source and target rule
                        // as the caption.
                        src = report.Description;
                        dest = "";
                        val = Cntx.GetValue(aView.BaseReference, "DESCRIPTION");
                        if (val != null)
                        {
                            if (curCult == bculture)
                            {
                                if (val.Defined())
                                {
                                    dest = (string)val.Datum;
                                }
                            }
                            else
                            {
                                AlfaTrValue trVal = val.GetTranslation(curCult);
                                if (trVal != null && trVal.Defined())
                                {
                                    dest = trVal.Datum;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(src) && !string.IsNullOrEmpty(dest))
                        {
                            Tr.CreateOrUpdateMMTranslation(Cntx.ModelSource, src, dest, curCult, "METAMODEL", report.Accessibility, cculture);
                        }

                        src = report.UsageGuideline;
                        dest = "";
                        val = Cntx.GetValue(aView.BaseReference, "USAGE_GUIDELINE");
                        if (val != null)
                        {
                            if (curCult == bculture)
                            {
                                if (val.Defined())
                                {
                                    dest = (string)val.Datum;
                                }
                            }
                            else
                            {
                                AlfaTrValue trVal = val.GetTranslation(curCult);
                                if (trVal != null && trVal.Defined())
                                {
                                    dest = trVal.Datum;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(src) && !string.IsNullOrEmpty(dest))
                        {
                            Tr.CreateOrUpdateMMTranslation(Cntx.ModelSource, src, dest, curCult, "METAMODEL", report.Accessibility, cculture);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
