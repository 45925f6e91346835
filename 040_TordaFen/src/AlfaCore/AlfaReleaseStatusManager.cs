using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;

using QuanoLix;

using AlfaCore.UIThemes.Models;

namespace AlfaCore;

/// <summary>
/// AlfaReleaseStatusManager
/// </summary>
public class AlfaReleaseStatusManager
{
    public static string XMLOBJECT = "ReleaseStatusDefs";

    private AlfaModelSource ms;

    protected bool bInitialized;

    protected AlfaStrArray errorMessages = new();

    private ArrayList releaseStatusSet = new();

    protected Hashtable properties = new();

    public AlfaReleaseStatusManager() {}

    public AlfaReleaseStatusManager(AlfaModelSource aMS)
    {
        ms = aMS;
    }

    /// <summary>
    /// Error messages.
    /// </summary>
    public AlfaStrArray ErrorMessages { get { return errorMessages; } }

    /// <summary>
    /// The list of ReleaseStatusDef.
    /// </summary>
    public ArrayList ReleaseStatusSet { get { return releaseStatusSet; } }

    /// <summary>
    /// True if it is initialized
    /// </summary>
    public bool IsInitialized { get { return bInitialized; } }

    /// <summary>
    /// Returnerar värdet i Properties[aPropName], eller "" om den inte finns.
    /// </summary>
    /// <param name="aPropName"></param>
    /// <returns></returns>
    public string GetProperty(string aPropName)
    {
        // A property holds only a non-empty string, so "" here always means the name was not
        // present.
        string retStr = (string)properties[aPropName];

        if (retStr == null)
        {
            return "";
        }

        return retStr;
    }

    public AlfaStrArray GetObjectStatusSet(string aClassName)
    {
        AlfaReleaseStatusDef def = GetReleaseStatusDef(aClassName);
        // GetReleaseStatusDef already retries with the parsed name, so this second attempt parses
        // a name that has already been parsed once.
        if (def == null)
        {
            string stereotype = "";

            aClassName = AlfaClass.ParseClassName(aClassName, ref stereotype);

            def = GetReleaseStatusDef(aClassName);
        }

        if (def == null)
        {
            return new AlfaStrArray();
        }

        return new AlfaStrArray(def.StatusSet, ',');
    }

    public AlfaStrArray GetObjectStatusSet(AlfaReference aSemRef)
    {
        AlfaInstance sem = ms.GetInstance(aSemRef);
        if (sem == null)
        {
            return new AlfaStrArray();
        }

        string cName = sem.ClassAndStereotypeName;
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(cName);
        if (rDef == null)
        {
            string stereotype = "";
            cName = AlfaClass.ParseClassName(cName, ref stereotype);

            rDef = GetReleaseStatusDef(cName);
        }

        if (rDef == null)
        {
            return new AlfaStrArray();
        }

        return new AlfaStrArray(rDef.StatusSet, ',');
    }

    public void Init(AlfaModelSource aMs)
    {
        ms = aMs;

        // Definitions and properties are cleared before reading so a repeated Init does not
        // duplicate them or keep values read on an earlier Init.
        releaseStatusSet.Clear();
        properties.Clear();
        try
        {
            ReadReleaseDefs();
            bInitialized = true;
        }
        catch (Exception e)
        {
            // Failures are collected in ErrorMessages rather than thrown, so callers must check
            // IsInitialized or ErrorMessages after Init.
            string errMsg = "Release status manager initialization error: ";
            errMsg += e.Message;
            errorMessages.Add(errMsg);

            bInitialized = false;
        }
    }

    private void ReadReleaseDefs()
    {
        var xmlObj = ms.ViewManager.GetXmlObjectDef(XMLOBJECT);
        if (xmlObj == null)
        {
            return;
        }
        string xmlStr = xmlObj.XmlDef;
        if (string.IsNullOrWhiteSpace(xmlStr))
        {
            return;
        }

        MemoryStream mstream = null;
        StreamWriter textWriter = null;
        XmlTextReader xmlReader = null;

        try
        {
            mstream = new MemoryStream();
            // The writer stays open until finally; closing it earlier would also close the memory
            // stream the reader still needs.
            textWriter = new StreamWriter(mstream);
            textWriter.Write(xmlStr);
            textWriter.Flush();
            // The stream is rewound after writing, otherwise the reader would start at the end and
            // see no XML.
            mstream.Position = 0;

            xmlReader = new XmlTextReader(mstream);

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == AlfaReleaseStatusDef.XMLTAG)
                        {
                            AlfaReleaseStatusDef rDef = new AlfaReleaseStatusDef();
                            rDef.ReadXml(xmlReader);
                            releaseStatusSet.Add(rDef);
                        }
                        if (xmlReader.Name == "Property")
                        {
                            ReadProperty(xmlReader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Reading stops at the first end tag, so only definitions and properties
                        // before the root's closing tag are loaded; anything after it is ignored.
                        return;
                }
            }
        }
        finally
        {
            // Close file.
            if (mstream != null)
            {
                mstream.Close();
            }

            if (textWriter != null)
            {
                textWriter.Close();
            }

            // Close file.
            if (xmlReader != null)
            {
                xmlReader.Close();
            }

            // Apply current UI theme if set
            ApplyTheme(xmlObj);
        }
    }
    private void ApplyTheme(AlfaXmlObject aXmlObj)
    {
        // The current user's theme reference is looked up once and reused for every status style.
        AlfaReference thRef = ms.User.GetCurrentUIThemeReference(ms);

        // Release status UI  theme
        foreach (object rs in releaseStatusSet)
        {
            foreach (AlfaReleaseStatus rsStatus in ((AlfaReleaseStatusDef)rs).Statuses)
            {
                if (!string.IsNullOrWhiteSpace(rsStatus.UIStyle))
                {
                    string[] splitStr = rsStatus.UIStyle.Split(':');
                    // Only a "group:name" style with exactly one colon is themed; a value with no
                    // colon or with more than one keeps its colours unchanged.
                    if (splitStr.Count() == 2)
                    {
                        // Apply the current theme's styles
                        foreach (EffectiveUIStyleAttribute effStyle in ms.ThemeManager.GetCurrentStyle(thRef, splitStr[0], splitStr[1]))
                        {
                            switch (effStyle.StyleType)
                            {
                                case UIStyleType.BackgroundColor:
                                    rsStatus.BgColor = AlfaColorTranslator.FromHtml(effStyle.Value);
                                    break;
                                case UIStyleType.Color:
                                    rsStatus.FgColor = AlfaColorTranslator.FromHtml(effStyle.Value);
                                    break;
                                case UIStyleType.BorderColor:
                                    rsStatus.BorderColor = AlfaColorTranslator.FromHtml(effStyle.Value);
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }

    public void ReadProperty(XmlTextReader reader)
    {
        string name = "";
        string pvalue = "";
        for (int i = 0; i < reader.AttributeCount; i++)
        {
            reader.MoveToAttribute(i);

            if (reader.Name == "Name")
            {
                name = reader.Value;
            }
            else if (reader.Name == "Value")
            {
                pvalue = reader.Value;
            }
        }
        reader.MoveToElement();

        // A property is kept only when both name and value are non-empty, and the first occurrence
        // of a name wins; later duplicates are dropped.
        if (name != "" && pvalue != "")
        {
            if (!properties.ContainsKey (name))
            {
                properties.Add(name, pvalue);
            }
        }
    }

    public AlfaStrArray GetChangeToReleaseStatuses (AlfaReference aSemRef)
    {
        AlfaInstance sem = ms.GetInstance(aSemRef);
        if (sem == null)
        {
            return new AlfaStrArray();
        }
        return GetChangeToReleaseStatuses(sem);
    }

    public AlfaStrArray GetChangeToReleaseStatuses(AlfaInstance anInst)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(anInst);

        if (rDef == null)
        {
            return new AlfaStrArray();
        }

        // Admin users may move to any status in the set, regardless of the object's current
        // status.
        if (ms.RightsManager.IsAdminUser())
        {
            return new AlfaStrArray(rDef.StatusSet, ',');
        }

        AlfaStrValue stateVal = anInst.GetStrValue("Status");

        // Without a Status value there is no starting point for a transition, so no changes are
        // offered.
        if (stateVal == null) return new AlfaStrArray();
        
        return rDef.GetChangeToStatusSet(stateVal.ToString());
    }

    /// <summary>
    /// Getting the release status definition to the given semantic reference
    /// Returns null if the object type has no release status definition.
    /// </summary>
    /// <param name="aSemRef">a semantic reference object to request for</param>
    /// <returns>AlfaReleaseStatusDef object - the release status definition for the given object type, if defined.
    /// null if the object type has no release status definition.</returns>
    public AlfaReleaseStatusDef GetReleaseStatusDef(AlfaReference aSemRef)
    {
        AlfaInstance sem = ms.GetInstance(aSemRef);
        if (sem == null)
        {
            return null;
        }

        return GetReleaseStatusDef(sem);
    }

    /// <summary>
    /// Getting the release status definition to the given semantic instance
    /// Returns null if the instance has no release status definition.
    /// </summary>
    /// <param name="anInst">a semantic instance to request for</param>
    /// <returns>AlfaReleaseStatusDef object - the release status definition for the given instance, if defined.
    /// null if the object type has no release status definition.</returns>
    public AlfaReleaseStatusDef GetReleaseStatusDef(AlfaInstance anInst)
    {
        string cName = anInst.ClassAndStereotypeName;

        return GetReleaseStatusDef(cName);
    }

    public void ChangeObjectsStatus(AlfaReference aSemRef, string newStatus, string changeComment)
    {
        // The object is fetched for update because both Status and StatusHistory are written to
        // it.
        AlfaInstance sem = ms.GetInstanceForUpdate(aSemRef);
        if (sem == null)
        {
            return;
        }
        // The new status is written before the history check, so it is still saved when the object
        // has no StatusHistory attribute; only the history entry is skipped in that case.
        sem.PutValue("Status", newStatus);
        DateTime now = DateTime.Now;

        AlfaTextValue histVal = sem.GetTextValue("StatusHistory");

        if (histVal == null) return;
        
        string hist = histVal.Datum;
        // A line break is added only when there is earlier history, so the first entry does not
        // begin with an empty line.
        if (histVal.Defined())
        {
            hist += "\r\n";
        }

        string mmuser = ms.GetUserTrackingName();
        // The entry uses local time and the current culture's short date and long time formats, so
        // the layout of history lines depends on the machine's culture.
        string comment = newStatus + " " + now.ToShortDateString() + " " + now.ToLongTimeString();
        comment += " - " + mmuser;
        // A null comment passes this check and is appended as an empty line after the entry
        // header.
        if (changeComment != "")
        {
            comment += "\r\n" + changeComment;
        }
        hist += comment;
        sem.PutValue("StatusHistory", hist);
    }

    /// <summary>
    /// Returns the AlfaReleaseStatusDef object corresponding to the given class name, or null if it is not defined.
    /// </summary>
    /// <param name="aClassName"> a class name</param>
    /// <returns> AlfaReleaseStatusDef object corresponding to the given class name, or null if it is not defined </returns>
    public AlfaReleaseStatusDef GetReleaseStatusDef(string aClassName)
    {
        // The first definition whose ClassNames contains the exact name wins, so the order of
        // definitions in the XML decides between overlaps.
        for (int i = 0; i < releaseStatusSet.Count; i++)
        {
            AlfaReleaseStatusDef rDef = (AlfaReleaseStatusDef)releaseStatusSet[i];
            if (rDef.ClassNames.IndexOf(aClassName) != -1)
            {
                return rDef;
            }
        }
        // Falls back to the name returned by ParseClassName, but only when that differs from the
        // given name, to avoid repeating the same search.
        string stereotype = "";
        string superClassName = AlfaClass.ParseClassName(aClassName, ref stereotype);

        if (superClassName != aClassName)
        {
            for (int i = 0; i < releaseStatusSet.Count; i++)
            {
                AlfaReleaseStatusDef rDef = (AlfaReleaseStatusDef)releaseStatusSet[i];
                if (rDef.ClassNames.IndexOf(superClassName) != -1)
                {
                    return rDef;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns TRUE if the user has edit rights to the object.
    /// </summary>
    /// <param name="aRef">The semantic reference to the object to check</param>
    /// <returns></returns>
    public bool HasEditRights(AlfaReference aRef)
    {
        AlfaInstance anInst = ms.GetInstance(aRef);
        if (anInst == null)
        {
            return false;
        }


        return HasEditRights(anInst);
    }

    /// <summary>
    /// Returns TRUE if the user has edit rights to the object.
    /// </summary>
    /// <param name="anInst">The instance to check</param>
    /// <returns></returns>
    public bool HasEditRights(AlfaInstance anInst)
    {
        if (ms.RightsManager.IsAdminUser())
        {
            return true;
        }

        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(anInst);

        // Objects whose class has no release status definition, or which have no status yet, are
        // never locked for edit.
        if (rDef == null)
        {
            return true;
        }

        AlfaStrValue stateVal = anInst.GetStrValue("Status");

        if ((stateVal == null) || (!stateVal.Defined()))
        {
            return true;
        }

        AlfaStrArray editables = new AlfaStrArray(rDef.EditableStatusSet, ',');
        // A status counts as editable only when it appears exactly in the comma-separated
        // EditableStatusSet.
        if (editables.IndexOf(stateVal.Datum) != -1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns TRUE if the user has 'delete' rights to the object.
    /// </summary>
    /// <param name="aRef">The semantic reference to the object to check</param>
    /// <returns></returns>
    public bool HasDeleteRights(AlfaReference aRef)
    {
        AlfaInstance anInst = ms.GetInstance(aRef);
        if (anInst == null)
        {
            return false;
        }
        return HasDeleteRights(anInst);
    }

    /// <summary>
    /// Returns TRUE if the user has 'delete' rights to the object.
    /// </summary>
    /// <param name="anInst">The instance to check</param>
    /// <returns></returns>
    public bool HasDeleteRights(AlfaInstance anInst)
    {
        if (ms.RightsManager.IsAdminUser())
        {
            return true;
        }

        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(anInst);

        if (rDef == null)
        {
            return true;
        }

        AlfaStrValue stateVal = anInst.GetStrValue("Status");

        if ((stateVal == null) || (!stateVal.Defined()))
        {
            return true;
        }

        AlfaStrArray retireds = new AlfaStrArray(rDef.RetiredStatusSet, ',');
        // Deleting is allowed only in a retired status, for example RetiredStatusSet
        // "Retired,Obsolete" permits deletion of an object whose Status is "Obsolete".
        if (retireds.IndexOf(stateVal.Datum) != -1)
        {
            return true;
        }

        return false;
    }

    public string GetObjectDefaultStatus(string aClassName)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(aClassName);

        if (rDef == null)
        {
            return "";
        }

        return rDef.DefaultStatus;
    }

    public AlfaStrArray GetObjectAllStatuses(string aClassName)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(aClassName);

        if (rDef == null)
        {
            return new AlfaStrArray();
        }

        return new AlfaStrArray(rDef.StatusSet, ',');
    }

    public string GetRetiredStatusSet(string aClassName)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(aClassName);

        if (rDef == null)
        {
            return "";
        }

        return rDef.RetiredStatusSet;
    }

    public string GetEditableStatusSet(string aClassName)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(aClassName);

        if (rDef == null)
        {
            return "";
        }

        return rDef.EditableStatusSet;
    }

    public string GetDefaultStatus(string aClassName)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(aClassName);

        if (rDef == null)
        {
            return "";
        }

        return rDef.DefaultStatus;
    }

    public string GetRedefinedStatus(string aClassName)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(aClassName);

        if (rDef == null)
        {
            return "";
        }

        return rDef.RedefinedStatus;
    }

    public string GetApprovedStatus(string aClassName)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(aClassName);

        if (rDef == null)
        {
            return "";
        }

        return rDef.ApprovedStatus;
    }

    public string GetPrivateStatus(string aClassName)
    {
        AlfaReleaseStatusDef rDef = GetReleaseStatusDef(aClassName);

        if (rDef == null)
        {
            return "";
        }

        return rDef.PrivateStatus;
    }
}
