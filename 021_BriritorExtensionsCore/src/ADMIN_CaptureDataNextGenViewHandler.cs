/*
 * Declares a view-handler class under the ViewHandler attribute that adds no members of its own.
 */
using QuanoLix;
using PrideRen;
using AlfaCore;
using Briritor.Extensions.Helpers;
using ZendeLin;
using ITPlan;


namespace Briritor.Extensions.Core
{
    [AlfaClass("ViewHandler")]
    public class ADMIN_CaptureDataNextGenViewHandler : AlfaExecutable
    {

    }
}
