/*
 * Carries one subclass object's ID and name, its owner instances, and the reference assigned after
 * it is created or updated.
 */
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;

namespace ITPlanSolution
{
    public class ITPediaSubclassStatus
    {
        public string sObjID { get; set; }
        public string sObjName { get; set; }
        public List<AlfaInstance> lstOwnerReference { get; set; }
        public AlfaReference anObjRef { get; set; }
    }
}
