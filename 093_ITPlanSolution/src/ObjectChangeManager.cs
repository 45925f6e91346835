/*
 * Static helpers that create change records of a given class for a source object and query them. A
 * change takes its name from the source object and links the source, affected and successor
 * objects. A sub-change copies the name, type, source link and affected link from an existing
 * change, which is then set inactive. The query methods filter changes of the class by source
 * object and status.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class ObjectChangeManager
	{
		/// <summary>
		/// Same as the full overload, with an empty successor reference.
		/// </summary>
		public static AlfaReference CreateObjectChange(IAlfaContext aCntx, string aChangeClassName, AlfaReference aSourceOrga, AlfaReference anAffectedOrga, string aChangeType, string aChangeSubType)
		{
			return CreateObjectChange(aCntx, aChangeClassName, aSourceOrga, anAffectedOrga, AlfaReference.Empty, aChangeType, aChangeSubType);
		}
		public static AlfaReference CreateObjectChange(IAlfaContext aCntx, string aChangeClassName, AlfaReference aSourceObj, AlfaReference anAffectedObj, AlfaReference aSuccObj, string aChangeType, string aChangeSubType)
		{
			AlfaInstance change = aCntx.CreateInstance(aChangeClassName);
			
			// add relations and name instance
			aCntx.AddRelation(change.Reference, "SourceObject", aSourceObj);

			change.PutValue("Name", aCntx.GetStrValue(aSourceObj, "Name"));
			change.PutValue("ChangeType", aChangeType);
			// A sub-type makes the change run once. Without one it runs multiple times and no
			// sub-type is stored.
			if(aChangeSubType != "")
			{
				change.PutValue("ChangeSubType", aChangeSubType);
				change.PutValue("ExecutionMode", "once");
			}
			else
				change.PutValue("ExecutionMode", "multiple");

			aCntx.AddRelation(change.Reference, "AffectedObject", anAffectedObj);
			aCntx.AddRelation(change.Reference, "SuccessorObject", aSuccObj);

			return change.Reference;
		}

		/// <summary>
		/// Returns all changes whose source object matches, whatever their status.
		/// </summary>
		public static AlfaDataSet GetChangesDS(IAlfaContext aCntx, string aChangeClassName, AlfaReference anObjRef)
		{
			AlfaSql sql = new AlfaSql(aChangeClassName, "Status,ChangeType, ChangeSubType");
			sql.Where = " SourceObject contains '" + anObjRef.ToString() + "'";
			return aCntx.GetDataSet(sql);
		}
		public static AlfaDataSet GetNonCompletedChangesDS(IAlfaContext aCntx, string aChageClassName, AlfaReference anObjRef)
		{
			AlfaSql sql = new AlfaSql(aChageClassName, "Status,ChangeType, ChangeSubType");
			// The filter uses prefix form: AND applies to the two conditions that follow it.
			sql.Where = "( AND Status not like 'Completed' SourceObject contains '" + anObjRef.ToString() + "' )";
			return aCntx.GetDataSet(sql);
		}
		public static AlfaDataSet GetActiveChangesDS(IAlfaContext aCntx, string aChangeClassName, AlfaReference anObjRef)
		{
			AlfaSql sql = new AlfaSql(aChangeClassName, "Status,ChangeType,ChangeSubType");
			sql.Where = "( AND Status like 'Active' SourceObject contains '" + anObjRef.ToString() + "' )";
			return aCntx.GetDataSet(sql);
		}
		/// <summary>
		/// Returns the last row in the data set's order, or an empty reference when no active
		/// change exists.
		/// </summary>
		public static AlfaReference GetLastActiveChange	(IAlfaContext aCntx, string aChangeClassName, AlfaReference anObjRef)
		{
			AlfaSql sql = new AlfaSql(aChangeClassName, "ChangeType");
			sql.Where = "( AND Status like 'Active' SourceObject contains '" + anObjRef.ToString() + "' )";
			AlfaDataSet changeDS = aCntx.GetDataSet(sql);

			if(changeDS.Count > 0)
				return changeDS[changeDS.Count-1].Reference;
			return AlfaReference.Empty;
		}
		public static AlfaReference GetLastNonCompletedChange(IAlfaContext aCntx, string aChangeclassName, AlfaReference anOrgaRef)
		{
			AlfaSql sql = new AlfaSql(aChangeclassName, "ChangeType");
			sql.Where = "( AND Status not like 'Completed' SourceObject contains '" + anOrgaRef.ToString() + "' )";
			AlfaDataSet changeDS = aCntx.GetDataSet(sql);

			if(changeDS.Count > 0)
				return changeDS[changeDS.Count-1].Reference;
			return AlfaReference.Empty;
		}

		/// <summary>
		/// The successor link is not copied, and the sub-change always runs once. The original
		/// change's status is set to inactive, and the new sub-change is linked to it as
		/// ParentChange.
		/// </summary>
		public static AlfaReference CreateChangeSubChange(IAlfaContext aCntx, string aChangeClassName, AlfaReference aChangeRef, string aChangeSubType)
		{
			AlfaInstance subChange = aCntx.CreateInstance(aChangeClassName);
				   subChange.PutValue("Name", aCntx.GetStrValue(aChangeRef, "Name"));
				   subChange.PutValue("ChangeType", aCntx.GetStrValue(aChangeRef, "ChangeType"));
				   subChange.PutValue("ChangeSubType", aChangeSubType);

			// copy relations from change
			AlfaReference sourceRef = aCntx.GetRefValue(aChangeRef, "SourceObject");
			aCntx.AddRelation(subChange.Reference, "SourceObject", sourceRef);

			AlfaReference affectedRef = aCntx.GetRefValue(aChangeRef, "AffectedObject");
			aCntx.AddRelation(subChange.Reference, "AffectedObject", affectedRef);

			subChange.PutValue("ExecutionMode", "once");

			aCntx.PutValue(aChangeRef, "Status", "inactive");
			
			aCntx.AddRelation(subChange.Reference, "ParentChange", aChangeRef);
			
			return subChange.Reference;
		}
	}
}
