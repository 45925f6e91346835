/*
 * Loads a skill request's display name and capacity type once, when the view opens, and hands them
 * to controls as they ask for data. OnEnterView fills the two string fields that
 * OnGetSkillRequestName and OnGetCapacityType read later. If the entry query fails or finds no
 * row, those controls get empty text or keep their data. The person image, by contrast, is fetched
 * again on every request.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class SKLR_ASC_EditorHandler : AlfaExecutable
  {
    #region Constructors and Destructors
    public SKLR_ASC_EditorHandler()
    {
    }
    #endregion

    private string aSkillRequestName = "";
    private string aSkillRequestCapacityType = "";

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        AlfaReference aSIRef = Cntx.GetRefValue(aView.BaseReference, "SkillRequest");

        // The left join still returns a row for a request that has no linked skill. Column 0 is
        // the request name, column 1 the skill name, and column 2 the request type.
        AlfaSql aSql = new AlfaSql("SkillRequest", "SkillRequest.Name,Skill.Name,SkillRequest.Type", "");
        aSql.Join = "LEFTJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
        aSql.Where = "SkillRequest.REFSTR = " + aSIRef.ToSqlString();
        AlfaDataSet aDS = Cntx.GetDataSet(aSql);
        if (!AlfaDataSet.IsNullOrEmpty(aDS))
        {
          aSkillRequestName = aDS[0].GetString(0, true);
          string aSkillName = aDS[0].GetString(1, true);
          // When the request has no name of its own, the linked skill's name is shown instead.
          if (string.IsNullOrEmpty(aSkillRequestName))
          {
            aSkillRequestName = aSkillName;
          }
          aSkillRequestCapacityType = aDS[0].GetString(2, true);
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetSkillRequestName(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        aCtrl.Data = aSkillRequestName;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetPersonImage(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference aPersonRef = Cntx.GetRefValue(aView.BaseReference, "Person");

        AlfaRefImage aRefImage = Cntx.ModelSource.GetRefImage(aPersonRef);
        aCtrl.Data = aRefImage.Image;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetCapacityType(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // The stored type code is mapped to display text through a hashtable that is built on each
        // call; an empty or unknown code leaves the control's data unchanged.
        System.Collections.Hashtable aHashTable = SkillRequest.CreateCapacityTypeHash(Cntx.ModelSource);
        if (aHashTable.ContainsKey(aSkillRequestCapacityType))
        {
          aCtrl.Data = aHashTable[aSkillRequestCapacityType] as string;
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
