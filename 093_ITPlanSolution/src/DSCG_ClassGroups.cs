/*
 * Handles a class-group list and the creation of its entries. On data load, each row's ClassName
 * is replaced in place by a caption from DiscussionGroupManager. On creation, the base creates the
 * instance, and the group settings of the object behind the view's base reference are then copied
 * onto it.
 */
#region

using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

#endregion

namespace ITPlanSolution
{
  [AlfaClass(AlfaClassNames.PresentationObjectHandler)]
  public class DSCG_ClassGroups : ObjectRelationDataSet
  {
    //-----------------------------------------------------------------

    public DSCG_ClassGroups()
    {

    }


    //------------------------------------------------------------------------------
    #region methods

    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      // The base loads the rows first, and the captions are applied afterwards.
      base.OnGetData(anObject);

      try
      {
        if (anObject.DataSet == null)
          return;

        // GetColIndex returns -1 when the view has no ClassName column, and then there is nothing
        // to translate.
        if (anObject.DataSet.GetColIndex("ClassName") == -1)
          return;

        DiscussionGroupManager discMngr = new DiscussionGroupManager(Cntx);

        AlfaDataSet ds = anObject.DataSet;

        for (int i = 0; i < ds.Count; i++)
        {
          string className = ds.GetString(i, "ClassName");

          string classCaption = discMngr.GetClassCaption(className);

          // Overwrites the stored value, so after this the dataset holds the caption rather than
          // the class name.
          ds.SetValue(i, "ClassName", classCaption);

        }

      }

      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }

    }




    //------------------------------------------------------------------------------
    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_ADD_INSTANCE)]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // Called outside the try, so an exception from the base propagates instead of being
      // recorded.
      base.OnCreateInstance(anObject, anInfo);

      try
      {
        // The source of the copy is the object behind the view's base reference. The target is the
        // instance just created.
        AlfaInstance metaClassInst = Cntx.GetInstance(anObject.BaseReference);

        AlfaInstance discObserver = anInfo.Instance;

        DiscussionGroupManager discGroupsMngr = new DiscussionGroupManager(Cntx);
        discGroupsMngr.CopyGroup(metaClassInst, discObserver);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion
    //-----------------------------------------------------------------------------

  }

}
