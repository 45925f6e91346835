/*
 * A recursive condition tree over answers. Leaves compare one question's answer with "=" or "!=",
 * and AND/OR nodes combine their child conditions. The tree is parsed from nested Condition XML
 * elements, each child read by the same method.
 */
using QuanoLix;
using System;
using AlfaCore;
using System.Xml;

namespace ITPlanCompliance
{
	/// <summary>
	/// This class handles condition.
	/// </summary>
	public class Condition
	{
		private string question = "";
		private string operation = "";
		private string value = "";
		private ConditionArray conditions = new ConditionArray();

		public Condition()
		{
		}

		public String Question
		{
			get{ return question;}
			set{ question = value;}
		}
		public String Operation
		{
			get{ return operation;}
			set{ operation = value;}
		}

		public String Value
		{
			get{ return value;}
			set{ this.value = value;}
		}

		public ConditionArray Conditions
		{
			get{return conditions;}
		}

		/// <summary>
		/// A leaf prints as "Q1 = Yes"; a node without a question prints only its operation, e.g.
		/// "AND".
		/// </summary>
		public String ToString()
		{
			if(question == "")
				return operation;
			return question + " " + operation + " " + value;
		}

		public void ReadXml(XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch(reader.Name)
				{
					case "Question":
						question = reader.Value;
						break;
					case "Operation":
						operation = reader.Value;
						break;
					case "Value":
						value = reader.Value;
						break;
				}
			}
			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;
			// The first Read moves off the start element. Each nested Condition recurses and
			// returns on its own end tag, and the next end tag seen here closes this node.
			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if(reader.Name == "Condition")
						{
							Condition condition = new Condition();
							condition.ReadXml(reader);
							conditions.Add(condition);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Check condition.
		/// </summary>
		/// <param name="answers"></param>
		/// <returns></returns>
		public bool Check(AnswerArray answers)
		{
			int i;
			switch(operation)
			{
				case "AND":
					// An AND or OR with no children is false, not vacuously true; the loops stop
					// at the first deciding child.
					if(conditions.Count == 0)
						return false;
					for(i = 0; i < conditions.Count; i++)
					{
						if(!conditions[i].Check(answers))
							return false;
					}
					return true;
				case "OR":
					if(conditions.Count == 0)
						return false;
					for(i = 0; i < conditions.Count; i++)
					{
						if(conditions[i].Check(answers))
							return true;
					}
					return false;
				case "=":
					Answer answer1 = answers.FindByQuestion(question);
					// A missing answer makes both "=" and "!=" false, so "!=" is not simply the
					// negation. With answers {Q1=Yes}, "Q2 != No" is false.
					if(answer1 == null)
						return false;
					if(answer1.Value == value)
						return true;
					return false;
				case "!=":
					Answer answer2 = answers.FindByQuestion(question);
					if(answer2 == null)
						return false;
					if(answer2.Value != value)
						return true;
					return false;
			}
			// Any other operation, including "and" in lower case, is false; all comparisons are
			// case-sensitive.
			return false;
		}
	}

	/// <summary>
	/// This class represents the condition array.
	/// </summary>
	public class ConditionArray : QuanoLix.AlfaObjectArray
	{
		public ConditionArray() : base(4)
		{
		}

		public Condition this[int index]
		{
			get{return (Condition)base[index];}
			set{base[index] = value;}
		}
	}
}
