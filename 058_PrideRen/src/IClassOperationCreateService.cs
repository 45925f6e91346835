/*
 * Creates or updates the default class operations for the classes named in the given sequence.
 */
using System.Collections.Generic;

namespace PrideRen
{
            public interface IClassOperationCreateService
    {
        void CreateDefaultClassOperations(IEnumerable<string> classes);
        void UpdateDefaultClassOperations(IEnumerable<string> classes);
    }
}
