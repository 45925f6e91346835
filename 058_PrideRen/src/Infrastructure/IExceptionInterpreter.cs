/*
 * Turns an exception, together with a user session id, into an error explanation model.
 */
using System;
using MibeNor.Model;

namespace PrideRen.Infrastructure
{
  public interface IExceptionInterpreter
  {
    ErrorExplanationModel InterpretError(Exception anException, string userSessionID);
  }
}
