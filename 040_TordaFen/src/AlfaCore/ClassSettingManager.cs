/*
 * Creates and deletes class settings in the model's view manager. After each change it keeps the
 * settings list sorted and saves to the database.
 */
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore
{
  public class ClassSettingManager
  {
    private readonly AlfaModelSource _ms;
    public ClassSettingManager(AlfaModelSource ms)
    {
      _ms = ms;
    }

    public AlfaClassSettings Create(string aClassName, AlfaAccessibility alfaAccessibility = default(AlfaAccessibility))
    {
      // Only the empty string is rejected here; a null name goes on to ParseClassName.
      if (aClassName == "")
        return null;
      AlfaViewManager viewManger = _ms.ViewManager;
      string sterotype = "";
      // ParseClassName returns the class name and passes any stereotype back through the ref
      // argument.
      aClassName = AlfaClass.ParseClassName(aClassName, ref sterotype);

      AlfaClassSettings classSetting = new AlfaClassSettings();
      classSetting.ClassName = aClassName;
      classSetting.Stereotype = sterotype;
      if (sterotype == "")
        classSetting.Name = viewManger.GetClassSettingsUniqueName(aClassName);
      else
      {
        // With a stereotype, the unique name is built from "Class_Stereotype", for example
        // "Order_Archive".
        classSetting.Name = viewManger.GetClassSettingsUniqueName(aClassName + "_" + sterotype);
      }

      AlfaClassSettings defSettings = viewManger.ClassSettingsArray.FindDefaultByClass(aClassName, sterotype);
      // The first settings created for a class and stereotype become the default.
      if (defSettings == null)
      {
        classSetting.IsDefault = true;
      }

      classSetting.Guid = AlfaGuid.New();
      classSetting.Accessibility = alfaAccessibility;
      classSetting.Visibility = QuanoLix.Visibility.Visible;

      viewManger.ClassSettingsArray.Add(classSetting);
      viewManger.ClassSettingsArray.Sort();
      // Saves at once, so each call writes to the database.
      viewManger.SaveIntoDatabase();

      return classSetting;
    }
    public void Delete(AlfaClassSettings classSetting)
    {
      if (classSetting == null)
        return;
      AlfaViewManager viewManger = _ms.ViewManager;
      // Removes the settings from both the settings list and the view manager before sorting and
      // saving.
      viewManger.ClassSettingsArray.RemoveObject(classSetting);
      viewManger.RemoveObject(classSetting);
      viewManger.ClassSettingsArray.Sort();
      viewManger.SaveIntoDatabase();
    }
  }
}
