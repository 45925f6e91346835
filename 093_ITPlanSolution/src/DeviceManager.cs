/*
 * Copies one device instance's state onto another: its artifact properties, several fixed groups
 * of device attributes, its life cycle and its evaluation indicators. When bNextVersion is true, a
 * next version string is worked out from the source first and written to the target only after the
 * attribute copies.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for DeviceManager.
	/// </summary>
	public class DeviceManager
	{
		#region Methods of Managements
		public static void CreateAsCopy(AlfaCore.IAlfaContext aCntx, AlfaCore.AlfaInstance fromInst, AlfaCore.AlfaInstance toInst, bool bNextVersion)
        {
            AlfaModelSource source = aCntx.ModelSource;
            string nextVers = "";
            if(bNextVersion)
            {
                // Worked out from the source instance. It stays empty when bNextVersion is false,
                // and then the copied Version is kept.
                nextVers = PrideRen.CommonUtil.CreateNextVersionString(aCntx, fromInst);
            }
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst, toInst, false);
            source.CopyInstance(fromInst, toInst, "Stereotype,Version,Category,Location,ShortName,ObjectState");
            source.CopyInstance(fromInst, toInst, "StartDate,EndDate,ICTObject,Project");
            source.CopyInstance(fromInst, toInst, "DeviceGroups,Networks");
			source.CopyInstance(fromInst, toInst, "IsPhysical,Cluster,SerialNumber,InternalType,SetQuantity,MainMemory");
            source.CopyInstance(fromInst, toInst, "NumberCPU,SharedMemory,ClockRate");
            // Otheriwse new instance have dump i.e.(#10[Device:19DE] version number
            if(bNextVersion)
            {
                // This has to follow the CopyInstance call above, because that call copies Version
                // from the source and would overwrite the new value.
                aCntx.PutValue((IAlfaInstance)toInst, "Version", nextVers);
            }

			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, toInst);

            //Copies life cycle
            ObjectLifeCycleManager.CopyLifeCycle(aCntx, fromInst.Reference, toInst.Reference);
            
            AlfaCore.EvaluationManager manager = new EvaluationManager(aCntx);
            manager.CopyIndicators(fromInst.Reference, toInst.Reference);
		}
		#endregion
	}
}
