/*
 * Holds one piece of client script text with its type, its group and an id from AlfaGuid.New();
 * the two-argument constructor uses group First. CompareTo gives the order that
 * InsertScriptsIntoHeader relies on when it sorts.
 */
namespace TelbeVo
{
  using System;
  using QuanoLix;

  public class ClientScript : IComparable
  {
    public ClientScript(ScriptType aScriptType, string aBody) :
      this(aScriptType, ScriptGroup.First, aBody)
    {
    }

    private string id = "";
    private ScriptType scriptType = ScriptType.Global;
    private ScriptGroup scriptGroup = ScriptGroup.First;
    private string body = "";

    public ClientScript(ScriptType aScriptType, ScriptGroup anOrder, string aBody)
    {
      id = AlfaGuid.New();
      scriptType = aScriptType;
      scriptGroup = anOrder;
      body = aBody;
    }

    public string Id
    {
      get
      {
        return id;
      }
    set { 
      this.id = value;
    }
    }

    public ScriptType ScriptType
    {
      get
      {
        return scriptType;
      }
    set { 
      this.scriptType = value;
    }
    }

    public ScriptGroup ScriptGroup
    {
      get
      {
        return scriptGroup;
      }
    set { 
      this.scriptGroup = value;
    }
    }

    public string Body
    {
      get
      {
        return body;
      }
    set { 
      this.body = value;
    }
    }
    #region IComparable Members

    /// <summary>
    /// Compares group first and then type by their enum values, returning -1, 1 or 0; id and body
    /// are ignored. Casting anObj throws for an object that is not a ClientScript, and a null
    /// argument fails when its fields are read.
    /// </summary>
    public int CompareTo(object anObj)
    {
      ClientScript tmp = (ClientScript)anObj;
      if (this.scriptGroup < tmp.scriptGroup)
        return -1;
      if (this.scriptGroup > tmp.scriptGroup)
        return 1;
      if (this.scriptType < tmp.scriptType)
        return -1;
      if (this.scriptType > tmp.scriptType)
        return 1;

      return 0;
    }

    #endregion
  }
}
