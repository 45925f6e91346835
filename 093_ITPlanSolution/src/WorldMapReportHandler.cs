/*
 * Builds the world map picture control for a view. On first use the handler fills the map with a
 * built-in image and fixed markers, then replaces the markers with those parsed by WorldMapDef
 * when the control carries an XML definition. WorldMapDef reads a WorldMap element with an
 * optional MapImage and a list of Item elements into WorldMapItem objects. Rescan then runs each
 * item's optional query to update its reference and hint before CreateMap copies the items onto
 * the map. Errors raised anywhere on this path reach OnGetMapData and are shown on the caption
 * bar.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class WorldMapReportHandler : AlfaExecutable
    {
        /// <summary>
        /// Set at the start of CreateMap, so the map is built once per handler instance, even when
        /// building failed partway.
        /// </summary>
        bool bInitialized = false;

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetMapData(AlfaPictureMap anObject)
        {
            try
            {
                if (!bInitialized)
                {
                    CreateMap(anObject);
                    // After the first build, runtime settings whose selected item is empty are
                    // cleared, so no stored default selection is restored.
                    if (anObject.RunTimeSettings.CoreSettings != null && ((PictureMapSettings)anObject.RunTimeSettings.CoreSettings).SelectedItem.IsEmpty)
                    {
                        // We dont want to restore default selections for Universal portal 
                        anObject.RunTimeSettings.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }

        protected virtual void CreateMap(AlfaPictureMap aMap)
        {
            bInitialized = true;

            // 	create default map 
            WorldMapManager.CreateDefaultMap(aMap);

            // Without an XML definition, the default map from CreateDefaultMap stays as it is.
            string xml = aMap.Control.XmlDef.Trim();
            if (string.IsNullOrEmpty(xml))
                return;

            WorldMapDef def = new WorldMapDef();
            def.ReadXml(xml);

            // Queries run before the items are copied so the map receives the references and hints
            // they produced.
            def.Rescan(this.Cntx);

            // Clear default list of items
            aMap.Items.Clear();

            for (int i = 0; i < def.Items.Count; i++)
            {
                WorldMapItem item = (WorldMapItem)def.Items[i];

                AlfaPictureMapItem mapItem = aMap.AddItem(item.Name, item.Hint, item.X, item.Y);
                mapItem.IsSelected = item.IsSelected;
                mapItem.Reference = item.Reference;
            }

            // The default image is replaced only when MapImage names an icon that the icon manager
            // finds. The image is cloned so the map holds its own copy.
            if (!string.IsNullOrEmpty(def.MapImage))
            {
                AlfaIcon icon = Cntx.ModelSource.IconManager.GetIcon(def.MapImage, AlfaIconType.OriginalImage);
                if (icon != null)
                    aMap.Image = (Image)icon.Image.Clone();
            }
        }
    }

    public class WorldMapManager
    {
        /// <summary>
        /// Sets the built-in map image from an embedded resource and adds a fixed list of markers,
        /// each with a key, a translated hint and an X and Y position.
        /// </summary>
        public static void CreateDefaultMap(AlfaPictureMap aMap)
        {
            aMap.Image = SolutionCommonUtil.ReadImageFromResource("ITPlan.Resources.Images.WorldMap.png");

            aMap.AddItem("Germany", SolTr.Translate("Germany"), 512, 123);
            aMap.AddItem("Spain", SolTr.Translate("Spain"), 461, 169);
            aMap.AddItem("Moscow", SolTr.Translate("Moscow"), 602, 95);
            aMap.AddItem("Italy", SolTr.Translate("Italy"), 525, 160);
            aMap.AddItem("NewYork", SolTr.Translate("New York"), 188, 169);
            aMap.AddItem("SunFrancisco", SolTr.Translate("San Francisco"), 0, 179);
            aMap.AddItem("SouthAfrica", SolTr.Translate("South Africa"), 556, 497);
            aMap.AddItem("Perth", SolTr.Translate("Perth"), 940, 468);
            aMap.AddItem("England", SolTr.Translate("England"), 473, 114);
            aMap.AddItem("Brazil", SolTr.Translate("Brazil"), 241, 391);
            aMap.AddItem("India", SolTr.Translate("India"), 791, 267);
            aMap.AddItem("Darwin", SolTr.Translate("Darwin"), 1012, 413);
            aMap.AddItem("Melbourne", SolTr.Translate("Melbourne"), 1028, 523);
            aMap.AddItem("China", SolTr.Translate("China"), 876, 204);
            aMap.AddItem("Japan", SolTr.Translate("Japan"), 1012, 192);
            aMap.AddItem("Canada", SolTr.Translate("Canada"), 107, 105);
            aMap.AddItem("Algeria", SolTr.Translate("Algeria"), 486, 230);
            aMap.AddItem("France", SolTr.Translate("France"), 486, 140);
        }

    }

    /// <summary>
    /// Holds one marker as read from an Item element. Its fields start empty, with Reference set to
    /// AlfaReference.Empty.
    /// </summary>
    public class WorldMapItem
    {
        public const String XMLTAG = "Item";

        String name = "";
        String hint = "";
        int x;
        int y;
        AlfaReference reference = AlfaReference.Empty;
        string query = "";
        bool bSelected;

        public WorldMapItem()
        {
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public String Hint
        {
            get { return hint; }
            set { hint = value; }
        }

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public String Query
        {
            get { return query; }
            set { query = value; }
        }

        public bool IsSelected
        {
            get { return bSelected; }
            set { bSelected = value; }
        }

        /// <summary>
        /// Expects the reader on an Item start element, and unknown attributes are ignored. A
        /// Reference that fails to parse is skipped and leaves the previous reference, while a bad
        /// X, Y or IsSelected value throws from XmlConvert.
        /// </summary>
        public void ReadXml(System.Xml.XmlTextReader reader)
        {
            // read attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "Name": Name = reader.Value; break;
                    case "Hint": hint = reader.Value; break;
                    case "X": x = System.Xml.XmlConvert.ToInt32(reader.Value); break;
                    case "Y": y = System.Xml.XmlConvert.ToInt32(reader.Value); break;
                    case "Reference":
                        try
                        {
                            reference = new AlfaReference(reader.Value);
                        }
                        catch
                        {
                        }
                        break;
                    case "Query": Query = reader.Value; break;
                    case "IsSelected": bSelected = System.Xml.XmlConvert.ToBoolean(reader.Value); break;
                }
            }

            // Moves the reader back from the last attribute to the element so that IsEmptyElement
            // refers to the element itself.
            reader.MoveToElement();

            // wind for next known element
            if (reader.IsEmptyElement)
                return;

            // Skips child content up to the first closing Item tag and leaves the reader there, so
            // the caller continues with the next sibling.
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    if (reader.Name == XMLTAG)
                        break;
                }
            }
        }
    }

    public class WorldMapDef
    {
        public const String XMLTAG = "WorldMap";
        String mapImage = "";
        AlfaObjectArray items = new AlfaObjectArray();

        public WorldMapDef()
        {
        }

        public String MapImage
        {
            get { return mapImage; }
            set { mapImage = value; }
        }

        public AlfaObjectArray Items
        {
            get { return items; }
        }

        /// <summary>
        /// Parses a whole WorldMap XML string, and an empty string leaves the definition unchanged.
        /// The text is written into a memory stream and read back with DTD processing prohibited,
        /// so a document carrying a DTD raises an XmlException.
        /// </summary>
        public void ReadXml(String anXml)
        {
            if (anXml == "")
                return;

            System.IO.MemoryStream stream = null;
            System.Xml.XmlTextReader reader = null;

            try
            {
                stream = new System.IO.MemoryStream();
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                writer.Write(anXml);
                writer.Flush();

                // Rewinds after writing so the reader starts at the first character.
                stream.Position = 0;
                reader = new System.Xml.XmlTextReader(stream) { DtdProcessing = System.Xml.DtdProcessing.Prohibit };

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            {
                                // Elements other than WorldMap are passed over, and the first end
                                // element reached at this level stops parsing.
                                if (reader.Name == XMLTAG)
                                    ReadXml(reader);
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Reads the MapImage attribute, then adds a WorldMapItem for each Item element until the
        /// closing WorldMap tag; other elements are skipped.
        /// </summary>
        void ReadXml(System.Xml.XmlTextReader reader)
        {
            // read attributes
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                if (reader.Name.Equals("MapImage"))
                    mapImage = reader.Value;
            }

            reader.MoveToElement();

            // if root empty element
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        {
                            if (reader.Name.Equals(WorldMapItem.XMLTAG))
                            {
                                WorldMapItem item = new WorldMapItem();
                                item.ReadXml(reader);
                                items.Add(item);
                            }
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        {
                            if (reader.Name == XMLTAG)
                                return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Items without a query keep the hint and reference read from XML. A result needs at least
        /// three columns: the first row's reference becomes the item reference, column 1 the hint
        /// and column 2 an optional second line. For example, hint "Server" with tooltip "Online"
        /// gives a hint of "Server" and "Online" on two lines.
        /// </summary>
        public void Rescan(IAlfaContext aCntx)
        {
            foreach (WorldMapItem item in items)
            {
                string sql = item.Query.Trim();
                if (string.IsNullOrEmpty(sql))
                    continue;

                AlfaDataSet aQuerySet = ExecuteQuery(aCntx, sql, AlfaReference.Empty);

                if (!AlfaDataSet.IsNullOrEmpty(aQuerySet) && aQuerySet.Columns.Count >= 3)
                {
                    item.Reference = aQuerySet[0].Reference;
                    String hint = aQuerySet.GetString(0, aQuerySet.Columns[1]);
                    String tooltip = aQuerySet.GetString(0, aQuerySet.Columns[2]).Trim();
                    if (!string.IsNullOrEmpty(tooltip))
                        hint = hint + "\r\n" + tooltip;

                    item.Hint = hint;
                }
            }
        }

        /// <summary>
        /// Native SQL must be a SELECT; it is parametrised and run, and row 0's reference is taken
        /// from its first column's string. AQL is parametrised and run as it is. Failures in either
        /// path yield null, which Rescan treats as no result. Any other statement throws
        /// AlfaSolutionException, which Rescan does not catch, so it stops CreateMap.
        /// </summary>
        AlfaDataSet ExecuteQuery(IAlfaContext aCntx, string anSql, AlfaReference aBaseRef)
        {
            AlfaDataSet list = null;
            if (!AlfaSqlParser.IsAQL(anSql) &&
                NativeSqlParser.IsSelectStatement(anSql, aCntx.ModelSource, null))
            {
                anSql = AlfaSql.GetParametrizedSql(aCntx.ModelSource, anSql, aBaseRef, AlfaReference.Empty, null);
                try
                {
                    list = aCntx.ModelSource.GetDataSetSql(anSql);
                    if (!AlfaDataSet.IsNullOrEmpty(list) && list.Columns.Count > 0)
                        list[0].Reference = new AlfaReference(list[0].GetString(0, true));
                    return list;
                }
                catch
                {
                    return null;
                }
            }
            if (AlfaSqlParser.IsAQL(anSql))
            {
                try
                {
                    anSql = AlfaSql.GetParametrizedSql(aCntx.ModelSource, anSql, aBaseRef, AlfaReference.Empty, null);
                    list = aCntx.ModelSource.GetDataSet(anSql);
                    return list;
                }
                catch
                {
                    return null;
                }
            }
            throw new AlfaSolutionException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
        }
    }
}
