using System;
using System.Collections.Generic;
using System.ComponentModel;
using QuanoLix;

namespace ZendeLin
{
  public partial class AlfaClassSettingsDescriptor
  {
    /// <summary>The default editor types a class may be set to: the DefaultEditorType members, each once.</summary>
    private StandardValuesCollection GetAvailableEditorTypes()
    {
      List<string> names = new List<string>();
      foreach (DefaultEditorType type in Enum.GetValues(typeof(DefaultEditorType)))
      {
        string name = type.ToString();
        if (!names.Contains(name))
          names.Add(name);
      }
      return new StandardValuesCollection(names);
    }
  }
}
