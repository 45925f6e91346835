/*
 * Adds a name and an ID to EnterpriseObject and loads both from the stored instance, but writes
 * back only the name; the public properties are handled after these fields in both directions.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public abstract class Artifact : EnterpriseObject
    {
        private string name = "";
        private string id = "";

        public Artifact()
        {
        }

        public Artifact(AlfaReference aReference)
        {
            reference = aReference;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public override void GetFromInstance(IAlfaContext aCntx)
        {
            name = aCntx.GetStrValue(Reference, "Name");
            id = aCntx.GetStrValue(Reference, "ID");
            GetPublicPropertiesFromInstance(aCntx);
        }

        public override void PutIntoInstance(IAlfaContext aCntx, AlfaInstance anInst)
        {
            // The reference is taken from anInst before writing, so Name is written to that
            // instance.
            reference = anInst.Reference;
            aCntx.PutValue(Reference, "Name", name);
            PutPublicPropertiesIntoInstance(aCntx);
        }
    }
}
