/*
 * Abstract executable tagged with class type ScriptHandler and sub type WebInit, so
 * attribute-based lookup can find its subclasses, which implement InitWebApplication.
 */
using QuanoLix;
using AlfaCore;

namespace AlfaCore
{
    [AlfaClassAttribute("ScriptHandler","WebInit")]
	public abstract class AlfaWebApplicationHandler : AlfaExecutable
	{
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public abstract void InitWebApplication(AlfaModelSource mainMS);
	}
}
