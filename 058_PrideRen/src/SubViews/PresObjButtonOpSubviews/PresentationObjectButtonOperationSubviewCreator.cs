/*
 * Creates the subview for a button operation on a presentation object. The factory is resolved
 * from the service provider as a keyed service whose key is the ButtonOperation value. The
 * factory's Create then receives the presentation object. An operation with no registered factory
 * throws PrideRenException instead of producing a subview.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using QuanoLix;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.SubViews.PresObjButtonOpSubviews;

internal class PresentationObjectButtonOperationSubviewCreator
{
  private readonly IServiceProvider _serviceProvider;

  public PresentationObjectButtonOperationSubviewCreator(IServiceProvider serviceProvider)
    => _serviceProvider = serviceProvider;

  public SubView Create(AlfaPresentationObject presentationObject, ButtonOperation buttonOperation)
    => GetFactory(presentationObject, buttonOperation).Create(presentationObject);

  private IPresentationObjectButtonOperationSubviewFactory GetFactory(
    AlfaPresentationObject presentationObject, ButtonOperation buttonOperation)
  {
    var factory =
      _serviceProvider.GetKeyedService<IPresentationObjectButtonOperationSubviewFactory>(buttonOperation);

    // A missing keyed registration is reported as a PrideRenException rather than a null subview.
    if (factory == null)
    {
      ThrowButtonOperationNotDefined();
    }

    return factory;
  }
  
  /// <summary>
  /// DoesNotReturn lets flow analysis treat factory as non-null after the null check, so GetFactory
  /// returns a non-nullable factory.
  /// </summary>
  [DoesNotReturn]
  private void ThrowButtonOperationNotDefined()
    => throw new PrideRenException(
      $"The subview cannot be created: Button Operation not defined.");
}
