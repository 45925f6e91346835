/*
 * Holds lazily built evaluation caches by string key, passing a ten-minute span to its expiring
 * base.
 */
using QuanoLix;

using System;

namespace AlfaCore.IndicatorsManagement;

public class
    EvaluationManagerInternalData : DictionaryWithExpiration<string, Lazy<EvaluationDataHash>>
{
    public EvaluationManagerInternalData() : base(TimeSpan.FromMinutes(10))
    {
    }
}
