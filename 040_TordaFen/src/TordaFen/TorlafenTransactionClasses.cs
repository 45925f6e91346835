using System.Collections.Generic;
using System.IO;
using QuanoLix;
using System.Collections.Specialized;

namespace TordaFen
{
  public class TorlafenTACondition 
  {
    public string Query = "";
    public TorlafenRuleResultType ResultType;
    /// <summary>
    /// BaseRef, ContextRef, SqlParams and Presence are not written by PutIntoStream, so a condition
    /// read back from a stream keeps their defaults.
    /// </summary>
    public TorlafenReference BaseRef = TorlafenReference.Empty;
    public TorlafenReference ContextRef = TorlafenReference.Empty;
    public NameValueCollection SqlParams = new NameValueCollection();
    public string Message = "";
    public TorlafenWizardCheckType Presence = TorlafenWizardCheckType.Allowed;
    //
    public TorlafenTACondition()
    {
    }
    //
    public TorlafenTACondition(string aQuery, TorlafenRuleResultType aResultType, string aMessage = "")
    {
      Query = aQuery;
      ResultType = aResultType;
      Message = aMessage;
    }
    //
    public void PutIntoStream(BinaryWriter aWriter)
    {
      aWriter.Write(Query);
      aWriter.Write(Message);
      // ResultType is written as a single byte, so only enum values 0-255 survive the round trip;
      // GetFromStream reads it back in this same order.
      aWriter.Write((byte)ResultType);
    }
    //
    public void GetFromStream(BinaryReader aReader)
    {
      Query = aReader.ReadString();
      Message = aReader.ReadString();
      ResultType = (TorlafenRuleResultType)aReader.ReadByte();
    }
  }
  //
  public class TorlafenTAConditionArray : List<TorlafenTACondition>
  {
    public TorlafenTAConditionArray() : base(4)
    {
    }
    //
    public TorlafenTAConditionArray(int aSize) : base(aSize)
    {
    }
    //
    public void Set(TorlafenTAConditionArray anArray)
    {
      this.Clear();
      for (int i = 0; i < anArray.Count; i++)
      {
        // Set copies references, not conditions: both arrays then share the same condition
        // objects, and editing one shows in the other.
        this.Add(anArray[i]);
      }
    }
    //
    public void PutIntoStream(BinaryWriter aWriter)
    {
      // The element count goes first as an Int32 so GetFromStream knows how many records follow;
      // an empty array writes just a zero.
      aWriter.Write(Count);
      for (int i = 0; i < Count; i++)
      {
        this[i].PutIntoStream(aWriter);
      }
    }
    //
    public void GetFromStream(BinaryReader aReader)
    {
      this.Clear();
      // The stream must hold exactly count records in PutIntoStream layout, or reading throws at
      // end of stream or misreads what follows.
      int count = aReader.ReadInt32();
      this.Clear();
      for (int i = 0; i < count; i++)
      {
        TorlafenTACondition aP = new TorlafenTACondition();
        aP.GetFromStream(aReader);
        Add(aP);
      }
    }
  }
  //
  public class TorlafenTAAction
  {
    public string Query = "";
    //
    public TorlafenTAAction()
    {
    }
    //
    public TorlafenTAAction(string aQuery)
    {
      Query = aQuery;
    }
    //
    public void PutIntoStream(BinaryWriter aWriter)
    {
      aWriter.Write(Query);
    }
    //
    public void GetFromStream(BinaryReader aReader)
    {
      Query = aReader.ReadString();
    }
  }
  //
  public class TorlafenTAActionArray : List<TorlafenTAAction>
  {
    public TorlafenTAActionArray() : base(4)
    {
    }
    //
    public TorlafenTAActionArray(int aSize) : base(aSize)
    {
    }
    //
    public void Set(TorlafenTAActionArray anArray)
    {
      this.Clear();
      for (int i = 0; i < anArray.Count; i++)
      {
        // As with conditions, actions are shared between the two arrays, not duplicated.
        this.Add(anArray[i]);
      }
    }
    //
    public void PutIntoStream(BinaryWriter aWriter)
    {
      aWriter.Write(Count);
      for (int i = 0; i < Count; i++)
      {
        this[i].PutIntoStream(aWriter);
      }
    }
    //
    public void GetFromStream(BinaryReader aReader)
    {
      this.Clear();
      int count = aReader.ReadInt32();
      this.Clear();
      for (int i = 0; i < count; i++)
      {
        TorlafenTAAction aP = new TorlafenTAAction();
        aP.GetFromStream(aReader);
        Add(aP);
      }
    }
  }
  //
  public class TorlafenTransactionResult
  {
    public int CreatedRelationsCount = 0;
    public int DeletedRelationsCount = 0;
    public string LastErrorMessage = null;
    /// <summary>
    /// Executed starts as true, so a result reports success unless something sets it to false.
    /// </summary>
    public bool Executed = true;
    public TorlafenRelationArray BackRelations = new TorlafenRelationArray();
    //
    public TorlafenTransactionResult()
    {
    }
  }
  //
}
