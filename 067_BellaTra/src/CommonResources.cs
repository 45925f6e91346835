/*
 * An empty class that has only a parameterless constructor and holds no data.
 */
namespace BellaTra
{
  public class CommonResources 
  {
    public CommonResources()
    {
    }
  }
}
