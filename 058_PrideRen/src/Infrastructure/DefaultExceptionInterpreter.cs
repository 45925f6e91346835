using System;
using MibeNor.Model;

namespace PrideRen.Infrastructure
{
  /// <summary>
  /// Turns an exception into the explanation shown on the error page. Inferred from
  /// ErrorExplanationModel and the fallback in ExceptionVisualizationHelper: the innermost message
  /// is shown, the stack trace is split into lines, and the user goes back to the start page.
  /// </summary>
  public class DefaultExceptionInterpreter : IExceptionInterpreter
  {
    public ErrorExplanationModel InterpretError(Exception anException, string userSessionID)
    {
      if (anException == null)
      {
        return null;
      }
      Exception inner = anException;
      while (inner.InnerException != null && (inner is AggregateException || inner is System.Reflection.TargetInvocationException))
      {
        inner = inner.InnerException;
      }
      return new ErrorExplanationModel()
      {
        ErrorMessage = inner.Message,
        StackTrace = (inner.StackTrace ?? string.Empty).Split(new[] { Environment.NewLine }, StringSplitOptions.None),
        Reaction = string.IsNullOrEmpty(userSessionID) ? ErrorExplanationModel.ReactionOnError.GoToStartPage : ErrorExplanationModel.ReactionOnError.ReturnToCurrentPage,
        ShowLastAction = true,
        LastActionPrompt = "Last Action:"
      };
    }
  }
}
