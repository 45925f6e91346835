/*
 * Builds the list of schemes offered by a view control. The control-data hook reads the view
 * context's earlier scheme choice and wanted types, and GetSchemes turns rows of ALFA_ADIF_SCHEME
 * into the control's data set. Rows are dropped when the loaded scheme definition is hidden or
 * visible but not executable, or when types are given and the row's TYPE is not among them. Each
 * kept row shows a translated caption for its NAME cell, comes back selected if it was chosen
 * before, and is sorted by that caption. The button-click hook does nothing.
 */
using System;
using System.Linq;
using System.Text;

using QuanoLix;
using ObdaLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using FlexCel.Core;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ADMIN_AdifJobsViewHandler : AlfaExecutable
    {
        public ADMIN_AdifJobsViewHandler()
            : base()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetUserSchemes(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference userRef = Cntx.GetCurrentUser().Reference;
                string prevSelectedSchemes = Cntx.GetStrValue(aView.ContextReference, "Schemes", false);
                string fileExtensions = Cntx.GetStrValue(aView.ContextReference, "Types", false);

                AlfaStrArray prevSelectedSchemesList = new AlfaStrArray(prevSelectedSchemes, "\r\n");
                AlfaStrArray selectedTypes = null;
                // Types is split on CRLF when it contains one and on commas otherwise, so "a,b"
                // and "a\r\nb" both give the entries A and B after upper-casing. Schemes is always
                // split on CRLF.
                if (fileExtensions.Contains("\r\n"))
                {
                    selectedTypes = new AlfaStrArray(fileExtensions.ToUpper(), "\r\n");
                }
                else
                {
                    selectedTypes = new AlfaStrArray(fileExtensions.ToUpper(), ",");
                }

                // A failure here or in GetSchemes is recorded on the view's error state instead of
                // propagating, and the control's data set is then not assigned.
                aCtrl.DataSet = GetSchemes(selectedTypes, prevSelectedSchemesList);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        public AlfaDataSet GetSchemes(AlfaStrArray selectedTypes, AlfaStrArray prevSelectedSchemes)
        {
            try
            {
                // Scheme definitions are loaded once and looked up by name per row; their
                // visibility and UI behaviour settings decide which table rows stay.
                ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(Cntx);

                AlfaSql aSql = new AlfaSql("ALFA_ADIF_SCHEME", "NAME,TYPE,CAPTION", "NAME");
                aSql.Distinct = true;
                AlfaDataSet P_Schemes = Cntx.GetDataSet(aSql);

                // Distinct applies to the whole NAME,TYPE,CAPTION tuple, so one name with two
                // types or captions can still come back twice; this keeps one row per NAME.
                P_Schemes = P_Schemes.RemoveDuplications("NAME");
                // NEW_CAPTION exists only to sort on the translated caption and is removed before
                // returning.
                P_Schemes.AddColumn("NEW_CAPTION", AlfaValueType.String, true);

                int index = 0;
                // The index advances only for kept rows; after RemoveRow the next row moves into
                // the same index, so continue examines it without skipping any.
                while(index < P_Schemes.Count)
                {
                    var name = P_Schemes.GetString(index, "NAME");
                    var sch = schemes.FindByName(name);

                    if(sch.Visibility == Visibility.Hidden || sch.AlfaUIBehaviour == AlfaUIBehaviourTypes.VisibleNotExecutable)
                    {
                        P_Schemes.RemoveRow(P_Schemes[index].Reference);
                        continue;
                    }

                    string caption = P_Schemes.GetString(index, "CAPTION");
                    // An empty caption falls back to the scheme name before translation.
                    if (string.IsNullOrEmpty(caption))
                        caption = name;
                    caption = Tr.TranslateMM(caption);

                    P_Schemes.PutValue(index, "NEW_CAPTION", caption);

                    var type = P_Schemes.GetString(index, "TYPE");

                    // The NAME cell keeps the scheme name as its value and carries the caption as
                    // its translated text.
                    P_Schemes[index].Values[P_Schemes.GetColIndex("NAME")].TranslatedDatum = caption;

                    // An empty type list keeps every type; example: with types {A}, a row of TYPE
                    // B is removed, while a row of TYPE A is kept and selected if its name was in
                    // the earlier choice.
                    if (selectedTypes.Count != 0 && !selectedTypes.Contains(P_Schemes.GetString(index, "TYPE")))
                    {
                        P_Schemes.RemoveRow(P_Schemes[index].Reference);
                        continue;
                    }
                    else if (prevSelectedSchemes.Contains(name))
                    {
                        P_Schemes[index].IsSelected = true;
                    }

                    index++;
                }
                P_Schemes.RemoveColumn("CAPTION");
                P_Schemes.RemoveColumn("TYPE");

                // Sorting runs after all removals, on the translated captions, and the later
                // column removals leave NAME as the only selected column.
                P_Schemes.SortByColumn("NEW_CAPTION");
                P_Schemes.RemoveColumn("NEW_CAPTION");

                return P_Schemes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Registered as the view's button-click handler but performs no action.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnButtonClick(AlfaView aView, AlfaControl aCtrl)
        {
        }


    }
}
