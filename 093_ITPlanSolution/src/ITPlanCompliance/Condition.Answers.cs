/*
 * Answers to questionnaire questions and their XML round trip. AnswerArray parses a string whose
 * "Answers" element holds "Answer" children into Answer objects. GetXmlString writes the list back
 * as a UTF-8 XML document string. FindByQuestion provides the lookup that comparison conditions
 * use when they are checked.
 */
using QuanoLix;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace ITPlanCompliance
{
	/// <summary>
	/// This class handles answers.
	/// </summary>
	public class Answer
	{
		private string gate = "";
		private string question = "";
		private string value = "";
		private string comment = "";

		public Answer()
		{
		}

		public Answer(string aGate, string aQuestion, string aValue)
		{
			gate = aGate;
			question = aQuestion;
			value = aValue;
		}

		public String Gate
		{
			get{ return gate;}
			set{ gate = value;}
		}
		public String Question
		{
			get{ return question;}
			set{ question = value;}
		}

		public String Value
		{
			get{ return value;}
			set{ this.value = value;}
		}
		public String Comment
		{
			get{ return comment;}
			set{ comment = value;}
		}

		/// <summary>
		/// Formats as question and value, e.g. "Q1 = Yes".
		/// </summary>
		public String ToString()
		{
			return question + " = " + value;
		}

		/// <summary>
		/// read xml.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(XmlTextReader reader)
		{
			// Attributes missing from the element keep their current values, which are "" for a
			// new Answer.
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch(reader.Name)
				{
					case "Gate":
						gate = reader.Value;
						break;
					case "Question":
						question = reader.Value;
						break;
					case "Value":
						value = reader.Value;
						break;
					case "Comment":
						comment = reader.Value;
						break;
				}
			}
			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;
			do
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.EndElement:
						return;
				}
			}
			while(reader.Read());
		}

		/// <summary>
		/// Write xml.
		/// </summary>
		/// <param name="xmlWriter"></param>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Answer");
			xmlWriter.WriteAttributeString("Gate", gate);
			xmlWriter.WriteAttributeString("Question", question);
			xmlWriter.WriteAttributeString("Value", value);
			// Comment is written only when non-empty. Reading then leaves it "", so an empty
			// comment survives the round trip.
			if(comment != "")
				xmlWriter.WriteAttributeString("Comment", comment);
			xmlWriter.WriteEndElement();
		}
	}

	/// <summary>
	/// This class represents answer array.
	/// </summary>
	public class AnswerArray : QuanoLix.AlfaObjectArray
	{
		public AnswerArray() : base(4)
		{
		}

		public Answer this[int index]
		{
			get{return (Answer)base[index];}
			set{base[index] = value;}
		}

		public void ReadXml(string aStr)
		{
			// An empty string returns before any parsing, so existing entries stay; only the
			// reader overload clears them.
			if(aStr == "")
				return;
			System.IO.MemoryStream stream = null;
			try
			{
				stream = new System.IO.MemoryStream();
				System.IO.StreamWriter streamWriter = new StreamWriter(stream);
				streamWriter.Write(aStr);
				streamWriter.Flush();
				// Rewinds the stream after writing so the XML reader starts at the first
				// character.
				stream.Position = 0;
				System.Xml.XmlTextReader xmlReader = new XmlTextReader(stream);
				// DTD declarations are skipped instead of processed.
				xmlReader.DtdProcessing = DtdProcessing.Ignore;
				while(xmlReader.Read())
				{
					switch(xmlReader.NodeType)
					{
						// Only an "Answers" element starts parsing; the first end tag this loop
						// sees stops it.
						case XmlNodeType.Element:
							if(xmlReader.Name == "Answers")
								ReadXml(xmlReader);
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if(stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// read xml.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(XmlTextReader reader)
		{
			// Clears first, so each read replaces the list rather than appending to it.
			Clear();
			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;
			do
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if(reader.Name == "Answer")
						{
							Answer answer = new Answer();
							// Answer.ReadXml returns on the answer's own element or end tag, and
							// the next Read moves past it.
							answer.ReadXml(reader);
							Add(answer);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
			while(reader.Read());
		}

		public String GetXmlString()
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream(1024);
			try
			{
				AlfaXmlWriter xmlWriter = new AlfaXmlWriter(stream, System.Text.Encoding.UTF8);
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("Answers");
				for(int i = 0; i < Count; i++)
					this[i].WriteXml(xmlWriter);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
				xmlWriter.Flush();
				// Rewinds after flushing so ReadToEnd returns everything written, starting with
				// the XML declaration.
				stream.Position = 0;
				System.IO.StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8);
				return reader.ReadToEnd();
			}
			finally
			{
				stream.Close();
			}
		}

		/// <summary>
		/// Returns the first exact, case-sensitive match or null; the comparison conditions use
		/// this to find their answer.
		/// </summary>
		public Answer FindByQuestion(string aQuestionName)
		{
			for(int zu = 0; zu < Count; zu++)
			{
				if(this[zu].Question == aQuestionName)
					return this[zu];
			}
			return null;
		}
	}
}
