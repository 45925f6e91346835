/*
 * Finds the public methods of one named class in an assembly that carry the method attribute, and
 * records each with its attribute's method type. Scripts are then looked up by name and type, or
 * by type alone, and run through the inherited code executor. A design script gets a fresh design
 * helper as its only argument and runs with the expand manager switched to developer mode, which
 * is restored afterwards.
 */
using System;
using System.Reflection;
using AlfaCore;
using QuanoLix;
using AlfaCore.Design;

namespace ZendeLin
{
  /// <summary>
  /// Loads methods marked with TorlafenMethodAttribute from one class of an assembly and runs them
  /// as scripts or design scripts.
  /// </summary>
  public class AlfaScriptCodeHandler : AlfaCodeHandler, IAlfaScriptCodeHandler
  {
    #region DATA

    /// <summary>
    /// Filled only by LoadMethods, so lookups and runs find nothing before it is called.
    /// </summary>
    protected AlfaMethodArray methods = new AlfaMethodArray();
    protected string assemblyPath = "";

    /// <summary>
    /// An empty string means no resource metamodel is read before a design script runs.
    /// </summary>
    protected string mmFile = "";
    #endregion

    

    #region METHODS

    public string AssemblyPath
    {
      get { return assemblyPath; }
      set { assemblyPath = value; }
    }

    public AlfaMethodArray Methods
    {
      get { return methods; }
    }

    public string MMFile
    {
      get { return mmFile; }
      set { mmFile = value; }
    }

    public override AlfaMethodArray GetExecutableMethods()
    {
      return this.methods;
    }

    public void LoadMethods()
    {
      LoadMethods(null);
    }

    /// <summary>
    /// Clears the list first so that repeated loads do not add duplicates; with no assembly given,
    /// the assembly is loaded by its name from the base class.
    /// </summary>
    public void LoadMethods(Assembly asm)
    {
      this.methods.Clear();

      if (asm == null)
      {
        asm = Assembly.Load(this.assemblyName);
      }

      // GetType with throwOnError true and ignoreCase true throws when the class is missing and
      // matches the class name in any letter case.
      MethodInfo[] mis = asm.GetType(this.assemblyClass, true, true).GetMethods();

      if (mis == null)
        return;

      for (int i = 0; i < mis.Length; i++)
      {
        MethodInfo mi = (MethodInfo)mis[i];

        object[] objs = mi.GetCustomAttributes(typeof(AlfaMethodAttribute), true);
        if (objs != null && objs.Length > 0)
        {
          // Only the first attribute found on a method is used to decide its type.
          AlfaMethodAttribute attr = (AlfaMethodAttribute)objs[0];

          AlfaMethod aMet = new AlfaMethod(mi.Name, attr.MethodType);
          this.methods.Add(aMet);
        }
      }
    }

    /// <summary>
    /// Both the name and the type must match exactly, with case; the first match wins, and null is
    /// returned when nothing matches.
    /// </summary>
    public AlfaMethod FindMethod(string aMethodName,
                                 string aMethodType)
    {
      for (int i = 0; i < methods.Count; i++)
      {
        if (methods[i].Name == aMethodName &&
            methods[i].Type == aMethodType)
        {
          return methods[i];
        }
      }

      return null;
    }

    public object Execute(object aCntx, MethodInfo mInfo, object[] args, System.Type aRetType)
    {
      return codeExecutor.Execute(aCntx, mInfo, args, aRetType);
    }

    public object ExecuteScript(AlfaCore.IAlfaContext aCntx, string clsMethod)
    {
      // Unlike the helper's ExecuteScript, this throws when no "OnExecuteScript" method with that
      // name is found.
      AlfaMethod aMethod = this.FindMethod(clsMethod, "OnExecuteScript");
      if (aMethod == null || aMethod.MethodInfo == null)
      {
        throw new System.Exception(string.Format(Tr.Translate("The method '{0}' has not been found."),
                                                  @"OnExecuteScript"));
      }

      object[] args = new object[0];
      return codeExecutor.Execute(aCntx, aMethod.MethodInfo, args, null);
    }

    /// <summary>
    /// Reads the resource metamodel from mmFile when it is set, otherwise passes null, then runs
    /// the method of type OnExecuteDesignScript.
    /// </summary>
    public void ExecuteDesignScript(AlfaMMDesignManager designMan)
    {
      AlfaMetaModel resMM = null;
      if (this.mmFile != "")
      {
        resMM = new AlfaMetaModel(new AlfaModelSource(true));
        resMM.ReadXml(mmFile);
      }

      ExecuteDesignScript(designMan, resMM);
    }

    public void ExecuteDesignScript(AlfaMMDesignManager designMan,
                                    AlfaMetaModel resMM,
                                    string aMethodName)
    {
      // Looks the method up by name through the array's Find and then runs it like a design
      // script.
      AlfaMethod aMethod = this.methods.Find(aMethodName);
      if (aMethod == null ||
          aMethod.MethodInfo == null)
      {
        throw new System.Exception(
            string.Format(Tr.Translate("Method '{0}' not found"),
                          aMethodName));
      }

      ExecuteDesignMethod(designMan, resMM, aMethod);
    }

    public void ExecuteDesignScript(AlfaMMDesignManager designMan,
                                    AlfaMetaModel resMM)
    {
      //find OnExecuteDesignScript method
      AlfaMethod aMethod = this.methods.FindByType("OnExecuteDesignScript");
      if (aMethod == null ||
          aMethod.MethodInfo == null)
      {
        throw new System.Exception(
            string.Format(Tr.Translate("Method '{0}' not found"),
                          @"OnExecuteDesignScript"));
      }

      ExecuteDesignMethod(designMan, resMM, aMethod);
    }

    private void ExecuteDesignMethod(AlfaMMDesignManager designMan,
                                    AlfaMetaModel resMM,
                                    AlfaMethod aMethod)
    {
      // The previous mode is saved so that the finally block can restore it even when the script
      // throws.
      DeveloperMode prevMode = designMan.ModelSource.ExpandManager.Mode;
      try
      {
        //set design mode
        designMan.ModelSource.ExpandManager.Mode = DeveloperMode.Developer;

        // The design script receives a new helper, bound to this design manager and resource
        // metamodel, as its only argument.
        AlfaMMDesignHelper mmm = new AlfaMMDesignHelper(designMan, resMM);
        object[] args = new object[1];
        args[0] = mmm;

        this.Execute(designMan.ModelSource.Context, aMethod.MethodInfo, args, null);
      }
      finally
      {
        //Mode back
        designMan.ModelSource.ExpandManager.Mode = prevMode;
      }
    }


    #endregion

    #region ITorlafenScriptCodeHandler Members


    /// <summary>
    /// The explicit interface members forward to the base class properties, which LoadMethods reads
    /// as assemblyName and assemblyClass.
    /// </summary>
    string IAlfaScriptCodeHandler.AssemblyName
    {
      get
      {
        return base.AssemblyName;
      }
      set
      {
        base.AssemblyName = value;
      }
    }

    string IAlfaScriptCodeHandler.AssemblyClass
    {
      get
      {
        return base.AssemblyClass;
      }
      set
      {
        base.AssemblyClass = value;
      }
    }

    #endregion

  }
}
