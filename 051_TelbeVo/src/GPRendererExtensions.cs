/*
 * Appends a style's name to a control's class attribute, keeping any classes the control already
 * has.
 */
using System;
using System.Web;
using AlfaCore;
using ObdaLix;
using PrideRen;
using PrideRen.Html;
using Newtonsoft.Json;

namespace TelbeVo
{
    public static class GPRendererExtensions
    {
        public static void AddToHtml(this AlfaCore.GPStyle thisObj, GenericControl parentControl)
        {
            string lanClassStr = "";
            Object lanClass = parentControl.Attributes["class"];
            if (lanClass != null)
            {
                // A trailing space separates the existing classes from the new name; with no class
                // attribute, the name is written alone.
                lanClassStr = (string)lanClass + " ";
            }
            lanClassStr += thisObj.Name;
            parentControl.Attributes["class"] = lanClassStr;
        }

    }
}
