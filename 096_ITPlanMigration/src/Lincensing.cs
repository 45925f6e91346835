/*
 * Registers a design-script handler whose only method, Method1, has an empty body and performs no
 * work.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ITPlan;
using System.Security.Cryptography;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class Lincensing : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void Method1(AlfaMMDesignHelper aHelper)
        {
        }
    }
}
