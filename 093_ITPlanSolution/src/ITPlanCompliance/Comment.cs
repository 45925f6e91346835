/*
 * Holds one comment tied to a question-answer pair. It is filled from an XML element's attributes
 * and its nested Condition elements, and is later asked whether it applies to a set of answers.
 * ReadXml must be called with the reader on the comment element, and CheckConditions then
 * evaluates the conditions it collected.
 */
using QuanoLix;

namespace ITPlanCompliance
{
	/// <summary>
	/// Определяет комментарий, для пары (воспрос-ответ)
	/// </summary>
	public class Comment
	{
		private bool bOptional = false;

		private string name = "";
		private string caption = "";
		private string master = "";

		private ConditionArray conditions = new ConditionArray();

		public Comment()
		{
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		public string Master
		{
			get { return master; }
			set { master = value; }
		}

		public bool Optional
		{
			get { return bOptional; }
			set { bOptional = value; }
		}

		public ConditionArray Conditions
		{
			get { return conditions; }
		}

		public void ReadXml(System.Xml.XmlTextReader reader)
		{
			// Unknown attributes are ignored. If XmlConvert cannot parse the Optional value, for
			// example "yes", the exception is swallowed and the flag keeps its current value,
			// false by default.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;

					case "Caption":
						caption = reader.Value;
						break;

					case "Master":
						master = reader.Value;
						break;

					case "Optional":
						try
						{
							bOptional = System.Xml.XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{
						}
						break;
				}
			}

			// This moves the reader from the last attribute back to the element, so IsEmptyElement
			// describes the element. A self-closing element has no children and no end tag to wait
			// for.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case System.Xml.XmlNodeType.Element:
						if (reader.Name == "Condition")
						{
							Condition cnd = new Condition();
							cnd.ReadXml(reader);
							conditions.Add(cnd);
						}
						break;

					case System.Xml.XmlNodeType.EndElement:
						return;
				}
			}
		}

		public bool CheckConditions(AnswerArray answers)
		{
			// With no conditions the comment always applies; otherwise one matching condition is
			// enough, so the conditions act as an OR.
			if (conditions.Count == 0)
				return true;

			for (int i = 0; i < conditions.Count; i++)
			{
				Condition cnd = conditions[i];
				if (cnd.Check(answers))
					return true;
			}

			return false;
		}
	}
}
