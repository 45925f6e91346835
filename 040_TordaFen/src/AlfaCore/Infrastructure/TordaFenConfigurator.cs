/*
 * Registers the core services with the dependency container. Process-wide state such as the
 * application ID, alias provider and runtime path cache is registered as singletons, user-session
 * services as scoped, and stateful helpers as transient.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.Infrastructure.WidspreadChanges;
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.ClassModel;
using AlfaCore.IndicatorsManagement;

namespace AlfaCore.Infrastructure
{
	public class AlfaCoreConfigurator : MibeNor.Configuration.IExportedServicesBuilder
	{
		public void Build(IServiceCollection services, IConfiguration configuration)
		{
			services.AddSingleton<IApplicationUniqueIDProvider, DefaultApplicationUniqueIDProvider>();
			services.AddSingleton<IAlfaMSAliasProvider, FileStorageAlfaMSAliasProvider>();
		
			services.AddSingleton<IRuntimePathManager, DefaultRuntimePathManager>();

			// Scoped because it captures the scoped user-session accessor; as a singleton it would
			// keep the first session's accessor.
			services.AddScoped<IGeneralQueryExecutorFactory, DefaultGeneralQueryExecutorFactory>();
			services.AddScoped<IUserSessionModelSourceAccessor, DefaultUserSessionModelSourceAccessor>();

			services.AddSingleton<EvaluationManagerInternalData>();
			services.AddSingleton<IWidespreadChangesCollection, DefaultWidespreadChangesCollection>();

			// known no-state singletons
			services.AddSingleton(AlfaDataSetRowAccessorCompilerWrapper.Instance);
			services.AddTransient<DataLoadingOptionsProcessor>();
			services.AddTransient<DataShapingHelper>();
			services.AddTransient<IAssociatedQueryPropertiesFactory, AssociatedQueryPropertiesFactory>();

			// several variants of stateful services, make them transient by default
			services.AddTransient<EvaluationManager>();
		}

	}
}
