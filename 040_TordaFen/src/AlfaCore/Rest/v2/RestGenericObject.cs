/*
 * Gives a named type for a dictionary mapping string keys to arbitrary object values.
 */
using System.Collections.Generic;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore.Rest.v2
{
  public class RestGenericObject : Dictionary<string, object>
  {
    public RestGenericObject()
    {
    } // CTOR
  } // Class RestGenericObject
} // Namespace AlfaCore.Rest.v2
