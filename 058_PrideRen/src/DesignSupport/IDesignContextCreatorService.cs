/*
 * Takes an initial URL argument string and returns a string with design test flow arguments added.
 */
namespace PrideRen.DesignSupport
{
  public interface IDesignContextCreatorService
  {
    string AddDesignTestFlowUrlArgs(string initialUrlArgs);
  }
}
