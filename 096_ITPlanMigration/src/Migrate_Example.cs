#region Using directives

using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ITPlanSolution;
#endregion


namespace ITPlanMigration
{
  /// <summary>
  /// Sample to show how to handle ITPlan design scripts for down migration
  /// </summary>
  /// This sample can be used to convert all protected properties of type string to private so that this values 
  /// are removed from the model definition xml deployed to the client. This way a client migration can be prevented that no sensible
  /// information is printed out if the client migration fails and it needs to be investigated what happened.
  [AlfaClass("ScriptHandler")]
  public class Migrate_Example: AlfaExecutable
  {
    /// <summary>
    /// Method to execute the design script
    /// </summary>
    /// <param name="aHelper"></param>
    ///
    /// This method loops over all protected classes in the current model source and checks for protected properties of type
    /// string which need to be converted to private.
    /// In the sample code all properties of type string are converted to private.
    /// This is made to minimize the code to copy and paste for your own design scripts, but typically non private properties are used
    /// to manage selection lists, etc which are used by the custom code as protected or public so take care when to use it.
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void Method1(AlfaMMDesignHelper aHelper)
    {
      // Every string property of a protected class is visited, and each class that changes is
      // marked so it gets regenerated. The per-class flag is needed because SaveMetaModel below
      // only propagates the changes of classes marked this way.
      for (int i = 0; i < aHelper.MS.Classes.Count; i++)
      {
        AlfaClass cls = aHelper.MS.Classes[i];
        if (cls.IsProtected())
        {
          for (int j = 0; j < cls.Properties.Count; j++)
          {
            AlfaProperty prop = cls.Properties[j];
            if (prop.Type == AlfaValueType.String)
            {
              if (!prop.IsPrivate)
              {
                // The new accessibility is set on the property object itself. It only reaches the
                // deployed model definition xml through the SetClassChanged and SaveMetaModel
                // calls that follow.
                prop.Accessibility = AlfaAccessibility.Private;
                aHelper.MMManager.SetClassChanged(cls);    // Mark the current class to be regenerated
              }
            }
          }
        }
      }
      aHelper.SaveMetaModel();     // After changing the meta model the meta model needs to take care about propagating the changes into the model definition xmls
    }
  }
}
