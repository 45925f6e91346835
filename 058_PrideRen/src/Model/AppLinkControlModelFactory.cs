/*
 * Gives link-control factories one routine that sets the common control properties and turns the
 * control's Source into a link.
 */
using QuanoLix;
using PrideRen.NextGen;
using MibeNor.Model.Response;
using Microsoft.Extensions.Logging;


namespace PrideRen.Model
{
    internal abstract class AppLinkControlModelFactory : AlfaControlModelFactoryBase
    {
        public AppLinkControlModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        protected void SetLinkControlProps(AppLinkControlModelBase aModel, AlfaControl aControl)
        {
            SetBaseControlProps(aModel, aControl);

            // An empty Source leaves Link unset; otherwise a redirect uses the parsed name as the
            // link, and any other view type gets an application link built from the model source.
            if (!string.IsNullOrEmpty(aControl.Source))
            {
                try
                {
                    AlfaViewType viewType;
                    string name;

                    (viewType, name) = AlfaObjectDef.ParseViewLink(aControl.Source);
                    if (viewType != AlfaViewType.Redirect)
                    {
                        aModel.Link = ApplicationLinkFactory.GetLink(pm.ModelSource, viewType, name);
                    }
                    else
                    {
                        aModel.Link = name;
                    }
                }
                catch (System.Exception ex)
                {
                    // A source that cannot be parsed or resolved is only logged as a warning; Link
                    // stays unset and rendering goes on.
                    LogHelper.WriteWarning(LogSubjects.Presentation, "Link source '" + aControl.Source + "' could not be resolved: " + ex.Message);
                }
            }
        }
    }
}
