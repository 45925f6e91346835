using System;
using System.Reflection;
using TorlafenCore;
using QuanoLix;
using TorlafenCore.Design;

namespace ZendeLin
{
  /// <summary>
  /// Loads methods marked with TorlafenMethodAttribute from one class of an assembly and runs them
  /// as scripts or design scripts.
  /// </summary>
  public class TorlafenScriptCodeHandler : TorlafenCodeHandler, ITorlafenScriptCodeHandler
  {
    #region DATA

    protected TorlafenMethodArray methods = new TorlafenMethodArray();
    protected string assemblyPath = "";

    protected string mmFile = "";
    #endregion

    

    #region METHODS

    public string AssemblyPath
    {
      get { return assemblyPath; }
      set { assemblyPath = value; }
    }

    public TorlafenMethodArray Methods
    {
      get { return methods; }
    }

    public string MMFile
    {
      get { return mmFile; }
      set { mmFile = value; }
    }

    public override TorlafenMethodArray GetExecutableMethods()
    {
      return this.methods;
    }

    public void LoadMethods()
    {
      LoadMethods(null);
    }

    public void LoadMethods(Assembly asm)
    {
      // The list is cleared before loading, so a failed load leaves it empty.
      this.methods.Clear();

      if (asm == null)
      {
        // Without an assembly given, it is loaded by name through the normal assembly resolution.
        asm = Assembly.Load(this.assemblyName);
      }

      // Type lookup throws if the class is missing and ignores case; only public methods are
      // returned.
      MethodInfo[] mis = asm.GetType(this.assemblyClass, true, true).GetMethods();

      if (mis == null)
        return;

      for (int i = 0; i < mis.Length; i++)
      {
        MethodInfo mi = (MethodInfo)mis[i];

        object[] objs = mi.GetCustomAttributes(typeof(TorlafenMethodAttribute), true);
        if (objs != null && objs.Length > 0)
        {
          // Only the first matching attribute counts, which fixes the method's type.
          TorlafenMethodAttribute attr = (TorlafenMethodAttribute)objs[0];

          // Only the name and type are stored here; MethodInfo is not set by this code, and
          // callers check it for null.
          TorlafenMethod aMet = new TorlafenMethod(mi.Name, attr.MethodType);
          this.methods.Add(aMet);
        }
      }
    }

    public TorlafenMethod FindMethod(string aMethodName,
                                 string aMethodType)
    {
      for (int i = 0; i < methods.Count; i++)
      {
        // Both name and type must match; names are compared with case.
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

    public object ExecuteScript(TorlafenCore.ITorlafenContext aCntx, string clsMethod)
    {
      TorlafenMethod aMethod = this.FindMethod(clsMethod, "OnExecuteScript");
      if (aMethod == null || aMethod.MethodInfo == null)
      {
        throw new System.Exception(string.Format(Tr.Translate("The method '{0}' has not been found."),
                                                  @"OnExecuteScript"));
      }

      object[] args = new object[0];
      return codeExecutor.Execute(aCntx, aMethod.MethodInfo, args, null);
    }

    public void ExecuteDesignScript(TorlafenMMDesignManager designMan)
    {
      TorlafenMetaModel resMM = null;
      // An empty mmFile runs the script with a null resource metamodel.
      if (this.mmFile != "")
      {
        resMM = new TorlafenMetaModel(new TorlafenModelSource(true));
        resMM.ReadXml(mmFile);
      }

      ExecuteDesignScript(designMan, resMM);
    }

    public void ExecuteDesignScript(TorlafenMMDesignManager designMan,
                                    TorlafenMetaModel resMM,
                                    string aMethodName)
    {
      TorlafenMethod aMethod = this.methods.Find(aMethodName);
      if (aMethod == null ||
          aMethod.MethodInfo == null)
      {
        throw new System.Exception(
            string.Format(Tr.Translate("Method '{0}' not found"),
                          aMethodName));
      }

      ExecuteDesignMethod(designMan, resMM, aMethod);
    }

    public void ExecuteDesignScript(TorlafenMMDesignManager designMan,
                                    TorlafenMetaModel resMM)
    {
      //find OnExecuteDesignScript method
      TorlafenMethod aMethod = this.methods.FindByType("OnExecuteDesignScript");
      if (aMethod == null ||
          aMethod.MethodInfo == null)
      {
        throw new System.Exception(
            string.Format(Tr.Translate("Method '{0}' not found"),
                          @"OnExecuteDesignScript"));
      }

      ExecuteDesignMethod(designMan, resMM, aMethod);
    }

    private void ExecuteDesignMethod(TorlafenMMDesignManager designMan,
                                    TorlafenMetaModel resMM,
                                    TorlafenMethod aMethod)
    {
      // The previous mode is saved so the finally block restores it even if the script throws.
      DeveloperMode prevMode = designMan.ModelSource.ExpandManager.Mode;
      try
      {
        //set design mode
        designMan.ModelSource.ExpandManager.Mode = DeveloperMode.Design;

        TorlafenMMDesignHelper mmm = new TorlafenMMDesignHelper(designMan, resMM);
        // The design script gets exactly one argument, the helper.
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


    string ITorlafenScriptCodeHandler.AssemblyName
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

    string ITorlafenScriptCodeHandler.AssemblyClass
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
