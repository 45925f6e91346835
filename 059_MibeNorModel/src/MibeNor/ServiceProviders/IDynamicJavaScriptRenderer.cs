/*
 * Declares asynchronous rendering of a view path and model into a script string.
 */
using System.Threading.Tasks;

namespace MibeNor.ServiceProviders
{
	public interface IDynamicJavaScriptRenderer
	{
		Task<string> RenderScript(string viewPath, object model);
	}
}
