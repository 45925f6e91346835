/*
 * Manages ITPolicy artifacts and provides static helpers that copy a policy and link policies to
 * architecture objects through ITPolicyArch instances. Each linking helper first loads the
 * existing links of one Type. It then creates a link only for references not already present,
 * adding each new one to that loaded list so repeats within the input are skipped too.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClassAttribute("SolutionManagerHandler")]
    public class ITPolicyManager : SolutionStereotypeManager
    {
        public ITPolicyManager(IAlfaContext aCntx) : base(aCntx)
        {
            this.xmlObjectName = "ITPolicyManager";
            this.xmlObjectTag = "ITPolicyManager";
            baseClass = this.Cntx.FindClassByName("ITPolicy");
        }

        public override void Init()
        {
            base.Init();
            // baseClass is set again after base.Init, so after Init it is the ITPolicy class
            // whatever base.Init assigned.
            baseClass = this.Cntx.FindClassByName("ITPolicy");
        }

        /// <summary>
        /// This function shall be used to copy Policy attributes.
        /// </summary>
        /// <param name="aCntx">IAlfaContext</param>
        /// <param name="fromInst">Source policy inst</param>
        /// <param name="toInst">Target policy inst</param>
        public static void CreatePolicyAsCopy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
        {
            // Copies the general artifact properties first, then the listed policy attributes,
            // then applies the default release status to the copy.
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst, toInst, false);
            aCntx.ModelSource.CopyInstance(fromInst, toInst, "ShortName,ObjectState,StartDate,EndDate,NextReviewDate,ITPolicyGroups,LegislativeReference,Principle,ValueNode,LegalComment");
            ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, toInst);
        }

        /// <summary>
        /// This function shall be used to assign to one policy multiple architecture objects as "Affected by"
        /// </summary>
        /// <param name="aPolicyRef">Policy</param>
        /// <param name="refs">Architecture object</param>
        public static void AssignAffectedArchitecture(IAlfaContext aCntx, AlfaReference aPolicyRef, AlfaRefArray refs)
        {
            // Loads the objects already linked to this policy as 'Is Affected', so that only new
            // objects get a link.
            AlfaSql sql = new AlfaSql("ITPolicyArch", "Object");
            sql.Where = "(AND Type = 'Is Affected' Policy = '" + aPolicyRef + "')";
            AlfaRefArray refsCurrent = aCntx.GetDataSet(sql).GetColumnRefArray("Object");
            for (int i = 0; i < refs.Count; i++)
            {
                if (!refsCurrent.Contains(refs[i]))
                {
                    AlfaInstance inst = aCntx.CreateInstance("ITPolicyArch");
                    inst.PutValue("Policy", aPolicyRef);
                    inst.PutValue("Object", refs[i]);
                    inst.PutValue("Type", "Is Affected");
                    // Adding the reference here keeps a reference repeated in refs from creating a
                    // second link.
                    refsCurrent.Add(refs[i]);
                }
            }
        }

        /// <summary>
        /// This function shall be used tp assign to one policy multiple architecture objects as "Implemented by"
        /// </summary>
        public static void AssignImplementingArchitecture(IAlfaContext aCntx, AlfaReference aPolicyRef, AlfaRefArray refs)
        {
            AlfaSql sql = new AlfaSql("ITPolicyArch", "Object");
            // Same flow as AssignAffectedArchitecture, but checks and creates links of Type
            // 'Implements'.
            sql.Where = "(AND Type = 'Implements' Policy = '" + aPolicyRef + "')";
            AlfaRefArray refsCurrent = aCntx.GetDataSet(sql).GetColumnRefArray("Object");
            for (int i = 0; i < refs.Count; i++)
            {
                if (!refsCurrent.Contains(refs[i]))
                {
                    AlfaInstance inst = aCntx.CreateInstance("ITPolicyArch");
                    inst.PutValue("Policy", aPolicyRef);
                    inst.PutValue("Object", refs[i]);
                    inst.PutValue("Type", "Implements");
                    refsCurrent.Add(refs[i]);
                }
            }
        }

        /// <summary>
        /// Works in the opposite direction, linking many policies to one artifact with a
        /// caller-given Type. Returns the references of the newly created ITPolicyArch links, not
        /// of the policies, and the result is empty when every policy was already linked.
        /// </summary>
        public static AlfaRefArray AssignPolicies(IAlfaContext aCntx, AlfaReference anArtifactRef, string aType, AlfaRefArray refs)
        {
            AlfaSql sql = new AlfaSql("ITPolicyArch", "Policy");
            sql.Where = "(AND Type = '" + aType + "' Object = " + anArtifactRef.ToSqlString() + ")";
            AlfaRefArray refsCurrent = aCntx.GetDataSet(sql).GetColumnRefArray("Policy");
            AlfaRefArray refsAdded = new AlfaRefArray();

            for (int i = 0; i < refs.Count; i++)
            {
                if (!refsCurrent.Contains(refs[i]))
                {
                    AlfaInstance inst = aCntx.CreateInstance("ITPolicyArch");
                    inst.PutValue("Policy", refs[i]);
                    inst.PutValue("Object", anArtifactRef);
                    inst.PutValue("Type", aType);
                    refsCurrent.Add(refs[i]);
                    refsAdded.Add(inst.Reference);
                }
            }
            return refsAdded;
        }

    }
}
