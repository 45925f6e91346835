/*
 * Registers the expand designer factory in the service collection as a single shared instance. The
 * configuration argument is not read.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis;
using MibeNor.Configuration;

namespace ZendeLin
{
	public class ZendeLinServicesBuilder : IExportedServicesBuilder
	{
		public void Build(IServiceCollection services, IConfiguration configuration)
		{
			services.AddSingleton<IExpandDesignerFactory>(sp => new ZendeLin.Expand.ExpandDesignerFactory()); 
		}
	}
}
