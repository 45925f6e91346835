using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen.PresentationDataSet;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// This class is used for multilevel classification dataworkbenchs
    /// </summary>
    public class LevelDataWorkbench : AlfaDataWorkbench
    {
        private readonly AlfaDataWorkbench _rootDataWorkbench;
        public AlfaDataWorkbench GetRootDataWorkbench()
        {
            return _rootDataWorkbench;
        }

        public  bool HasChildLevel { get; set; }
        private IEnumerable<AlfaReference> _queryReferenceRange = System.Array.Empty<AlfaReference>();

        /// <summary>
        /// A child level takes its settings, initial settings and visible columns from the root
        /// grid through delegates, so it always reflects the root's current state rather than its
        /// own.
        /// </summary>
        public LevelDataWorkbench(AlfaModelSource aMS, DataWorkbenchDef aDef, bool bHasChildLevel, bool bEmbedded, 
            AlfaDataWorkbench rootDataWorkbench, string perspectiveName, IDatasetClientSideSettingsManager clientSideSettingsManager) :
            base(aMS, aDef, bEmbedded, perspectiveName ?? string.Empty, false, 
                (dwb) => clientSideSettingsManager, 
                () => rootDataWorkbench.Cnfg, 
                () => rootDataWorkbench.InitialCnfg, 
                () => rootDataWorkbench.GetVisibleColumnsByCurrentPerspective(aDef.ClassName))
        {
            HasChildLevel = bHasChildLevel;
            _rootDataWorkbench = rootDataWorkbench;
        }
        public override AlfaQueryPropArray GetVisibleColumnsByPerspective(DataWorkbenchPerspectiveDef perspective, string aClassStName = null)
        {
            // The perspective is resolved by the root grid, keyed on this level's class name, so
            // the passed class name is ignored.
            return _rootDataWorkbench.GetVisibleColumnsByPerspective(perspective, this.Def.ClassName);
        }

        public override void LoadDataWorkbenchConfig()
        {
            //not loaded for child levels
        }

        /// <summary>
        /// The range is read only when the query is built, so it must be set before data is loaded
        /// to take effect.
        /// </summary>
        public void SetQueryReferenceRange(IEnumerable<AlfaReference> refRange)
        {
            _queryReferenceRange = refRange;
        }

        protected override string GetDataQuery()
        {
            //This quite probably does NOT properly/enough supports multiple accesses at a time from different views to the same single instance of this class
            List<string> inExpressions = this.MS.DB.GetSizeAwareInExpressions(_queryReferenceRange).ToList();

            // Each size-aware IN expression yields one copy of the query, and the copies are
            // combined with UNION ALL so every chunk of the chosen references is covered; with no
            // references set, @BASES is replaced by an empty string.
            string sql = inExpressions.Count == 0
                ? Def.Query.Replace("@BASES", string.Empty)
                : string.Join(" UNION ALL ", inExpressions.Select(e => Def.Query.Replace("@BASES", e)));
            return sql;
        }
    }
}
