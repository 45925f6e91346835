/*
 * Holds, for one subclass, its class name, the import and repository columns for its ID and name,
 * and two spare string slots.
 */
namespace ITPlanSolution
{
    public class ITPediaSubClassInfo
    {
        public string sClassName { get; set; }

        public string colITPObjID { get; set; }
        public string colITPObjName { get; set; }
        public string colAlfaClassObjName { get; set; }
        public string colAlfaClassObjID { get; set; }

        public string ITPObjID_tmpval { get; set; }
        public string ITPObjName_tmpval { get; set; }


    }
}
