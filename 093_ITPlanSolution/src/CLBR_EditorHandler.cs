/*
 * On entering the editor, this handler caches the edited object's instance and a snapshot of its
 * Users references. It also turns the stored encoded Tags value into plain text with one tag per
 * line. While the view is open, adding and detaching users changes only the Users value on the
 * cached instance, and the presentation grid re-reads Person rows for the current list. On a
 * confirmed exit it compares the edited list with the snapshot, adds and removes relations one at
 * a time, and encodes the tags back. OnEnterView must run first, because every other handler reads
 * the instance field it sets.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class CLBR_EditorHandler : AlfaExecutable
  {
    private AlfaInstance instance;
    /// <summary>
    /// Filled in OnEnterView from the Users value at entry. OnExitView compares the live list
    /// against it to find which relations to add and which to remove.
    /// </summary>
    private AlfaRefArray oldUsers = new AlfaRefArray();

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        instance = Cntx.GetInstance(aView.BaseReference);
        oldUsers = new AlfaRefArray(Cntx.GetRefArrayValue(instance, "Users"));

        string strTags = Cntx.GetStrValue(aView.BaseReference, "Tags");
        if (! String.IsNullOrEmpty(strTags))
        {
          // Tags are joined with CR LF so each tag sits on its own line in the editor. OnExitView
          // reverses this with SetFromText and EncodeTags.
          AlfaStrArray tags = CollaborationInfo.DecodeTags(strTags);
          Cntx.PutValue(aView.BaseReference, "Tags", tags.ToText("\r\n"));
        }

      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }
    
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetSqlDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        AlfaRefArray users = Cntx.GetRefArrayValue(instance, "Users");
        // With no users the data set is cleared, so the grid shows no rows.
        if (users.Count == 0)
        {
          anObject.DataSet = null;
        }
        else
        {
          AlfaClass usersClass = Cntx.ModelSource.FindClassByName("Person");
          AlfaSql sql = new AlfaSql("Person",
                                    "FirstName,Name,EMail,Phone", "FirstName,Name,EMail");
          // Restricts the Person query to rows whose REFSTR is in the current Users list, so the
          // grid shows only the users attached so far.
          sql.Where = AlfaSql.GetAQLStatement_IN("REFSTR", users);
          AlfaDataSet ds = Cntx.GetDataSet(sql);

          // Column captions come from the Person class's property captions, run through
          // translation, and each is mapped to the matching column index of the result.
          ds.Info = new AlfaDataSetInfo();
          ds.Info.CreateColInfo(Tr.TranslateMM(usersClass.GetPropertyCaption("FirstName", true)), ds.GetColIndex("FirstName"));
          ds.Info.CreateColInfo(Tr.TranslateMM(usersClass.GetPropertyCaption("Name", true)), ds.GetColIndex("Name"));
          ds.Info.CreateColInfo(Tr.TranslateMM(usersClass.GetPropertyCaption("EMail", true)), ds.GetColIndex("EMail"));
          ds.Info.CreateColInfo(Tr.TranslateMM(usersClass.GetPropertyCaption("Phone", true)), ds.GetColIndex("Phone"));

          anObject.DataSet = ds;
        }
      }
      catch (Exception x)
      {
        anObject.CaptionBarException = x;
      }
    }

    [AlfaMethod("EditorHandler", "OnAddInstance")]
    public void OnAddUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        
        AlfaRefArray users = Cntx.GetRefArrayValue(instance, "Users");
        // Each reference in the action's block is adjoined to the list. The list is then written
        // back to the instance. No relation is stored until a confirmed exit.
        for (int i = 0; i < anInfo.RefBlock.Count; i++)
          users.Adjoin(anInfo.RefBlock[i]);

        instance.PutValue("Users", new AlfaRefCValue(users));
      }
      catch (Exception x)
      {
        anObject.ErrorState.Set(x, AppError.Error);
      }
    }
    
    [AlfaMethod("EditorHandler", "OnDetachInstance")]
    public void OnRemoveUser(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaRefArray users = Cntx.GetRefArrayValue(instance, "Users");
        // Only the instance value changes here. The relation itself is removed in OnExitView if
        // the user stays off the list.
        users.Remove(anInfo.Reference);
        instance.PutValue("Users", new AlfaRefCValue(users));
      }
      catch (Exception x)
      {
        anObject.ErrorState.Set(x, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        // A cancelled editor leaves both the relations and the stored Tags untouched.
        if (! bRes) return;

        AlfaRefArray users = Cntx.GetRefArrayValue(instance, "Users");
        // Example: the snapshot holds {A, B} and the edited list holds {B, C}. The first loop adds
        // C, the second removes A, and B is left alone.
        for (int i = 0; i < users.Count; i++)
        {
          AlfaReference user = users[i];
          if (oldUsers.Contains(user))
            continue;
          Cntx.AddRelation(aView.BaseReference, "Users", user);
        }

        for (int j = 0; j < oldUsers.Count; j++)
        {
          AlfaReference user = oldUsers[j];
          if (users.Contains(user))
            continue;
          Cntx.RemoveRelation(aView.BaseReference, "Users", user);
        }

        // Converts the one-per-line text back to the encoded form. An empty value is left as it
        // is.
        string strTags = Cntx.GetStrValue(aView.BaseReference, "Tags");
        if (! String.IsNullOrEmpty(strTags))
        {
          AlfaStrArray tags = new AlfaStrArray();
          tags.SetFromText(strTags);
          strTags = CollaborationInfo.EncodeTags(tags);
          Cntx.PutValue(aView.BaseReference, "Tags", strTags);
        }

      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

  }
  
}
