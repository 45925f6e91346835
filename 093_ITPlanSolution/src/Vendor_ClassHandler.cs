/*
 * Standard class handler for Vendor that exposes the CreateVendor operation name as a constant.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass(AlfaSolution.CLASS_HANDLER)]
    public class Vendor_ClassHandler : ClassHandler_Standard
    { 
        public const string CLSOPER_CREATE = "CreateVendor";
        public Vendor_ClassHandler()
        {
        }
    }
}
