/*
 * Declares a factory that returns a response model part, with a flag for including the skin.
 */
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
  public interface IApplicationPageModelFactory
  {
    ResponseModelPart Create(bool includeSkin);
  }
}
