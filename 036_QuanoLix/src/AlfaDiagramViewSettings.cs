using System;
using System.Xml;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Ïðåäîñòàâëåíèå íàñòðîåê ïðîñìîòðà äèàãðàììû, îïðåäåëÿþùèõ âèäèìîñòü îáúåêòîâ
/// </summary>
/// 
namespace QuanoLix
{
    /// <summary>
    /// Íàñòðîéêè ïðîñìîòðà äèàãðàììû, îïðåäåëÿþùèå âèäèìîñòü îáúåêòîâ
    /// </summary>
    public class AlfaDiagramViewSettings : IAlfaXmlSerializable
    {
        private AlfaDiagramDescription diagramDef = null;
        [JsonPropertyAttribute]
        private ArrayList nodes = new ArrayList();
        private ArrayList connections = new ArrayList();
        private ArrayList groups = new ArrayList();

        /// <summary>
        /// Ñîçäàåò èíñòàíö AlfaDiagramViewSettings
        /// </summary>
        public AlfaDiagramViewSettings()
        {
        }

        [JsonIgnore]
        public string XmlElementTag => "ViewSettings";

        [JsonIgnore]
        /// <summary>
        /// exemplar òèïà AlfaDiagramDescription. ×åðåç åãî çíà÷åíèå êëàññ ïîëó÷àåò ñðåäñòâà
        /// äëÿ çàäàíèÿ âèäèìîñòè óçëîâ è ñâÿçåé, è îïðåäåëÿåò èç ñâîéñòâ è àòðèáóòîâ
        /// </summary>
        public AlfaDiagramDescription DiagramDef
        {
            get => diagramDef;
            set
            {
                diagramDef = value;
                // Reapplies any setting strings that were read from XML before the diagram was
                // known, turning them into the matching diagram objects.
                ConvertFromStrings(); // ÷òî áû ïðåðâàòü ðàáîòó, åñëè ñðàáîòàëî íà ñðîííåé ñòàäèè
            }
        }


        /// <summary>
        /// Âûïîëíÿåò ïðîâåðêó, îïðåäåëÿþùóþ âèäèìîñòü óçëà
        /// </summary>
        /// <param name="anObject">îáúåêò, äëÿ êîòîðîãî ïðîâåðÿåòñÿ âèäèìîñòü (òèïà 
        /// AlfaNodeDescription, AlfaConnectionDescription ëèáî AlfaNodeGroup)</param>
        /// <returns>true åñëè îáúåêò âèäèìûé</returns>
        public bool IsVisible(object anObject)
        {
            // Membership is tested with IndexOf, so it relies on the element types' Equals; any
            // object of another type is reported as not visible.
            if (anObject is AlfaNodeDescription)
                return (nodes.IndexOf(anObject) == -1);

            if (anObject is AlfaConnectionDescription)
                return (connections.IndexOf(anObject) == -1);

            if (anObject is AlfaNodeGroup)
                return groups.IndexOf(anObject) == -1;

            return false;
        }

        /// <summary>
        /// Âûïîëíÿåò ïðîâåðêó, îïðåäåëÿþùóþ âèäèìîñòü óçëà
        /// </summary>
        /// <param name="anObject">îáúåêò, äëÿ êîòîðîãî ïðîâåðÿåòñÿ âèäèìîñòü (òèïà 
        /// AlfaDiagramNode, AlfaDiagramLink)</param>
        /// <returns>true åñëè îáúåêò âèäèìûé</returns>
        public bool IsVisible(AlfaDiagramNode node)
        {
            // A group item's visibility depends only on its group; a group item with no group is
            // always shown.
            if (node.IsGroupItem == true && node.NodeGroup != null)
                return (groups.IndexOf(node.NodeGroup) == -1);

            // A node without a description cannot be listed as hidden, so it is treated as
            // visible.
            return node.IsGroupItem || node.NodeDef == null || (nodes.IndexOf(node.NodeDef) == -1);
        }

        /// <summary>
        /// Âûïîëíÿåò ïðîâåðêó, îïðåäåëÿþùóþ âèäèìîñòü ñâÿçè
        /// </summary>
        /// <param name="anObject">îáúåêò, äëÿ êîòîðîãî ïðîâåðÿåòñÿ âèäèìîñòü (òèïà 
        /// AlfaDiagramLink)</param>
        /// <returns>true åñëè îáúåêò âèäèìûé</returns>
        public bool IsVisible(AlfaDiagramLink link)
        {
            // Links without a connection description are always visible.
            return link.ConDef == null || connections.IndexOf(link.ConDef) == -1;
        }

        /// <summary>
        /// Ïðèñâàèâàåò ö¹ òàáëèöó îáúåêòîâ äèàãðàììû, êîòîðûå íå äîëæíû îòîáðàæàòüñÿ.
        /// </summary>
        /// <param name="invisibleObjects">òàáëèöà, ñîäåðæàùàÿ ñïèñêè óçëîâ, ðåáåð
        /// è ÷èñåë. Êàæäàÿ èç ñòðîê ñîäåðæèò ñïèñîê óçëîâ, ñâÿçåé ëèáî îäèí íîìåð 
        /// ãðóïïû óçëîâ, ðàçäåëåííûõ çàïÿòûìè</param>
        public void Set(AlfaStrArray invisibleObjects)
        {
            // Strings cannot be resolved without a diagram, so the call is ignored and the current
            // lists stay as they are.
            if (diagramDef == null) return;

            // Replaces the previous settings rather than merging with them.
            nodes.Clear();
            connections.Clear();
            groups.Clear();
            for (int i = 0; i < invisibleObjects.Count; ++i)
            {
                string s = invisibleObjects[i];
                // Lookup order matters: a string that matches a node is never tested as a group or
                // connection, and a string that matches nothing is dropped without notice.
                object o2 = diagramDef.Nodes.FindByCommaString(s);
                if (o2 != null)
                {
                    nodes.Add(o2);
                    continue;
                }

                o2 = diagramDef.Nodes.FindNodeGroup(s);
                if (o2 != null)
                {
                    groups.Add(o2);
                    continue;
                }

                o2 = diagramDef.Connections.FindByCommaString(s);
                if (o2 != null)
                {
                    connections.Add(o2);
                    continue;
                }
            }
        }

        /// <summary>
        /// Îáðàòíàÿ êîíâåðòàöèÿ. Èñïîëüçóåòñÿ òîëüêî â ñëó÷àå åñëè â ïðîöåññå ÷òåíèÿ XML
        /// DiagramDef áûë çàäàí ðàíüøå ÷åì áûëè çàãðóæåíû õàðàêòåðèñòèêè îáúåêòîâ
        /// </summary>
        public void ConvertFromStrings()
        {
            // After ReadXml, the nodes list holds raw strings; anything that is not a string is
            // already resolved and is skipped here.
            AlfaStrArray strings = new AlfaStrArray();
            for (int i = 0; i < nodes.Count; i++)
            {
                string s = nodes[i] as string;
                if (s != null) strings.Add(s);
            }
            // An empty string list is not passed to Set, so the lists are not cleared needlessly.
            if (strings.Count > 0) Set(strings);
        }


        /// <summary>
        /// Ïðèñâàèâàåò òàáëèöó îáúåêòîâ äèàãðàììû, êîòîðûå íå äîëæíû îòîáðàæàòüñÿ.
        /// </summary>
        /// <param name="invisibleObjects">òàáëèöà, ñîäåðæàùàÿ ñïèñêè îáúåêòîâ (òèïà object), 
        /// åñëè îáúåêòû òèïà AlfaToString, òî çíà÷åíèå ñâîéñòâà Image ãåíåðèðóåòñÿ
        /// àâòîìàòè÷åñêè è çàäàåò çíà÷åíèå äëÿ âèäèìîñòè â UI</param>
        public void SetToStringObjects(AlfaToStringArray invisibleObjects)
        {
            if (diagramDef == null) return;

            // The list replaces all settings; entries whose Object is not a node, group or
            // connection are ignored.
            Reset();
            for (int i = 0; i < invisibleObjects.Count; ++i)
            {
                object objectImage = invisibleObjects[i].Object;
                if (objectImage is AlfaNodeDescription)
                {
                    nodes.Add(objectImage);
                    continue;
                }
                else if (objectImage is AlfaNodeGroup)
                {
                    groups.Add(objectImage);
                    continue;
                }
                else if (objectImage is AlfaConnectionDescription)
                {
                    connections.Add(objectImage);
                    continue;
                }
            }
        }

        /// <summary>
        /// Ïîëó÷àåò ñòðîêîâûé ñïèñîê îáúåêòîâ
        /// </summary>
        /// <returns>ñïèñîê îáúåêòîâ â âèäå AlfaStrArray</returns>
        public AlfaStrArray GetObjectStrings()
        {
            // The cast assumes the lists hold resolved objects; if unresolved strings from ReadXml
            // are still present, it throws InvalidCastException.
            AlfaStrArray result = new AlfaStrArray();
            int i;
            // Output order is nodes, then groups, then connections; Set resolves each string
            // separately, so the order does not affect reading back.
            for (i = 0; i < nodes.Count; i++)
            {
                string s = ((AlfaNodeDescription)nodes[i]).ToCommaString();
                result.Add(s);
            }

            for (i = 0; i < groups.Count; i++)
            {
                string s = ((AlfaNodeGroup)groups[i]).ToCommaString();
                result.Add(s);
            }

            for (i = 0; i < connections.Count; i++)
            {
                string s = ((AlfaConnectionDescription)connections[i]).ToCommaString();
                result.Add(s);
            }

            return result;
        }

        /// <summary>
        /// Ïîëó÷àåò ñòðîêîâûé ñïèñîê îáúåêòîâ
        /// </summary>
        /// <returns>ñïèñîê îáúåêòîâ â âèäå AlfaStrArray</returns>
        public AlfaStrArray GetFullStrings()
        {
            AlfaStrArray result = new AlfaStrArray();

            int i;
            for (i = 0; i < nodes.Count; i++)
            {
                AlfaNodeDescription node = (AlfaNodeDescription)nodes[i];
                // Each entry looks like "ShowName|commastring", for example "Pump|3,7".
                string s = node.ShowName;
                s += '|';
                s += node.ToCommaString();
                result.Add(s);
            }

            for (i = 0; i < groups.Count; i++)
            {
                AlfaNodeGroup node = (AlfaNodeGroup)groups[i];
                string s = node.ShowName;
                s += '|';
                s += node.ToCommaString();
                result.Add(s);
            }

            for (i = 0; i < connections.Count; i++)
            {
                AlfaConnectionDescription node = (AlfaConnectionDescription)connections[i];
                string s = node.ShowName;
                s += '|';
                s += node.ToCommaString();
                result.Add(s);
            }

            return result;
        }

        /// <summary>
        /// Ïîëó÷àåò ñòðîêîâûé ñïèñîê îáúåêòîâ
        /// </summary>
        /// <returns>ñïèñîê îáúåêòîâ â âèäå AlfaStrArray</returns>
        public AlfaToStringArray GetToStringObjects()
        {
            AlfaToStringArray result = new AlfaToStringArray();
            int i;

            for (i = 0; i < nodes.Count; i++)
            {
                AlfaNodeDescription node = (AlfaNodeDescription)nodes[i];
                // The display name becomes the Image, so sorting AlfaToString items orders them by
                // name.
                AlfaToString s = new AlfaToString(node, node.ShowName);
                result.Add(s);
            }

            for (i = 0; i < groups.Count; i++)
            {
                AlfaNodeGroup node = (AlfaNodeGroup)groups[i];
                AlfaToString s = new AlfaToString(node, node.ShowName);
                result.Add(s);
            }

            for (i = 0; i < connections.Count; i++)
            {
                AlfaConnectionDescription node = (AlfaConnectionDescription)connections[i];
                AlfaToString s = new AlfaToString(node, node.ShowName);
                result.Add(s);
            }

            return result;
        }

        /// <summary>
        /// Ñáðàñûâàåò âñå íàñòðîéêè âèäèìîñòè
        /// </summary>
        protected void Reset()
        {
            nodes.Clear();
            connections.Clear();
            groups.Clear();
        }

        /// <summary>
        ///  ×èòàåò íàñòðîéêè âèäèìîñòè è òàáëèöó îáúåêòîâ, êîòîðûå íå äîëæíû îòîáðàæàòüñÿ èç
        /// XML-äîêóìåíòà
        /// </summary>
        /// <param name="reader">ýëåìåíò ÷òåíèÿ XML</param>
        public void ReadXml(XmlReader reader)
        {
            // Existing settings are discarded even when the element is empty.
            Reset();
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only the Text attribute is kept, stored as a raw string in nodes until a
                        // diagram is set and ConvertFromStrings sorts it into nodes, groups or
                        // connections.
                        if (reader.Name == "SettingString")
                        {
                            string s = reader.GetAttribute("Text");
                            if (s != null)
                                nodes.Add(s);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        string name = reader.Name;
                        // Stops at the closing tag so the outer reader can carry on; a nested
                        // element with this name would also end reading.
                        if (name == "ViewSettings")
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Çàïèñûâàåò íàñòðîåêè âèäèìîñòè è òàáëèöó îáúåêòîâ, êîòîðûå íå äîëæíû îòîáðàæàòüñÿ â
        /// XML-äîêóìåíò
        /// </summary>
        /// <param name="writer">ýëåìåíò çàïèñè XML</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XmlElementTag);
            // Writes the comma strings without display names, which is the form that Set resolves.
            AlfaStrArray objectStrings = GetObjectStrings();
            for (int i = 0; i < objectStrings.Count; i++)
            {
                writer.WriteStartElement("SettingString");
                writer.WriteAttributeString("Text", objectStrings[i]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// ÏÐ. Öåëåâîå íàçíà÷åíèå êëàññà?
    /// </summary>
    public class AlfaToString : IComparable
    {
        private object obj;
        private string stringImage = "";

        /// <summary>
        /// Ñîçäàåò èíñòàíö AlfaToString
        /// </summary>
        public AlfaToString()
        {
        }

        /// <summary>
        /// Ñîçäàåò èíñòàíö AlfaToString
        /// </summary>
        /// <param name="anObject">îáúåêò</param>
        /// <param name="anImage">ñòðîêà</param>
        public AlfaToString(object anObject, string anImage)
        {
            obj = anObject;
            stringImage = anImage;
        }

        /// <summary>
        /// Ñîçäàåò èíñòàíö AlfaToString
        /// </summary>
        /// <param name="anObject">îáúåêò</param>
        public AlfaToString(object anObject)
        {
            obj = anObject;
            // Throws if anObject is null.
            stringImage = obj.ToString();
        }

        /// <summary>
        /// Óñòàíàâëèâàåò è ïîëó÷àåò çíà÷åíèå îáúåêòà
        /// </summary>
        public object Object => obj;

        /// <summary>
        /// Óñòàíàâëèâàåò è ïîëó÷àåò ñòðîêîâûé îáúåêò
        /// </summary>
        public string Image
        {
            get => stringImage;
            set => stringImage = value;
        }

        /// <summary>
        /// Ïåðåîïðåäåëÿåò ñîçäàíèå ñòðîêîâîãî îáðàçà
        /// </summary>
        /// <returns>ñòðîêîâûé îáðàç</returns>
        public override string ToString()
        {
            return stringImage;
        }

        /// <summary>
        /// Ïåðåîïðåäåëÿåò ìåòîä ñðàâíåíèÿ
        /// </summary>
        /// <param name="obj">îáúåêò, áóäåò ñðàâíèâàòüñÿ ñ òåêóùèì</param>
        /// <returns>true, åñëè îáúåêò ðàâåí òåêóùåìó</returns>
        public override bool Equals(object obj)
        {
            // Equality compares the wrapped objects, not their display text, yet a plain string
            // compares equal when it matches the Image.
            if (obj == null) return false;

            if (obj == this) return true;
            if (obj is AlfaToString)
            {
                AlfaToString second = (AlfaToString)obj;
                return this.obj.Equals(second.obj);
            }

            if (obj is string)
                return stringImage == (string)obj;
            return false;
        }

        /// <summary>
        /// Êîäèðîâêà õýøèðîâàíèÿ
        /// </summary>
        /// <returns>>ñòðîêîâûé îáðàç, âû÷èñëåííûé èç îáúåêòà</returns>
        public override int GetHashCode()
        {
            // Hashes the Image while Equals compares the wrapped objects, so two equal items with
            // different Images give different hash codes.
            return stringImage.GetHashCode();
        }

        /// <summary>
        /// Íåîáõîäèì äëÿ ñîðòèðîâêè
        /// </summary>
        /// <param name="obj">ñðàâíèâàåìûé îáúåêò</param>
        /// <returns>àëôàâèòíûé ïîðÿäîê</returns>
        public int CompareTo(object obj)
        {
            if (obj is AlfaToString)
            {
                AlfaToString a = (AlfaToString)obj;
                return stringImage.CompareTo(a.stringImage);
            }
            // Comparing with anything other than AlfaToString throws.
            throw new ArgumentException();
        }
    }

    public class AlfaToStringArray : List<AlfaToString>
    {
        public AlfaToStringArray()
        {
        }

        public AlfaToStringArray(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Matching uses AlfaToString.Equals, so obj may be either another wrapper (same object) or
        /// a string (same Image).
        /// </summary>
        public int IndexOf(object obj)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Equals(obj)) return i;
            return -1;
        }

        /// <summary>
        /// Returns the items of this list that are absent from array, for example [A,B,C] minus [B]
        /// gives [A,C]; order is kept and the cost is O(n·m).
        /// </summary>
        public AlfaToStringArray Difference(AlfaToStringArray array)
        {
            AlfaToStringArray result = new AlfaToStringArray(this.Count);
            for (int i = 0; i < this.Count; i++)
                if (array.IndexOf(this[i]) == -1) result.Add(this[i]);
            return result;
        }

        /// <summary>
        /// Íàõîäèò ïåðâûé èíäåêñ ýëåìåíòà ìàññèâà íà èìåþùåãî àíàëîãè÷íûé îáúåêò
        /// </summary>
        /// <param name="anObject"></param>
        /// <returns></returns>
        public int IndexOfStringObject(object anObject)
        {
            // Compares each wrapped object directly against anObject; throws if any item wraps
            // null.
            for (int i = 0; i < Count; i++)
                if (this[i].Object.Equals(anObject)) return i;
            return -1;
        }
    }
}
