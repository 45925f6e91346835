/*
 * Wraps a metamodel design manager so that design scripts can change a target class model by name,
 * and optionally copy classes and properties from a second "resource" metamodel. The constructor
 * takes the design manager and the resource metamodel, and caches the design manager's class-model
 * manager and that manager's model source. Class and property edits first look the class up in the
 * cached model source and then hand the found object to the class-model manager. Saving, script
 * running and XML reading of views and diagrams go through the inherited Cntx's model source
 * instead. The resource metamodel can also be built from an XML file embedded in an assembly,
 * which is first written to the temp directory.
 */
using System;

using System.Reflection;
using System.IO;
using QuanoLix;
using AlfaCore.ClassModelDefs;
using AlfaCore;
using AlfaCore.Design;

namespace ZendeLin
{
  public class AlfaMMDesignHelper : AlfaCore.AlfaExecutable
  {

    #region DATA

    /// <summary>
    /// Defaults to the base directory of the current application domain and can be replaced through
    /// WorkPath.
    /// </summary>
    private string workPath =  AppDomain.CurrentDomain.BaseDirectory;
    private AlfaMMDesignManager designMngr;
    /// <summary>
    /// Taken from the design manager's MMManger in the constructor; every class, property and enum
    /// edit below is delegated to this object.
    /// </summary>
    private AlfaClassModelDesignManager mmm;

    /// <summary>
    /// The model source of the class-model manager, used for all class lookups in the target model.
    /// </summary>
    private AlfaModelSource ms;
    /// <summary>
    /// Optional source metamodel; it may be null, and it is replaced wholesale by
    /// CreateResourceModelSource.
    /// </summary>
    private AlfaMetaModel resMM;
    private AlfaMMUpdateInfo mmUpdateInfo;


    /// <summary>
    /// Starts at the last known product version but is overwritten in the constructor from the
    /// target model's environment options.
    /// </summary>
    public AlfaProductVersions ProductVersion = (AlfaProductVersions)AlfaSysModelProductInfo.LastProductVersionNumber;




    #endregion

    #region METHODS

    /// <summary>
    /// The order matters: mmm depends on designMngr and ms depends on mmm, so each assignment reads
    /// the field set just before it.
    /// </summary>
    public AlfaMMDesignHelper(AlfaMMDesignManager aDesMan,
                              AlfaMetaModel aResourceMM)
    {
      this.designMngr = aDesMan;
      this.mmm = this.designMngr.MMManger;
      this.ms = this.mmm.ModelSource;
      this.resMM = aResourceMM;

      ProductVersion = AlfaProductVersion.GetProductVersion(
                                            this.ms.EnvOptions.ProductVersion);
    }


    public string WorkPath
    {
      get { return this.workPath; }
      set { this.workPath = value; }
    }
    public AlfaMMDesignManager DesignManager
    {
      get { return this.designMngr; }
    }
    public AlfaClassModelDesignManager MMManager
    {
      get { return this.mmm; }
    }
    public AlfaModelSource MS
    {
      get { return this.ms; }
    }
    public AlfaMetaModel ResourceMetaModel
    {
      get { return this.resMM; }
      set { this.resMM = value; }
    }
    public AlfaMMUpdateInfo MetaModelUpdateInfo
    {
      get { return this.mmUpdateInfo; }
      set { this.mmUpdateInfo = value; }
    }
    /// <summary>
    /// Returns null rather than throwing when no resource metamodel is set.
    /// </summary>
    public AlfaModelSource ResourceMS
    {
      get
      {
        if (this.resMM != null) 
          return this.resMM.ModelSource;
        return null;
      }
    }
    /// <summary>
    /// Returns a fresh empty array when no resource metamodel is set, so callers can iterate
    /// without a null check.
    /// </summary>
    public AlfaVocabularyArray ResourceVocabularies
    {
      get 
      {
        if (this.resMM != null) 
          return this.resMM.Vocabularies;

        return new AlfaVocabularyArray();
      }
    }

    public void SaveMetaModel()
    {
      this.mmm.SaveIntoDatabase();
    }
    public void SaveViewManager()
    {
      // Uses the inherited Cntx's model source, not the cached ms, so the saved view manager is
      // whichever one that context holds.
      this.Cntx.ModelSource.ViewManager.SaveIntoDatabase();
    }
    public void SaveDiagramManager()
    {
      this.Cntx.ModelSource.DiagramManager.SaveIntoDatabase();
    }


    /// <summary>
    /// Convenience overloads fill in an empty argument array and a null return type, then forward
    /// to the five-argument version.
    /// </summary>
    public void ExecuteScript(string asmName,
                              string asmClass,
                              string clsMethod)
    {
      this.ExecuteScript(asmName,
                         asmClass,
                         clsMethod,
                         new object[] { },
                         null);
    }

    public void ExecuteScript(string asmName,
                              string asmClass,
                              string clsMethod,
                              object[] args)
    {
      this.ExecuteScript(asmName,
                         asmClass,
                         clsMethod,
                         args,
                         null);
    }

    public object ExecuteScript(string asmName,
                                string asmClass,
                                string clsMethod,
                                System.Type retType)
    {
      return ExecuteScript(asmName,
                           asmClass,
                           clsMethod,
                           new object[] { },
                           retType);
    }

    /// <summary>
    /// A new code handler is built on each call, so the class's methods are loaded afresh from the
    /// named assembly every time.
    /// </summary>
    public object ExecuteScript(string asmName,
                                string asmClass,
                                string clsMethod,
                                object[] args,
                                System.Type retType)
    {
      AlfaScriptCodeHandler codeHandler = new AlfaScriptCodeHandler();
      codeHandler.AssemblyName = asmName;
      codeHandler.AssemblyClass = asmClass;
      codeHandler.LoadMethods();

      // init executor
      codeHandler.InitCodeExecutor(this.Cntx.ModelSource.AssemblyManager);

      // find method
      AlfaMethod aMethod = codeHandler.FindMethod(clsMethod, "OnExecuteScript");
      if (aMethod != null &&
          aMethod.MethodInfo != null)
      {
        return codeHandler.Execute(this.Cntx,
                                   aMethod.MethodInfo,
                                   args,
                                   retType);
      }

      // When no matching method is found, the call quietly returns null instead of throwing.
      return null;
    }


    public void ReadViewModel(string srcXmlFile)
    {
      this.Cntx.ModelSource.ViewManager.ReadXml(srcXmlFile);
    }

    public void ReadDiagramModel(string srcXmlFile)
    {
      this.Cntx.ModelSource.DiagramManager.ReadXml(srcXmlFile);
    }




    /// <summary>
    /// Always creates a root class in the target model first; when copying is requested, the
    /// resource class of the same name is copied afterwards, and the returned object is still the
    /// one from CreateRootClass.
    /// </summary>
    public AlfaClass CreateClass(string aClassName,
                                 bool bCopyFromResource)
    {
      AlfaClass aClass = this.mmm.CreateRootClass(aClassName);

      if (bCopyFromResource == true)
      {
        this.CopyClass(aClassName);
      }

      return aClass;
    }
    public void DeleteClass(string aClassName)
    {
      this.mmm.DeleteClass(aClassName);
    }
    public void CopyClass(string aSrcClassName)
    {
      // This requires a resource metamodel to be set, because resMM is dereferenced directly.
      AlfaClass aClass = this.resMM.ModelSource.FindClassByName(aSrcClassName);
      if (aClass == null)
      {
        throw new System.Exception(
            string.Format(Tr.Translate("The class {0} has not been found"),
            aSrcClassName));
      }

      this.mmm.CopyClass(aClass);
    }
    public void AddClassParents(string aClassName, string aParents)
    {
      AlfaClass aClass = this.ms.FindClassByName(aClassName);
      if (aClass != null)
      {
        this.mmm.AddParents(aClass, aParents);
      }
      else
      {
        throw new System.Exception(
            string.Format(Tr.Translate("The class {0} has not been found"),
            aClassName));
      }
    }
    public void RemoveClassParents(string aClassName, string aParents)
    {
      AlfaClass aClass = this.ms.FindClassByName(aClassName);
      if (aClass != null)
      {
        this.mmm.RemoveParents(aClass, aParents);
      }
      else
      {
        throw new System.Exception(
            string.Format(Tr.Translate("The class {0} has not been found"),
            aClassName));
      }
    }
    /// <summary>
    /// Returns the looked-up class so that the caller can go on editing it.
    /// </summary>
    public AlfaClass RenameClassProperty(string aClassName, string oldPropName, string newPropName)
    {
      AlfaClass aClass = this.ms.FindClassByName(aClassName);
      this.mmm.RenameProperty(aClass, oldPropName, newPropName);

      return aClass;
    }
    public void SetClassPropertyTypeInfo(string aClassName, 
                                         string aPropName,
                                         string aTypeInfo)
    {
      AlfaClass aClass = this.ms.FindClassByName(aClassName);
      if (aClass == null)
      {
        throw new System.Exception(
            Tr.Translate("The class has not been found") +
            " " + aClassName);
      }

      AlfaProperty aProp = aClass.GetProperty(aPropName);
      if (aProp == null)
      {
        throw new System.Exception(
            Tr.Translate("Property does not exist") +
            " " + aClassName + ":" + aPropName);        
      }
      // Builds a copy of the found property with its type info replaced by the comma-separated
      // aTypeInfo, then registers that copy as an override on the class; aProp itself is not
      // changed here.
      AlfaProperty anOvProp = new AlfaProperty();
      anOvProp.Set(aProp);
      anOvProp.TypeInfo.Clear();
      anOvProp.TypeInfo.Set(aTypeInfo, ',');

      AlfaPropertyArray anOvProps = new AlfaPropertyArray();
      anOvProps.Add(anOvProp);
      this.mmm.AddOverrideClassProperties(aClass, anOvProps);
    }
    public void RenameClass(string oldClassName, string newClassName)
    {
      AlfaClass aClass = this.ms.FindClassByName(oldClassName);
      // The new name is set on the class object before mmm.RenameClass is called, so the manager
      // sees the new name on the object it gets.
      aClass.Name = newClassName;

      this.mmm.RenameClass(aClass);
    }
    public void MakeClassRoot(string aClassName)
    {
      AlfaClass aClass = this.ms.FindClassByName(aClassName);
      if (aClass != null)
      {
        this.mmm.MakeClassAsRoot(aClass);
      }
      else
      {
        throw new System.Exception(
            Tr.Translate("Class has not been found."));
      }
    }
    public AlfaClass CreateClassProperties(string aClassName, string aPropNames)
    {
      AlfaClass aClass = this.ms.FindClassByName(aClassName);
      if (aClass == null)
      {
        throw new System.Exception(
            Tr.Translate("Class has not been found ") +
            aClassName);

      }

      this.mmm.CreateProperties(aClass, aPropNames);

      return aClass;
    }
    /// <summary>
    /// The class must exist under the same name in both the resource model and the target model, or
    /// an exception is thrown.
    /// </summary>
    public AlfaClass AddOverrideClassPropertiesFromResource(string aClassName, string aPropNames)
    {
      AlfaClass aResClass = this.resMM.ModelSource.FindClassByName(aClassName);
      if (aResClass == null)
      {
        throw new System.Exception(
            Tr.Translate("Resource Class has not been found ") +
            aClassName);
      }

      AlfaClass aClass = this.ms.FindClassByName(aClassName);
      if (aClass == null)
      {
        throw new System.Exception(
            Tr.Translate("The class has not been found ") +
            aClassName);
      }

      // aPropNames is split on commas; for example, "Code,Title" yields two names, and each is
      // looked up on the resource class.
      AlfaStrArray propNames = new AlfaStrArray(aPropNames, ',');
      AlfaPropertyArray ovProps = new AlfaPropertyArray(propNames.Count);
      // When the list yields no names, every property of the resource class is added as an
      // override.
      if (propNames.Count == 0)
      {
        for (int i = 0; i < aResClass.Properties.Count; i++)
        {
          ovProps.Add(aResClass.Properties[i]);
        }
      }
      else
      {
        for (int i = 0; i < propNames.Count; i++)
        {
          AlfaProperty aProp = aResClass.GetProperty(propNames[i]);
          ovProps.Add(aProp);
        }
      }

      this.mmm.AddOverrideClassProperties(aClass, ovProps);

      return aClass;
    }
    public void DeleteClassProperties(string aClassName, string aPropNames)
    {
      AlfaClass aClass = this.ms.FindClassByName(aClassName);
      if (aClass != null)
      {
        this.mmm.DeleteClassProperties(aClass, aPropNames);
      }
      else
      {
        throw new System.Exception(
            Tr.Translate("Class has not been found."));
      }
    }
    public void UpdateClass(AlfaClass aClass)
    {
      this.mmm.UpdateClass(aClass);
    }


    public AlfaEnum AddEnum(string enumName)
    {
      AlfaEnum anEnum = new AlfaEnum(enumName);
      this.mmm.AddEnum(anEnum);

      return anEnum;
    }
    public void DeleteEnum(string enumName)
    {
      this.mmm.DeleteEnum(enumName);
    }
    public void UpdateEnum(AlfaEnum anEnum)
    {
      // The enum is not passed to mmm; the manager's EnumChanged flag is raised and the enum's
      // tech info is updated in place.
      this.mmm.EnumChanged = true;

      anEnum.TechInfo.ChangeTechInfo();
    }

    public void UpdateProductInfo()
    {
      // Nothing is updated if no resource metamodel is set.
      if (this.ms != null && this.resMM != null &&
        this.resMM.ModelSource != null)
      {
        // Copies the product info from the resource model's environment options, then persists the
        // target's options; the save has to follow the update for the copied values to be stored.
        this.ms.EnvOptions.UpdateProductInfo(this.resMM.ModelSource.EnvOptions);
        this.ms.EnvOptions.SaveIntoDatabase(this.ms);
      }
    }






    public string GetResourceFile(string resDir, string resFile)
    {
      // Uses the assembly of the object's runtime type, which is a derived class's assembly when
      // this helper is subclassed.
      return this.GetResourceFile(this.GetType().Assembly, resDir, resFile);
    }

    public string GetResourceFile(Assembly assembly, string resDir, string resFile)
    {
      string tempDir = Path.GetTempPath();

      // The embedded resource name is resDir + "." + resFile; for example, "Res.MM" and "full.xml"
      // give "Res.MM.full.xml", which is written to the temp directory as "full.xml".
      AlfaEmbeddedResources.WriteEmbeddedResource(assembly,
                                              resDir + "." + resFile,
                                              tempDir,
                                              resFile);

      return Path.Combine(tempDir, resFile);
    }

    /// <summary>
    /// Replaces resMM with a new metamodel on a fresh model source read from the extracted XML, so
    /// ResourceMS and ResourceVocabularies then refer to it.
    /// </summary>
    public void CreateResourceModelSource(string resDir, string fullMMFile)
    {
      string tempFile = GetResourceFile(resDir, fullMMFile);
      AlfaModelSource anMS = new AlfaModelSource(true);
      this.resMM = new AlfaMetaModel(anMS);
      this.resMM.ReadXml(tempFile);
    }

    public void CreateResourceModelSource(Assembly assembly, string resDir, string fullMMFile)
    {
      string tempFile = GetResourceFile(assembly, resDir, fullMMFile);

      AlfaModelSource anMS = new AlfaModelSource(true);
      this.resMM = new AlfaMetaModel(anMS);
      this.resMM.ReadXml(tempFile);
    }

    #endregion
  }
}
