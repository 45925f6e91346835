/*
 * Keeps design information for model objects in instances of the ALFA_OBJDESIGN_INFO class. A
 * CONTENT column holds the XML of an ObjectDesignInfo, and an OBJECT relation points at the
 * described object. The manager's read methods query that class by object reference and rebuild
 * ObjectDesignInfo, filling Reference and Object from the row rather than from the XML.
 * WriteObjectInfo creates or updates the row inside a transaction. ObjectDesignInfo serializes
 * only its TechInfo inside its own element.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace AlfaCore
{
    public class ObjectDesignInfoManager
    {
        public const string CLASS = "ALFA_OBJDESIGN_INFO";

        static public void ReadObjectInfo(AlfaModelSource ms, IDesignInfoObject obj)
        {
            // The object's current DesignInfo is left unchanged when nothing is stored for it.
            ObjectDesignInfo info = ReadObjectInfo(ms, obj.Reference);
            if (info != null)
                obj.DesignInfo = info;
        }

        static public ObjectDesignInfo ReadObjectInfo(AlfaModelSource ms, AlfaReference objRef)
        {
            AlfaClass cls = ms.FindClassById(objRef.ClassId);
            // Unknown class ids and classes whose HasDesignInfo is false skip the query entirely.
            if (cls == null || cls.HasDesignInfo == false)
                return null;
            AlfaSql sql = new AlfaSql(CLASS, "CONTENT", "");
            sql.Where = "OBJECT = " + objRef.ToSqlString();

            AlfaDataSet ds = ms.GetDataSet(sql);
            // Only the first row is used; if several rows point at the same object, the rest are
            // ignored.
            if (ds.Count == 0)
                return null;
            string info = ds.GetString(0, "CONTENT");
            ObjectDesignInfo infoObj = new ObjectDesignInfo();
            XmlSerializableUtils.ReadXml(infoObj, ObjectDesignInfo.XMLTAG, info);
            // Reference and Object are not part of the XML, so they are restored here: Object from
            // the requested reference and Reference from the row holding the content.
            infoObj.Object = objRef;
            infoObj.Reference = ds[0].Reference;
            return infoObj;
        }

        static public List<ObjectDesignInfo> ReadObjectInfo(AlfaModelSource ms, AlfaRefArray refs)
        {
            List<ObjectDesignInfo> list = new List<ObjectDesignInfo>();
            // Objects without stored info are skipped, so the list can be shorter than refs and
            // its positions do not correspond to them.
            foreach (AlfaReference objRef in refs)
            {
                ObjectDesignInfo info = ReadObjectInfo(ms, objRef);
                if (info != null)
                    list.Add(info);
            }
            return list;
        }

        static public void WriteObjectInfo(AlfaModelSource ms, AlfaReference obj, ObjectDesignInfo info)
        {
            // A new in-memory transaction is opened only when none is active; otherwise the work
            // joins the caller's transaction, which this method leaves open.
            bool trans = (ms.GetActiveTransaction() == null);
            if (trans)
                ms.StartInMemoryTransaction(true);
            bool ok = false;
            try
            {
                AlfaInstance instance = null;
                // An empty Reference means the info has never been saved: a new instance is
                // created and linked to obj through OBJECT. Otherwise the existing row is taken
                // for update.
                if (info.Reference.IsEmpty)
                {
                    AlfaClass cls = ms.FindClassByName(CLASS);
                    instance = ms.CreateInstance(cls);
                    ms.AddRelation(instance.Reference, "OBJECT", obj);
                }
                else
                    instance = ms.GetInstanceForUpdate(info.Reference);

                string xmlSerialized = XmlSerializableUtils.WriteXml(info);
                ms.Context.PutValue(instance, "CONTENT", xmlSerialized);
                // Writing back the instance reference makes a later call with the same info update
                // this row instead of creating another.
                info.Reference = instance.Reference;
                info.Object = obj;
                ok = true;
            }
            finally
            {
                // ok stays false if any step above threw, and that flag is what
                // EndInMemoryTransaction receives.
                if (trans)
                    ms.EndInMemoryTransaction(ok, false);
            }
        }
    }

    public class ObjectDesignInfo : IIxviDexInfo, IAlfaXmlSerializable
    {
        public const string XMLTAG = "ObjectDesignInfo";
        public string XmlElementTag { get { return XMLTAG; } }


        public AlfaReference Reference = AlfaReference.Empty;
        public AlfaReference Object = AlfaReference.Empty;


        // TechInfo
        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(false, true);

        public ObjectDesignInfo()
        {

        }

        #region IAlfaXmlSerializable Members

        public void ReadXml(XmlReader xmlReader)
        {
            // An empty element has no end tag, so reading on would consume the parent's content.
            if (xmlReader.IsEmptyElement)
                return;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                    TechInfo.ReadXml(xmlReader);
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            TechInfo.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
