using System;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.AutoSuggestLists
{
  /// <summary>
  /// Resolves a new AutoSuggestSearchList from the service provider on each Create; the list is
  /// registered as transient beside this factory in PresentationServicesBuilder.
  /// </summary>
  public class AutoSuggestSearchListFactory : IAutoSuggestSearchListFactory
  {
    private readonly IServiceProvider _serviceProvider;

    public AutoSuggestSearchListFactory(IServiceProvider serviceProvider)
    {
      _serviceProvider = serviceProvider;
    }

    public AutoSuggestSearchList Create()
    {
      return _serviceProvider.GetRequiredService<AutoSuggestSearchList>();
    }
  }
}
