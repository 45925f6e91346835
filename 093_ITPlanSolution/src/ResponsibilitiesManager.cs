namespace ITPlanSolution
{
    using QuanoLix;
    using AlfaCore;

    public class ResponsibilitiesManager
    {
        // Returns array of persons that are debuty for any of the objects in anObjRefs. 
        public static AlfaRefArray GetAllObjectDeputyPersons(IAlfaContext aCntx, AlfaRefArray anObjRefs)
        {
            // An empty object list returns an empty array without querying.
            if (anObjRefs.Count == 0)
                return new AlfaRefArray();

            AlfaSql sql = new AlfaSql("Deputy", "Deputy", "");
            sql.Where = " Object CONTAINSOR " + anObjRefs.ToSqlString();
            AlfaRefArray res =  aCntx.GetDataSet(sql).GetColumnRefArray("Deputy");
            // A person deputising for several of the objects would otherwise appear once per
            // object.
            res.RemoveDuplications();
            return res;
        }

        // Replases one debuty person with another debuty person in all objects in anObjRefs
        public static void SubstituteDebuty(
            IAlfaContext aCntx, 
            AlfaReference anOldPersRef, 
            AlfaReference aNewPersRef, 
            AlfaRefArray anObjRefs)
        {
			// Replacing a person with the same person is skipped so the existing deputy is not
			// deleted and recreated.
			if(aNewPersRef.Equals(anOldPersRef))
				return;
			
            for (int i = 0; i < anObjRefs.Count; i++)
            {
                AlfaReference objRef = anObjRefs[i];

                AlfaReference debRef = GetObjectDebuty(aCntx, objRef, anOldPersRef);

                // Objects where the old person is not a deputy are left unchanged.
                if (!debRef.IsEmpty)
                {
                    // The old deputy is deleted before adding the new one; if the new person is
                    // already a deputy, the add does nothing and the old entry is still gone.
                    aCntx.DeleteInstance(debRef);
                    
                    AlfaUser user = aCntx.GetCurrentUser();
                    
                    // Without a current user the creator relation is set to an empty reference.
                    if(user == null)
                    	AddDebutyToObject(aCntx, aNewPersRef, objRef, AlfaReference.Empty);
                    else
						AddDebutyToObject(aCntx, aNewPersRef, objRef, user.Reference);
                }
            }
        }

        // returns reference to debuty instance for objRef, if there is at least one. Otherwise - AlfaReference.Empty
        public static AlfaReference GetObjectDebuty(IAlfaContext aCntx, AlfaReference anObjRef, AlfaReference aPersonRef)
        {
            AlfaSql sql = new AlfaSql("Deputy", "", "");
            sql.Where = "(AND Deputy CONTAINS '" + aPersonRef + "' Object CONTAINS '" + anObjRef + "')";
            AlfaDataSet ds = aCntx.GetDataSet(sql);

            if (ds == null || ds.Count == 0)
                return AlfaReference.Empty;

            // When several matching deputy entries exist, only the first returned row is used.
            return ds[0].Reference;
        }

        // Adds debuty instance to anObjRef - with aDepPersRef as a debuty and aCreatorRef as creator.
        // Returns reference to debuty instance if addition actually took place, otherwise - returns AlfaReference.Empty
        // if there already is such debuty object - nothing happens.
        public static AlfaReference AddDebutyToObject(
            IAlfaContext aCntx,
            AlfaReference aDepPersRef,
            AlfaReference anObjRef,
            AlfaReference aCreatorRef)
        {
            // Prevents a second deputy entry for the same person and object.
            if (!GetObjectDebuty(aCntx, anObjRef, aDepPersRef).IsEmpty)
                return AlfaReference.Empty;

            AlfaInstance debInst = aCntx.CreateInstance("Deputy");

            if (debInst == null)
                return AlfaReference.Empty;

            aCntx.AddRelation(debInst.Reference, "Object", anObjRef);
            aCntx.AddRelation(debInst.Reference, "Deputy", aDepPersRef);
            aCntx.AddRelation(debInst.Reference, "Creator", aCreatorRef);

            return debInst.Reference;
        }

        public static void CopyObjectDeputies(IAlfaContext aCntx, AlfaReference aFromObjRef, AlfaReference aToObjRef)
        {
            AlfaSql sql1 = new AlfaSql("Deputy", "");
            sql1.Where = "Object = " + aFromObjRef.ToSqlString();
            AlfaDataSet ds1 = aCntx.GetDataSet(sql1);

            if (!AlfaDataSet.IsNullOrEmpty(ds1))
            {
                // Instances are loaded and null ones dropped, since a row reference may not
                // resolve to an instance.
                AlfaInstRefArray rarr = new AlfaInstRefArray(ds1.GetRowsReferences());
                
                aCntx.ModelSource.GetInstances(rarr);
                rarr.RemoveNullInstances();

                for (int i = 0; i < rarr.Count; i++)
                {
                    AlfaInstance newInst = aCntx.CreateInstance("Deputy");
                    // Each deputy is copied in full and then pointed at the target object; no
                    // check is made for deputies the target already has.
                    aCntx.ModelSource.CopyInstance(rarr[i].Instance, newInst, "");
                    newInst.PutValue("Object", aToObjRef);
                }
            }
        }
    }
}
