/*
 * Maps each designer type to a designer class. PresentationModelDesigner serves databases, meta
 * model and settings; ADIFDesigner serves exports, imports and ADIF; integrations, reports and
 * publication each get their own class; AdminDesigner serves security, configuration and package.
 * CreateViewDef builds a new designer and wraps it in the explorer-based view definition.
 */
namespace ZendeLin.Expand
{
  using AlfaCore;
  using PrideRen.Expand;
  using static AlfaCore.Design.ExpandModule;

  public class ExpandDesignerFactory: IExpandDesignerFactory
  {
    public ExpandDesignerFactory()
    {
    }

    /// <summary>
    /// Any type not listed in the switch leaves expandDesigner null, and an AlfaSystemException is
    /// thrown with a translated message.
    /// </summary>
    public static ExpandDesigner CreateDesigner(AlfaModelSource ms, 
                                AlfaCore.Design.ExpandModule.Designers designerType)
    {
      ExpandDesigner expandDesigner = null;
      switch (designerType)
      {
        case Designers.Databases:
          expandDesigner = new PresentationModelDesigner(ms, Designers.Databases);
          break;

        case Designers.MetaModel:
          expandDesigner = new PresentationModelDesigner(ms, Designers.MetaModel); ;
          break;

        case Designers.Settings:
          expandDesigner = new PresentationModelDesigner(ms, Designers.Settings); ;
          break;

        case Designers.Exports:
          expandDesigner = new ADIFDesigner(ms, Designers.Exports);
          break;

        case Designers.Imports:
          expandDesigner = new ADIFDesigner(ms, Designers.Imports);
          break;

        case Designers.ADIF:
          expandDesigner = new ADIFDesigner(ms, Designers.ADIF);
          break;

        case Designers.Integrations:
          expandDesigner = new IntegrationDesigner(ms, Designers.Integrations);
          break;
        case Designers.Reports:
          expandDesigner = new ReportDesigner(ms, Designers.Reports);
          break;

        case Designers.Publication:
          expandDesigner = new PublicationDesigner(ms, Designers.Publication);
          break;

        case Designers.Security:
          expandDesigner = new AdminDesigner(ms, Designers.Security);
          break;

        case Designers.Configuration:
          expandDesigner = new AdminDesigner(ms, Designers.Configuration);
          break;


        case Designers.Package:
          expandDesigner = new AdminDesigner(ms, Designers.Package);
          break;
      }

      if (expandDesigner == null)
      {
        throw new AlfaSystemException(Tr.Translate("Expand Designer is not implemented yet"));
      }
      return expandDesigner;
    }

    /// <summary>
    /// Each call creates a new designer instance for the returned view definition.
    /// </summary>
    public ExpandDesignerViewDef CreateViewDef(AlfaModelSource ms, 
                                AlfaCore.Design.ExpandModule.Designers designerType)
    { 
      ExpandDesigner designer = ExpandDesignerFactory.CreateDesigner(ms, designerType);
      return Designer_ExplorerBased_ViewHandler.CreateViewDef(ms, designer);
    }
  }
}
