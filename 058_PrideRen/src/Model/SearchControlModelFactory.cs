using AlfaCore;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class SearchControlModelFactory : AlfaControlModelFactoryBase
    {
        public SearchControlModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        /// <summary>
        /// A search box over the controls beside it in its parent (e.g. the help accordion next to the "Help" search
        /// control of HelpContextFactory): their ids become Params, as MastHeadModelFactory fills them for its search.
        /// </summary>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new SearchControlModel();
            SetBaseControlProps(model, aControl);
            model.Icon = "alfa alfa-icon-search";
            model.NoDataText = Tr.Translate("No data to display");
            if (aControl.Parent is AlfaControl parent && parent.Controls != null)
            {
                foreach (AlfaControl sibling in parent.Controls)
                {
                    if (sibling == aControl)
                        continue;
                    model.Params.Add(sibling.GetModelId());
                    if (sibling.Type == aControl.Type)
                        model.ContainsSearch = true;
                }
            }
            return model;
        }
    }
}
