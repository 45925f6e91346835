/*
 * Adds two small extension methods. One exposes an AlfaDataSetRowArray as a typed sequence of rows
 * through Cast. The other treats a view scheme as local when its OwnerTag is an AlfaWizardStep or
 * an AlfaWorkflowStepTemplate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore
{
    public static class AlfaCoreClassesExtensions
    {
        public static IEnumerable<AlfaDataSetRow> Enumerate(this AlfaDataSetRowArray aSource) => aSource.Cast<AlfaDataSetRow>();

        /// <summary>
        /// Zjistí, zda je zadané view lokální
        /// </summary>
        /// <param name="aScheme"></param>
        /// <returns></returns>
        public static bool IsLocal(this QuanoLix.AlfaViewScheme aScheme) => aScheme.OwnerTag is QuanoLix.AlfaWizardStep || aScheme.OwnerTag is AlfaWorkflowStepTemplate;

    }
}
