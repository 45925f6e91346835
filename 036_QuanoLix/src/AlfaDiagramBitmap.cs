/*
 * Diagram object for an inserted bitmap: a rectangle object that also keeps an image-scaling mode
 * in step with its node shape. The mode is saved as the "ImageScaling" XML attribute, and in the
 * binary buffer after the base data and a version number. When loading from XML, the mode comes
 * either from that attribute or, if the attribute is missing, from the node shape after the
 * element has been read.
 */
using System;
using System.Xml;
using System.Drawing;

namespace QuanoLix
{
    /// <summary>
    /// Âñòàâêà áèòìàïà â äèàãðàììå
    /// </summary>
    public class AlfaDiagramBitmap : AlfaDiagramRectObj
    {
        protected DiagramShapeImageScaling imageScaling = DiagramShapeImageScaling.ScaleMin;

        public static AlfaDiagramObjectCreateAction CreateAction =>
            new AlfaDiagramObjectCreateAction("Resources.Bitmap.bmp", "Resources.Bitmap.cur", Name);

        public static string Name => "Bitmap";
        public static string ShortName => "BM";

        public AlfaDiagramBitmap()
        {
        }

        public override string ObjectName => Name;
        public override string ObjectNameShort => ShortName;
        public override string GetDesignNamePrefix()
        {
            return "Bitmap";
        }

        /// <summary>
        /// Ìàñøòàáèòü êàðòèíêó
        /// </summary>
        public DiagramShapeImageScaling ImageScaling
        {
            get => imageScaling;
            // The setter also pushes the value to NodeShape; assigning the field directly changes
            // only what gets saved.
            set
            {
                imageScaling = value;
                NodeShape.ImageScaling = value;
            }
        }

        protected override void Reset()
        {
            base.Reset();
            // Goes through the property so the node shape is reset to ScaleMin as well.
            ImageScaling = DiagramShapeImageScaling.ScaleMin;
        }

        /// <summary>
        /// Ñ÷òåíèå îáúåêòà èç XML äîêóìåíòà
        /// </summary>
        /// <param name="reader">ýëåìåíò ÷òåíèÿ XML äîêóìåíòà</param>
        /// 
        public override void ReadXml(XmlReader reader)
        {
            Reset();
            ReadXmlAttributes(reader);
            // Remembers whether the attribute was present, so that after loading the code knows
            // which way to copy the value: shape to field, or field to shape.
            bool setImageScaling = true;
            if (reader.GetAttribute("ImageScaling") != null)
                setImageScaling = false;

            if (!reader.IsEmptyElement)
            {
                string objTag = this.GetType().Name;
                bool closed = false;
                // Reads child elements until the end tag named after this class, for example
                // "AlfaDiagramBitmap", so nested end tags do not stop the loop.
                while (!closed && reader.Read())
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            ReadXmlElement(reader);
                            break;

                        case XmlNodeType.EndElement:
                            if (reader.Name == objTag)
                                closed = true;
                            break;
                    }
            }

            Initialized = true;
            if (setImageScaling)
                imageScaling = NodeShape.ImageScaling;
            else
                NodeShape.ImageScaling = imageScaling;
        }


        /// <summary>
        /// ×ÒÅÍÈÅ ÀÒÐÈÁÓÒÎÂ ÒÅÊÑÒÎÂÎÃÎ ÁËÎÊÀ
        /// </summary>
        /// <param name="reader">ýëåìåíò ÷òåíèÿ XML äîêóìåíòà</param>
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);

            string imageScalingStr = reader.GetAttribute("ImageScaling");
            if (imageScalingStr != null)
                try
                {
                    // An unknown name makes Enum.Parse throw; the exception is logged and the
                    // field keeps ScaleMin from Reset.
                    imageScaling = (DiagramShapeImageScaling)Enum.Parse(typeof(DiagramShapeImageScaling), imageScalingStr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
        }

        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("ImageScaling", imageScaling.ToString());
        }

        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            base.PutIntoBuffer(buffer);
            // The version is written before the scaling value; GetFromBuffer reads it first and
            // discards it, so the order of Put and Get calls must match.
            int version = 520;
            buffer.Put(version);

            buffer.Put((int)imageScaling);
        }

        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);

            buffer.GetInt(); // version

            // Only the field is set here; the node shape is not updated.
            imageScaling = (DiagramShapeImageScaling)buffer.GetInt();

            Initialized = true;
        }
    }
}
