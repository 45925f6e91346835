/*
 * Creates, finds and deletes ObjectComments instances that attach comment text to an object
 * reference, optionally with a second sub-object reference and a type. Each delete overload runs
 * the GetDataSet overload with the same arguments and deletes every returned row, so reading and
 * deleting use identical filters. Queries use a prefix-style where clause in which several
 * conditions are grouped under AND.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
  public class ObjectCommentsManager
  {
    #region Create, delete & read occurences

    /// <summary>
    /// Stores the reference as its string form and leaves SubObject and Type unset. Throws if the
    /// context returns no instance, that is when the class cannot be created.
    /// </summary>
    public static AlfaInstance CreateInstance( IAlfaContext aCntx, AlfaReference aRef, string aComments )
    {
      AlfaInstance inst = aCntx.CreateInstance("ObjectComments");
      if (inst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("You cannot create an object of the class <ObjectComment>."));
      }
      inst.PutValue("Object", aRef.ToString());
      inst.PutValue("Comments", aComments);
      return inst;
    }

    /// <summary>
    /// Same as the three-argument form, plus the Type value.
    /// </summary>
    public static AlfaInstance CreateInstance( IAlfaContext aCntx, AlfaReference aRef, string aType, string aComments )
    {
      AlfaInstance inst = aCntx.CreateInstance("ObjectComments");
      if (inst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("You cannot create an object of the class <ObjectComment>."));
      }
      inst.PutValue("Object", aRef.ToString());
      inst.PutValue("Type", aType);
      inst.PutValue("Comments", aComments);
      return inst;
    }

    /// <summary>
    /// Links a comment to a pair of objects without setting a Type.
    /// </summary>
    public static AlfaInstance CreateInstance( IAlfaContext aCntx, AlfaReference aRef1, AlfaReference aRef2, string aComments )
    {
      AlfaInstance inst = aCntx.CreateInstance("ObjectComments");
      if (inst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("You cannot create an object of the class <ObjectComment>."));
      }
      inst.PutValue("Object", aRef1.ToString());
      inst.PutValue("SubObject", aRef2.ToString());
      inst.PutValue("Comments", aComments);
      return inst;
    }

    public static AlfaInstance CreateInstance( IAlfaContext aCntx, AlfaReference aRef1, AlfaReference aRef2, string aType, string aComments )
    {
      AlfaInstance inst = aCntx.CreateInstance("ObjectComments");
      if (inst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("You cannot create an object of the class <ObjectComment>."));
      }
      inst.PutValue("Object", aRef1.ToString());
      inst.PutValue("SubObject", aRef2.ToString());
      inst.PutValue("Type", aType);
      inst.PutValue("Comments", aComments);
      return inst;
    }

    /// <summary>
    /// Deletes only rows that match object, sub-object and type together.
    /// </summary>
    public static void DeleteInstance( IAlfaContext aCntx, AlfaReference aRef1, AlfaReference aRef2, string aType )
    {
      AlfaDataSet ds = ObjectCommentsManager.GetDataSet(aCntx, aRef1, aRef2, aType);
      for (int i = 0; i < ds.Count; i++)
      {
        aCntx.DeleteInstance(ds[i].Reference);
      }
    }

    /// <summary>
    /// Deletes rows for the object pair whatever their Type.
    /// </summary>
    public static void DeleteInstance( IAlfaContext aCntx, AlfaReference aRef1, AlfaReference aRef2 )
    {
      AlfaDataSet ds = ObjectCommentsManager.GetDataSet(aCntx, aRef1, aRef2);
      for (int i = 0; i < ds.Count; i++)
      {
        aCntx.DeleteInstance(ds[i].Reference);
      }
    }

    public static void DeleteInstance( IAlfaContext aCntx, AlfaReference aRef1, string aType )
    {
      AlfaDataSet ds = ObjectCommentsManager.GetDataSet(aCntx, aRef1, aType);
      for (int i = 0; i < ds.Count; i++)
      {
        aCntx.DeleteInstance(ds[i].Reference);
      }
    }

    /// <summary>
    /// Deletes every comment on the object, whatever its sub-object or type.
    /// </summary>
    public static void DeleteInstance( IAlfaContext aCntx, AlfaReference aRef1 )
    {
      AlfaDataSet ds = ObjectCommentsManager.GetDataSet(aCntx, aRef1);
      for (int i = 0; i < ds.Count; i++)
      {
        aCntx.DeleteInstance(ds[i].Reference);
      }
    }

    public static AlfaDataSet GetDataSet( IAlfaContext aCntx, AlfaReference aRef1, AlfaReference aRef2, string aType )
    {
      AlfaSql sql = new AlfaSql("ObjectComments", "Object,SubObject,Type,Comments");
      // A null type is treated as empty and quotes are doubled, so a type Owner's is written as
      // 'Owner''s'; references go in as their ToString text.
      sql.Where = "(AND Object = '" + aRef1.ToString() + "' SubObject = '" + aRef2.ToString() + "' Type = '" + (aType ?? "").Replace("'", "''") + "')";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetDataSet( IAlfaContext aCntx, AlfaReference aRef1, AlfaReference aRef2 )
    {
      AlfaSql sql = new AlfaSql("ObjectComments", "Object,SubObject,Type,Comments");
      // Matches rows of any Type, including rows with none.
      sql.Where = "(AND Object = '" + aRef1.ToString() + "' SubObject = '" + aRef2.ToString() + "')";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetDataSet( IAlfaContext aCntx, AlfaReference aRef1, string aType )
    {
      AlfaSql sql = new AlfaSql("ObjectComments", "Object,SubObject,Type,Comments");
      sql.Where = "(AND Object = '" + aRef1.ToString() + "' Type = '" + (aType ?? "").Replace("'", "''") + "')";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetDataSet( IAlfaContext aCntx, AlfaReference aRef1 )
    {
      AlfaSql sql = new AlfaSql("ObjectComments", "Object,SubObject,Type,Comments");
      // A single condition needs no AND group; this matches all rows for the object regardless of
      // SubObject or Type.
      sql.Where = "Object = '" + aRef1.ToString() + "'";
      return aCntx.GetDataSet( sql );
    }
    #endregion
  }
}
