using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Base for migration scripts. The two abstract hooks run before and after the model update;
    /// the two virtual hooks do nothing unless overridden.
    /// </summary>
    [TorlafenClass("ScriptHandler", "Migration")]
    public abstract class TorlafenMigrationHandler : TorlafenExecutable
    {
        [TorlafenMethod("ScriptHandler", "OnExecuteDesignScript")]
        public abstract void ExecuteMigrationBeforeUpdateMM(TorlafenMMDesignHelper aHelper);
        [TorlafenMethod("ScriptHandler", "OnExecuteDesignScript")]
        public abstract void ExecuteMigrationAfterUpdateMM(TorlafenMMDesignHelper aHelper);
        /// <summary>
        /// Optional hook for the standard model update step; does nothing by default.
        /// </summary>
        public virtual void ExecuteUpdateMMStandard(TorlafenMMUpdateInfo info, TorlafenMMUpdateTracer tracer)
        {
        }
        public virtual void ExecuteUpateMMConfig(TorlafenMMUpdateInfo info, TorlafenMMUpdateTracer tracer)
        {
        }
    }
}
