using System;

using AlfaCore;
using PrideRen;
using QuanoLix;
using ObdaLix;

namespace ITPlanSolution
{
  /// <summary>
  /// Object Handler Class for the information flows data set.
  /// </summary>
  [AlfaClassAttribute("PresentationObjectHandler")]
  public class PLATCOM_InformationFlows : AlfaExecutable
  {
    /// <summary>
    /// Set by OnGetData and used by OnCreateInstance, so new flows link to the platform last
    /// loaded.
    /// </summary>
    private AlfaReference ownerRef = AlfaReference.Empty;

    public PLATCOM_InformationFlows() : base() { }
    /// <summary>
    /// This method returns the data about information flows associated with the specific platform.
    /// </summary>
    [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        AlfaReference owner = anObject.BaseReference;
        ownerRef = owner;
        string className = Cntx.GetClassName(owner);
        // For any other class, such as a component that holds a Platform reference, the flows
        // belong to the platform that is referenced.
        if (className != "StandardPlatform" && className != "SolutionStandardPlatform")
        {
          ownerRef = Cntx.GetRefValue(owner, "Platform");
          string ownerClass = Cntx.GetClassName(ownerRef);
        }
        // get the Data Set for IF using the instance of the class as an argument
        AlfaDataSet ds = PlatformManager.GetDataSet(Cntx, className, ownerRef);
        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    /// <summary>
    /// This method is used for creation of relationship between the information flow and the platform. 
    /// </summary>
    /// <param name="anObject"> Platform reference.</param>
    /// <param name="anInfo"> Object that represents specific information flow, which has a relationship with platform.</param>
    [AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
    public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // An empty ownerRef if OnGetData has not run or the owner has no Platform.
        Cntx.AddRelation(anInfo.Reference, "Platform", ownerRef);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }
  }
}
