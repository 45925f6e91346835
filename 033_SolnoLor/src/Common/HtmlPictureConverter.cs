/*
 * Maps picture names, with or without an "Icon:" prefix, to CSS class strings: three status names
 * become size-18 state icon classes, e.g. "A_Status" gives "ico18 ico18-state-green", and any
 * other name is returned unchanged.
 */
using System;

namespace SolnoLor.Common
{
  public class HtmlPictureConverter
  {

    public static string Convert2Css(string aPicName)
    {
      if (aPicName.StartsWith("Icon:"))
        aPicName = aPicName.Replace("Icon:", "");

      switch (aPicName)
      {
        case "A_Status":
          return string.Format("ico{0} ico{0}-state-green", 18);
        case "P_Status":
          return string.Format("ico{0} ico{0}-state-blue", 18);
        case "R_Status":
          return string.Format("ico{0} ico{0}-state-red", 18);
        default:
          return aPicName;
      }
    }
  }
}
