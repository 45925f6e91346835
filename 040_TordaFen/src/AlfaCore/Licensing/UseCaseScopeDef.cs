/*
 * Holds the use case list that ProductScopeManager deserializes from stored XML.
 */
using System.Collections.Generic;

namespace AlfaCore.Licensing
{

    public class UseCaseScopeDef
    {

        public List<UseCase> UseCases = new List<UseCase>();

    }
}
