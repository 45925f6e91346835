/*
 * Turns the findings data set of a data quality findings control into a client model with one
 * finding item per row. The base class first fills the common control properties, including the
 * model id that every item id is built from. Only then are the rows read, and the item list is
 * assigned even when it stays empty.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using MibeNor.Model.Response.DataQualityFindings;

namespace PrideRen.Model
{
    internal class DataQualityFindingsControlModelFactory : AlfaControlModelFactoryBase
    {
        public DataQualityFindingsControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        /// <summary>
        /// One item per row of the findings data set that DataQualityFindingsControlViewHandler
        /// sets (DataQualityRulesManager.FetchFindings): rule name, severity, background colour,
        /// description as text and the rule's resolution with its view; no data set gives no items.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new DataQualityFindingsControlModel();
            SetBaseControlProps(model, aControl);

            var items = new List<DataQualityFindingItemModel>();
            AlfaDataSet ds = aControl.DataSet;
            if (ds != null)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    // Each row's reference string is used twice. Appended to the control model id,
                    // it makes an item id that is unique within this control: model id "c1" and
                    // reference "R7" give "c1_R7". On its own, it becomes the id of the row's
                    // resolution.
                    string refStr = ds[i].Reference.ToString();
                    items.Add(new DataQualityFindingItemModel
                    {
                        Id = model.Id + "_" + refStr,
                        RuleName = ds.GetString(i, "DataQualityRule.Name"),
                        RuleSeverity = ds.GetString(i, "DataQualityRule.Severity"),
                        BgColor = ds.GetString(i, "BgColor"),
                        ContentText = ds.GetString(i, "DataQualityRule.Description"),
                        Resolution = new DataQualityFindingResolution
                        {
                            Id = refStr,
                            Caption = ds.GetString(i, "DataQualityRule.Resolution"),
                            ViewName = ds.GetString(i, "DataQualityRule.ResolutionView")
                        }
                    });
                }
            }
            model.Items = items;
            return model;
        }
    }
}
