/*
 * Script-handler class with no members, only its attribute and base class.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class RightsManager_Migration : AlfaExecutable
    {
    }
}
