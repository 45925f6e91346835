/*
 * Defines a diagram view report built on CustomReportBaseDef. It holds the diagram definition the
 * report draws on, a base class and reference property, and a list of custom diagram views.
 * Attribute handling extends the base ReadAttributes and WriteAttributes, and reading and writing
 * route through them. The string overload of ReadXml parses text and hands the
 * DiagramViewReportDef element to the XmlReader overload, which appends each nested view. Reset
 * clears this class's fields after the base reset.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution
{
	public class DiagramViewReportDef : CustomReportBaseDef, IAlfaXmlSerializable
    {
		public const string XMLTAG = "DiagramViewReportDef" ;

		// Data members ...
        public string Name { get; set; } = "";
        public string DiagramDef { get; set; } = "";
        public string BaseClass { get; set; } = "";
        public string BaseProperty { get; set; } = "";
        public NameableObjectArray Views { get; } = new NameableObjectArray();

        #region IAlfaXmlSerializable implementation ...

        public string XmlElementTag { get { return XMLTAG; } }

		public void ReadXml( string aStr )
		{
			// Blank or whitespace-only text counts as no data and leaves the object untouched.
			if( aStr.Trim() == "") return ;

            StringReader sr = new StringReader(aStr);
            XmlTextReader reader = null ;
			try
			{
				reader = new XmlTextReader( sr );
				while(reader.Read()) 
				{
					switch(reader.NodeType) 
					{
						case XmlNodeType.Element: // The node is an element.
							// Only an element named DiagramViewReportDef is read; any other
							// elements before it are skipped.
							if( reader.Name == XMLTAG ) ReadXml( reader );
							break;
						case XmlNodeType.EndElement:
							// This returns at the next end tag after the report, for example
							// </Wrap> in <Wrap><DiagramViewReportDef/></Wrap>. The finally block
							// still closes the reader.
							return ;
					} // switch
				} // while
			} // try
			finally
			{
				if ( reader != null )
					reader.Close();
			} // finally
		} // public void ReadXml()

        public override void Reset()
        {
            base.Reset();
            Name = "";
            DiagramDef = "";
            BaseClass = "";
            BaseProperty = "";
            // ReadXml only ever appends to Views, so this call is what empties it before a fresh
            // read.
            Views.Clear();
        }

        public void ReadXml(XmlReader reader)
        {
            // read the attributes
            ReadAttributes(reader);

            reader.MoveToElement( );
            // ReadAttributes leaves the reader on its last attribute, where IsEmptyElement reads
            // false. Moving back to the element lets this check see a self-closing report tag.
            if ( reader.IsEmptyElement ) return ;

            while( reader.Read() )
            {
                // Note: when the routine is called the current reader pos is on the starting element.
                switch(reader.NodeType) 
                {
                    case XmlNodeType.Element: // The node is an element.
						if( reader.Name == "CustomDiagramViewDef" )
						{
							CustomDiagramViewDef r = new CustomDiagramViewDef();
							r.ReadXml( reader );
							Views.Add( r );
						}
                        break;
                    // for an end element we do not have to worry, since we return from the initializing point only, hence this is fine.
                    case XmlNodeType.EndElement:
                        // Any end tag returns here, not only </DiagramViewReportDef>. Nested views
                        // consume their own end tags in CustomDiagramViewDef.ReadXml, so the first
                        // end tag seen here is normally the report's own.
                        return;
                } // switch
            } // while
        }

        public override void ReadAttributes(XmlReader reader)
        {
            // The base reads its attributes first. This loop then scans the same attributes again
            // for the three this class owns.
            base.ReadAttributes(reader);
			int i;
			for( i = 0; i < reader.AttributeCount ; i++ )
			{
				reader.MoveToAttribute( i );
				switch( reader.Name )
				{
					case "DiagramDef": DiagramDef = reader.Value; break;
					case "BaseClass": BaseClass = reader.Value; break;
					case "BaseProperty": BaseProperty = reader.Value; break;
				}
			}
        }

        public override void WriteAttributes( AlfaXmlWriter writer )
        {
            base.WriteAttributes(writer);

            if( !string.IsNullOrEmpty( DiagramDef ))
                    writer.WriteAttributeString("DiagramDef", DiagramDef );
            if( !string.IsNullOrEmpty( BaseClass ))
                    writer.WriteAttributeString("BaseClass", BaseClass );
            if( !string.IsNullOrEmpty( BaseProperty ))
                    writer.WriteAttributeString("BaseProperty", BaseProperty );
        }

        public void WriteXml( AlfaXmlWriter writer )
        {
            writer.WriteStartElement( XMLTAG );
            WriteAttributes( writer );

            // write the actual data
            foreach( CustomDiagramViewDef r in Views.Cast<CustomDiagramViewDef>())
                r.WriteXml( writer);

            writer.WriteEndElement();
        }

        #endregion
    }
}
