/*
 * Stores transaction conditions and actions as query strings and moves them to and from binary
 * streams. Each list writes its item count as an Int32, then each item writes its own fields.
 * Reading clears the list and rebuilds the items in the same order, so reader and writer must
 * agree on field order. A condition serializes only Query, Message and ResultType, so BaseRef,
 * ContextRef, SqlParams and Presence keep their defaults after GetFromStream.
 */
using System.Collections.Generic;
using System.IO;
using QuanoLix;
using System.Collections.Specialized;

namespace AlfaCore
{
  public class AlfaTACondition 
  {
    public string Query = "";
    public AlfaRuleResultType ResultType;
    public AlfaReference BaseRef = AlfaReference.Empty;
    public AlfaReference ContextRef = AlfaReference.Empty;
    public NameValueCollection SqlParams = new NameValueCollection();
    public string Message = "";
    public AlfaWizardCheckType Presence = AlfaWizardCheckType.Allowed;
    //
    public AlfaTACondition()
    {
    }
    //
    public AlfaTACondition(string aQuery, AlfaRuleResultType aResultType, string aMessage = "")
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
      // ResultType is cast to one byte and read back with ReadByte, so only enum values from 0 to
      // 255 round-trip unchanged.
      aWriter.Write((byte)ResultType);
    }
    //
    public void GetFromStream(BinaryReader aReader)
    {
      Query = aReader.ReadString();
      Message = aReader.ReadString();
      // The order here must match PutIntoStream: Query, then Message, then the ResultType byte.
      ResultType = (AlfaRuleResultType)aReader.ReadByte();
    }
  }
  //
  public class AlfaTAConditionArray : List<AlfaTACondition>
  {
    /// <summary>
    /// The 4 only sets initial capacity; Count still starts at zero.
    /// </summary>
    public AlfaTAConditionArray() : base(4)
    {
    }
    //
    public AlfaTAConditionArray(int aSize) : base(aSize)
    {
    }
    //
    public void Set(AlfaTAConditionArray anArray)
    {
      // Set copies references, so both lists then share the same condition objects.
      this.Clear();
      for (int i = 0; i < anArray.Count; i++)
      {
        this.Add(anArray[i]);
      }
    }
    //
    public void PutIntoStream(BinaryWriter aWriter)
    {
      // The count prefix comes first; for two conditions the stream holds 2, then two
      // Query/Message/ResultType records.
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
      // A count of zero leaves the list empty.
      int count = aReader.ReadInt32();
      this.Clear();
      for (int i = 0; i < count; i++)
      {
        AlfaTACondition aP = new AlfaTACondition();
        aP.GetFromStream(aReader);
        Add(aP);
      }
    }
  }
  //
  public class AlfaTAAction
  {
    public string Query = "";
    //
    public AlfaTAAction()
    {
    }
    //
    public AlfaTAAction(string aQuery)
    {
      Query = aQuery;
    }
    //
    public void PutIntoStream(BinaryWriter aWriter)
    {
      // Each action is exactly one length-prefixed string, which GetFromStream reads back with
      // ReadString.
      aWriter.Write(Query);
    }
    //
    public void GetFromStream(BinaryReader aReader)
    {
      Query = aReader.ReadString();
    }
  }
  //
  public class AlfaTAActionArray : List<AlfaTAAction>
  {
    public AlfaTAActionArray() : base(4)
    {
    }
    //
    public AlfaTAActionArray(int aSize) : base(aSize)
    {
    }
    //
    public void Set(AlfaTAActionArray anArray)
    {
      this.Clear();
      for (int i = 0; i < anArray.Count; i++)
      {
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
        AlfaTAAction aP = new AlfaTAAction();
        aP.GetFromStream(aReader);
        Add(aP);
      }
    }
  }
  //
  public class AlfaTransactionResult
  {
    public int CreatedRelationsCount = 0;
    public int DeletedRelationsCount = 0;
    public string LastErrorMessage = null;
    /// <summary>
    /// Executed starts true and LastErrorMessage starts null.
    /// </summary>
    public bool Executed = true;
    public AlfaRelationArray BackRelations = new AlfaRelationArray();
    //
    public AlfaTransactionResult()
    {
    }
  }
  //
}
