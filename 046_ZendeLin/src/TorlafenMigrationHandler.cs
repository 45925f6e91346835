/*
 * Abstract base for migration script handlers registered as ScriptHandler "Migration". Subclasses
 * must implement two abstract methods, both bound to OnExecuteDesignScript. The two virtual update
 * hooks have empty defaults, so overriding them is optional.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("ScriptHandler", "Migration")]
    public abstract class AlfaMigrationHandler : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public abstract void ExecuteMigrationBeforeUpdateMM(AlfaMMDesignHelper aHelper);
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public abstract void ExecuteMigrationAfterUpdateMM(AlfaMMDesignHelper aHelper);
        public virtual void ExecuteUpdateMMStandard(AlfaMMUpdateInfo info, AlfaMMUpdateTracer tracer)
        {
        }
        public virtual void ExecuteUpateMMConfig(AlfaMMUpdateInfo info, AlfaMMUpdateTracer tracer)
        {
        }
    }
}
