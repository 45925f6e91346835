/*
 * Keeps one process-wide, ordered list of object lifecycle phases and answers lookups about them
 * by name or by position. Init fills the shared list under a lock, once per thread culture. It
 * takes phases from the ObjectState enum when the model defines one, and otherwise from an XML
 * object definition. Every public lookup calls Init first, so callers need no separate setup call.
 * Positions carry meaning: index 0 is treated as retired, 1 as active and 2 as plan, and the name
 * and color helpers fall back to fixed values when the list is too short.
 */
using QuanoLix;
using System.Xml;
using System.Drawing;
using System.Threading;
using System.IO;

namespace AlfaCore
{
    public class ObjectStateManager
    {
        public static string XMLOBJECT = "ObjectStateManager";
        /// <summary>
        /// True until the first Init gets past its guard, and set again when the current thread
        /// culture differs from the one the list was built for, so the next call rebuilds.
        /// </summary>
        private static bool bInit = true;
        /// <summary>
        /// Shared by all callers and contexts; its order alone decides which phase counts as
        /// retired, active or plan.
        /// </summary>
        private static ObjectPhaseArray phases = new ObjectPhaseArray();
        /// <summary>
        /// Used only as the lock object that serializes rebuilds of phases.
        /// </summary>
        private static AlfaReference mutex = AlfaReference.Empty;
        public static string ObjectStateAttr = "ObjectState";
        public static string ObjectStateEnum = "ObjectState";
        /// <summary>
        /// Culture id captured at type initialization and after each rebuild; Init compares it with
        /// the calling thread's culture.
        /// </summary>
        private static int curCulture = Thread.CurrentThread.CurrentCulture.LCID;

        public static void Init(IAlfaContext aCntx)
        {
            lock (mutex)
            {
                // A call from a thread whose culture id differs from the stored one (for example
                // 1033 stored, 1031 current) forces a full rebuild.
                if (curCulture != Thread.CurrentThread.CurrentCulture.LCID)
                {
                    bInit = true;
                }
                if (!bInit) return;
                // The flag is cleared before loading, so if loading throws, later calls skip
                // loading until the culture changes.
                bInit = false;
                curCulture = Thread.CurrentThread.CurrentCulture.LCID;
                phases.Clear();
                // The enum takes precedence; the XML definition is consulted only when no enum
                // with this name is found.
                AlfaEnum aEnum = aCntx.ModelSource.EnumManager.FindEnum(ObjectStateEnum);
                if (aEnum != null)
                {
                    for (int i = 0; i < aEnum.Items.Count; i++)
                    {
                        var item = aEnum.Items[i];
                        // Each enum item becomes one phase in item order, so the enum's item order
                        // fixes the retired, active and plan positions.
                        var phase = new ObjectPhase()
                        {
                            Name = item.NativeValue,
                            Color = aCntx.ModelSource.EnumManager.GetBackgroundColor(item),
                            Hint = item.Hint
                        };

                        phases.Add(phase);
                    }
                    // Returning here keeps the XML definition from being appended to the phases
                    // built from the enum.
                    return;
                }
                AlfaXmlObject xmlObj = aCntx.ModelSource.ViewManager.GetXmlObjectDef(XMLOBJECT);
                // With neither source the list stays empty, and the lookups below then return
                // null, -1, gray or their fixed fallback names.
                if (xmlObj == null) return;
                string s = xmlObj.XmlDef;
                if (s != "") {
                    ReadXml(s);
                }
            }
        }

        /// <summary>
        /// Writes the definition into a memory stream and scans it node by node. Each
        /// ObjectPhase.XMLTAG element becomes a phase that reads its own content through
        /// ObjectPhase.ReadXml. The first end tag seen by this loop stops the scan.
        /// </summary>
        private static void ReadXml(string aStr)
        {
            phases.Clear(); 
            StreamWriter aSw = null;
            MemoryStream aMemStr = null;
            XmlTextReader reader = null;
            try
            {
                aMemStr = new MemoryStream();
                aSw = new StreamWriter(aMemStr);
                aSw.Write(aStr);
                aSw.Flush();
                // Rewinds the stream so the reader starts at the first byte written instead of at
                // the end.
                aMemStr.Position = 0;
                reader = new XmlTextReader(aMemStr);
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == ObjectPhase.XMLTAG)
                            {
                                ObjectPhase aPhase = new ObjectPhase();
                                aPhase.ReadXml(reader);
                                phases.Add(aPhase);

                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Returning from inside try still runs the finally block, so the
                            // stream, writer and reader are closed either way.
                            return;
                    }
                }
            }
            finally
            {
                if (aMemStr != null) aMemStr.Close();
                if (aSw != null) aSw.Close();
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Parses into a new local array that hides the static field, so the shared list is
        /// untouched. A null definition or an empty string gives an empty array.
        /// </summary>
        public static ObjectPhaseArray GetPhasesFromXml(AlfaXmlObject anXmlObj)
        {
            ObjectPhaseArray phases = new ObjectPhaseArray();
            if (anXmlObj != null)
            {
                string s = anXmlObj.XmlDef;
                if (s != "")
                {
                    using (StringReader sr = new StringReader(s))
                    {
                        using (XmlTextReader aReader = new XmlTextReader(sr))
                        {
                            aReader.MoveToElement();
                            if (!aReader.IsEmptyElement)
                            {
                                while (aReader.Read())
                                {
                                    switch (aReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            if (aReader.Name == ObjectPhase.XMLTAG)
                                            {
                                                ObjectPhase aPhase = new ObjectPhase();
                                                aPhase.ReadXml(aReader);
                                                phases.Add(aPhase);
                                            }
                                            break;
                                        case XmlNodeType.EndElement:
                                            // Unlike the private ReadXml overloads, an end tag
                                            // does not stop this loop, so phase elements after it
                                            // are still collected until the input ends.
                                            break;
                                    }
                                }
                            }

                        }
                    }
                }

            }
            return phases;
        }


        /// <summary>
        /// Reads phases from the children of the element under the reader until that element's end
        /// tag; an empty element leaves the shared list cleared.
        /// </summary>
        private static void ReadXml(XmlTextReader reader)
        {
            phases.Clear();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == ObjectPhase.XMLTAG)
                        {
                            ObjectPhase aPhase = new ObjectPhase();
                            aPhase.ReadXml(reader);
                            phases.Add(aPhase);

                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        public static ObjectPhaseArray GetPhases(IAlfaContext aCntx)
        {
            Init(aCntx);
            // Returns the shared static array itself, so later rebuilds clear and refill the same
            // object the caller holds.
            return phases;
        }
        /// <summary>
        /// Also true when the list is empty, because the loop then finds no color that differs from
        /// ObjectPhase.DefaultColor.
        /// </summary>
        public static bool OnlyDefaultColorsDefined(IAlfaContext aCntx)
        {
            Init(aCntx);
            for (int i = 0; i < phases.Count; i++)
            {
                if (phases[i].Color != ObjectPhase.DefaultColor)
                {
                    return false;
                }
            }
            return true;
        }
        public static ObjectPhase GetObjectStateDef(IAlfaContext aCntx, string aState)
        {
            Init(aCntx);
            for (int i = 0; i < phases.Count; i++)
            {
                ObjectPhase phase = phases[i];
                // Uses string equality, which is ordinal and case-sensitive; with duplicate names
                // the earliest phase wins.
                if (phase.Name == aState)
                {
                    return phase;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns phases[0] if the list has any entry and null otherwise; the loop returns on its
        /// first pass.
        /// </summary>
        public static ObjectPhase GetRetiredStateDef(IAlfaContext aCntx)
        {
            Init(aCntx);
            for (int i = 0; i < phases.Count; i++)
            {
                ObjectPhase phase = phases[i];
                if (i == 0)
                {
                    return phase;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the phase at index 1, or null when fewer than two phases exist.
        /// </summary>
        public static ObjectPhase GetActiveStateDef(IAlfaContext aCntx)
        {
            Init(aCntx);
            for (int i = 0; i < phases.Count; i++)
            {
                ObjectPhase phase = phases[i];
                if (i == 1)
                {
                    return phase;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the phase at index 2, or null when fewer than three phases exist.
        /// </summary>
        public static ObjectPhase GetPlanStateDef(IAlfaContext aCntx)
        {
            Init(aCntx);
            for (int i = 0; i < phases.Count; i++)
            {
                ObjectPhase phase = phases[i];
                if (i == 2)
                {
                    return phase;
                }
            }
            return null;
        }
        /// <summary>
        /// An unknown state comes back unchanged, e.g. "X" with no phase named "X" returns "X".
        /// </summary>
        public static string GetStateAbbreviation(IAlfaContext aCntx, string aState)
        {
            Init(aCntx);
            for (int i = 0; i < phases.Count; i++)
            {
                ObjectPhase phase = phases[i];
                if (aState == phase.Name)
                {
                    return phase.ShortName;
                }
            }
            return aState;
        }

        public static Color GetRetiredStateColor(IAlfaContext aCntx)
        {
            ObjectPhase aPhase = GetRetiredStateDef(aCntx);
            // Gray is the fallback when the list has no entry at the retired position.
            if (aPhase == null) return Color.Gray;
            return aPhase.Color;
        }
        public static Color GetActiveStateColor(IAlfaContext aCntx)
        {
            ObjectPhase aPhase = GetActiveStateDef(aCntx);
            if (aPhase == null) return Color.Gray;
            return aPhase.Color;
        }
        public static Color GetPlanStateColor(IAlfaContext aCntx)
        {
            ObjectPhase aPhase = GetPlanStateDef(aCntx);
            if (aPhase == null) return Color.Gray;
            return aPhase.Color;
        }

        /// <summary>
        /// Passing false yields Color.Empty for an unknown state, so a caller can tell a missing
        /// state from one whose configured color is gray.
        /// </summary>
        public static Color GetStateColor(IAlfaContext aCntx, string aState, bool bReturnDefaultGrey = true)
        {
            ObjectPhase aPhase = GetObjectStateDef(aCntx, aState);
            if (aPhase == null)
            {
                if (bReturnDefaultGrey)
                    return Color.Gray;
                else
                    return Color.Empty;
            }
            return aPhase.Color;
        }




        public static string GetRetiredStateName(IAlfaContext aCntx)
        {
            ObjectPhase aPhase = GetRetiredStateDef(aCntx);
            // The fixed English fallback names are used only when the list lacks that position.
            if (aPhase == null) return "Retired";
            return aPhase.Name;
        }
        public static string GetActiveStateName(IAlfaContext aCntx)
        {
            ObjectPhase aPhase = GetActiveStateDef(aCntx);
            if (aPhase == null) return "Active";
            return aPhase.Name;
        }
        public static string GetPlanStateName(IAlfaContext aCntx)
        {
            ObjectPhase aPhase = GetPlanStateDef(aCntx);
            if (aPhase == null) return "Plan";
            return aPhase.Name;
        }
        public static AlfaStrArray GetStateNames(IAlfaContext aCntx)
        {
            Init(aCntx);
            AlfaStrArray aStrArray = new AlfaStrArray();
            for (int i = 0; i < phases.Count; i++)
            {
                ObjectPhase phase = phases[i];
                aStrArray.Add(phase.Name);
            }
            return aStrArray;
        }
        public static bool IsRetiredState(IAlfaContext aCntx, string aState)
        {
            // GetStateIndex returns -1 for an unknown name, which matches none of 0, 1 or 2, so an
            // unknown state is neither retired, active nor plan.
            if (GetStateIndex(aCntx, aState) == 0) return true;
            else return false;
        }
        public static bool IsActiveState(IAlfaContext aCntx, string aState)
        {
            if (GetStateIndex(aCntx, aState) == 1) return true;
            else return false;
        }
        public static bool IsPlanState(IAlfaContext aCntx, string aState)
        {
            if (GetStateIndex(aCntx, aState) == 2) return true;
            else return false;
        }
        /// <summary>
        /// Linear search returning the index of the first phase with an equal name, or -1 when none
        /// matches.
        /// </summary>
        public static int GetStateIndex(IAlfaContext aCntx, string aState)
        {
            Init(aCntx);
            int iRet = -1;
            for (int i = 0; i < phases.Count; i++)
            {
                if (phases[i].Name == aState)
                {
                    iRet = i;
                    break;
                }
            }
            return iRet;
        }

        /// <summary>
        /// Writes the active phase's name, or "Active" when there is none, into the ObjectState
        /// property. Instances with no class, or whose class lacks that property, are left
        /// unchanged.
        /// </summary>
        public static void SetDefaultState(IAlfaContext aCntx, AlfaInstance anInst)
        {
            if (anInst.Class == null) return;
            if (anInst.Class.GetProperty(ObjectStateAttr) == null) return;
            anInst.PutValue(ObjectStateAttr, GetActiveStateName(aCntx));
        }
    }
}
