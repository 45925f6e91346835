/*
 * Runs the editor view for a full-text search utility job schedule. On entry it hides the
 * recurrence controls and loads the stored schedule for an existing or named instance.
 * Control-data handlers fill the search group and language lists and, when editing, preselect the
 * values stored as scheme parameters. On exit it requires the FullTextSearchUtil scheme, builds a
 * schedule whose parameters hold the chosen search group and language LCID, saves it, cancels old
 * schedules when editing and registers the next run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor;
using Briritor.Extensions.Helpers;
using PrideRen;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClassAttribute("EditorHandler")]
    public class ALFA_FullTextSearchUtil_JS_Editor : JSArtifactEditorHandler
    {
        private bool isEdit = false;
        private GaldaTochedule exJS;

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            JSUtility.ShowDailyControls(aView, false);
            JSUtility.ShowWeeklyControls(aView, false);
            JSUtility.ShowMonthlyControls(aView, false);

            string name = Cntx.GetStrValue(aView.BaseReference, "Name");
            // A new instance with a non-blank Name is treated as an edit as well.
            isEdit = !Cntx.IsInstanceNew(aView.BaseReference) || !string.IsNullOrWhiteSpace(name);
            if (isEdit)
            {
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                pexJS = exJS;
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetSearchGroupNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            var selectedValue = aCtrl.DataSet.GetSelectedValue(0);
            string userProfileName = Cntx.GetCurrentUserProfileName();
            // The Admin profile is passed to the search group lookup as an empty profile name.
            if (userProfileName == "Admin")
            {
                userProfileName = "";
            }

            //Bind all SearchGroups to the clbSearchGroup control if the control is empty
            if (aCtrl.DataSet.Count == 0)
            {
                AlfaStrArray sqlSearchGroupNames = new AlfaStrArray();
                sqlSearchGroupNames = Cntx.ModelSource.SearchManager.GetSearchGroupNamesByType("Sql", userProfileName);
                aCtrl.DataSet = sqlSearchGroupNames.GetStringDataSetWithMMTr(true);        
            }

            if (isEdit)
            {
                // An empty REFSTR means no schedule is stored, so nothing is preselected.
                var js = JSUtility.GetJobScheduleBasic(Cntx, aView.BaseReference);
                if (AlfaReference.IsNullOrEmpty(js.REFSTR))
                {
                    return;
                }

                // Looks up @SearchGroupName case-insensitively; when it is missing, null is passed
                // to Select.
                string? searchGroupName = js.Arguments?.SchemeParameters?.FirstOrDefault(s => s.Name.Equals("@SearchGroupName", StringComparison.OrdinalIgnoreCase))?.Value;
                aCtrl.DataSet.Select(searchGroupName);
            }

        }

        [AlfaMethodAttribute("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                JSUtility.InitializeOnEdit(aView, exJS!);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public virtual void OnGetLanguage(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The culture list is built only when the control is still empty, so later refreshes
            // keep the existing rows.
            if (aCtrl.DataSet.Count == 0)
            {
                AlfaDataSet ds = Cntx.CreateStringDataSet(Cntx.GetAllCultureUIDisplayNames(), true, true);
                aCtrl.DataSet = ds;
            }

            if (isEdit)
            {
                var js = JSUtility.GetJobScheduleBasic(Cntx, aView.BaseReference);
                if (AlfaReference.IsNullOrEmpty(js.REFSTR))
                {
                    return;
                }

                // The language is stored as an LCID string. For example, "1033" is parsed into a
                // CultureInfo and turned into its UI display name, which matches the list entries.
                // A non-numeric value makes Int32.Parse throw.
                string? language = js.Arguments?.SchemeParameters?.FirstOrDefault(s => s.Name.Equals("@Language", StringComparison.OrdinalIgnoreCase))?.Value;
                if (!string.IsNullOrWhiteSpace(language))
                {
                    var text = AlfaMMExtensions.GetCultureInfoUIDisplayName(new CultureInfo(Int32.Parse(language)));
                    aCtrl.DataSet.Select(text);
                }                
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);
            AlfaControl clbSearchGroup = (AlfaControl)aView.FindControl("clbSearchGroup");
            AlfaControl cbLanguage = (AlfaControl)aView.FindControl("cbLanguage");

            ADIF_Scheme? adifScheme = JSDBQuery.GetADIFScheme(Cntx, "FullTextSearchUtil");
            if (adifScheme is null)
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoScheme));
            }

            JSUtility.ValidateInput(Cntx, aView);

            List<SchemeParameter> schemeParams = new List<SchemeParameter>();
            // The search group is always added as a parameter, even if blank, while the language
            // is added only when one is selected.
            string searchGroupName = clbSearchGroup.DataSet!.GetSelectedValue(0,false);
            string language = cbLanguage.DataSet!.GetSelectedValue(0,false);
            string? languageValue = null;
            if (!string.IsNullOrWhiteSpace(language))
            {
                // Turns the chosen display name back into an LCID string, the reverse of the
                // lookup in OnGetLanguage.
                languageValue = Cntx.GetCultureInfo(language).LCID.ToString();
            }
            schemeParams.Add(new SchemeParameter() { Name = "@SearchGroupName", TypeString = AlfaValueType.MLString.ToString(), Type = AlfaValueType.MLString, Value = searchGroupName });
            if(languageValue != null) 
                schemeParams.Add(new SchemeParameter() { Name = "@Language", TypeString = AlfaValueType.MLString.ToString(), Type = AlfaValueType.MLString, Value = languageValue });

            // The scheme name comes from the looked-up scheme, not from the view.
            GaldaTochedule js = new GaldaTochedule()
            {
                Name = Cntx.GetStrValue(aView.BaseReference, "Name"),
                RecurrencePattern = JSUtility.GetRecurrencePattern(Cntx, aView),
                ADIF_SCHEME_NAME = adifScheme.Name,
                REFSTR = aView.BaseReference,
                Arguments = { ArgumentType = ArgumentTypes.FullTextSearchUtil }
            };

            if (schemeParams.Count > 0)
                js.Arguments.SchemeParameters = schemeParams;

            // Saves in this order: common values, dependencies, completion jobs, cancellation of
            // existing schedules when editing, and last the next-run registration.
            JSUtility.UpdateCommonValues(Cntx, aView.BaseReference, js);
            JSUtility.UpdateJobDependency(Cntx, aView);
            JSUtility.UpdateOnCompletionJobs(Cntx, aView);
            if (isEdit)
            {
                JSUtility.CancelAllSchedule(Cntx, aView.BaseReference);
            }

            JSUtility.UpdateNextRunAndRegisterWakeUp(Cntx, aView.BaseReference, js);
        }
    }
}
