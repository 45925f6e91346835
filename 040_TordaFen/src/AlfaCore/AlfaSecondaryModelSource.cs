/*
 * Builds a second model source from a main one for running a query again. It shares the main
 * source's source manager unless the base class has set its own, and copies the mandate state and
 * both cultures.
 */
using QuanoLix;
using System.Collections.Concurrent;
using System.Data.Common;
using AlfaCore.Infrastructure;

namespace AlfaCore
{
   /// <summary>
   /// Aux class for multi-execution of query (instance)
   /// </summary>
   public class AlfaSecondaryModelSource : AlfaModelSource
   {
      protected AlfaModelSourceManager _sharedSourceManager;

      public override AlfaModelSourceManager SourceManager
      {
         get
         {
            // A manager set in the base class takes precedence; otherwise the main source's
            // manager is used.
            if (_sourceManager != null)
               return _sourceManager;
            return _sharedSourceManager;
         }
      }

      public AlfaSecondaryModelSource(AlfaModelSource aMainSource)
         : base(aMainSource)
      {
         _sharedSourceManager = aMainSource.SourceManager;
         SourceManager.mandateManager.InitFromMainSource(aMainSource.MandateManager);
         SetMMCulture(aMainSource.MMCulture);
         SetDataCulture(aMainSource.DataCulture);
      }
   }
}
