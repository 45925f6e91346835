/*
 * Defines one question of a gate, read from a Question XML element. The element supplies layout
 * heights, answer type and range, plus nested child questions, comments, conditions and post
 * actions, so questions form a tree. Gate pushes its name down the tree after reading. The tree is
 * walked recursively to find questions, to collect descendants, and to prune answers under
 * questions whose conditions fail. ExecutePosActions runs each post action that has no condition
 * or whose condition holds.
 */
using System;

using QuanoLix;
using AlfaCore;

namespace ITPlanCompliance
{
	/// <summary>
	/// Определяет вопрос.
	/// </summary>
	public class Question
	{
		private bool bSubmit = false;

		private string name = "";
		private string caption = "";
		private string gate = "";

		/// <summary>
		/// Layout heights default to 100 and keep that value when the attribute is not a valid
		/// integer.
		/// </summary>
		private int dHeight = 100;
		private int qHeight = 100;
		private int tHeight = 100;
		private int cHeight = 100;

		/// <summary>
		/// Type defaults to "Range". Range is split from a '|'-separated attribute, so "Yes|No|N/A"
		/// gives three items.
		/// </summary>
		private string type = "Range";
		private AlfaStrArray range = new AlfaStrArray();
		private string rangeDefaultValue = "";

		private QuestionArray questions = new QuestionArray();
		private CommentArray comments = new CommentArray();
		private string master = "";

		private ConditionArray conditions = new ConditionArray();
		private ActionArray postActions = new ActionArray();

		public Question()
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

		public string Gate
		{
			get { return gate; }
			set { gate = value; }
		}

		public QuestionArray Questions
		{
			get { return questions; }
		}

		public CommentArray Comments
		{
			get { return comments; }
		}

		public ConditionArray Conditions
		{
			get { return conditions; }
		}

		public ActionArray PostActions
		{
			get { return postActions; }
		}

		public int DHeight
		{
			get { return dHeight; }
			set { dHeight = value; }
		}

		public int QHeight
		{
			get { return qHeight; }
			set { qHeight = value; }
		}

		public int THeight
		{
			get { return tHeight; }
			set { tHeight = value; }
		}

		public int CHeight
		{
			get { return cHeight; }
			set { cHeight = value; }
		}

		public string Type
		{
			get { return type; }
			set { type = value; }
		}

		public AlfaStrArray Range
		{
			get { return range; }
		}

		public string RangeDefaultValue
		{
			get { return rangeDefaultValue; }
		}

		public string Master
		{
			get { return master; }
			set { master = value; }
		}

		public bool Submit
		{
			get { return bSubmit; }
			set { bSubmit = value; }
		}

		public override string ToString()
		{
			return name;
		}

		public void ReadXml(System.Xml.XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				// Unknown attributes are ignored, and a Submit value that cannot be parsed as a
				// boolean leaves it false.
				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;

					case "Caption":
						caption = reader.Value;
						break;

					case "DHeight":
						try
						{
							dHeight = System.Xml.XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
                        break;

					case "QHeight":
						try
						{
							qHeight = System.Xml.XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;

					case "THeight":
						try
						{
							tHeight = System.Xml.XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;

					case "CHeight":
						try
						{
							cHeight = System.Xml.XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;

					case "Type":
						type = reader.Value;
						break;

					case "Range":
						range = new AlfaStrArray(reader.Value, '|');
						break;

					case "RangeDefaultValue":
						rangeDefaultValue = reader.Value;
						break;

					case "Submit":
						try
						{
							bSubmit = System.Xml.XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{
						}
						break;

					case "Master":
						master = reader.Value;
						break;
				}
			}

			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case System.Xml.XmlNodeType.Element:
						if (reader.Name == "Question")
						{
							Question obj = new Question();
							obj.ReadXml(reader);
							questions.Add(obj);
						}
						if (reader.Name == "Comment")
						{
							Comment cmt = new Comment();
							cmt.ReadXml(reader);
							// Each child comment takes this question's name as Master. The name is
							// available here because attributes are read before child elements.
							cmt.Master = name;
							comments.Add(cmt);
						}
						if (reader.Name == "Condition")
						{
							Condition cnd = new Condition();
							cnd.ReadXml(reader);
							conditions.Add(cnd);
						}
						if (reader.Name == "PostAction")
						{
							Action act = new Action();
							act.ReadXml(reader);
							postActions.Add(act);
						}
						break;

					case System.Xml.XmlNodeType.EndElement:
						return;
				}
			}
		}

		public Question GetQuestionByGate(string aGate)
		{
			// Only direct children are checked, not deeper levels, and the first whose gate
			// matches is returned.
			for (int i = 0; i < questions.Count; i++)
			{
				if (questions[i].Gate == aGate)
					return questions[i];
			}
			return null;
		}

		public void SetGate(string aName)
		{
			gate = aName;
			for (int i = 0; i < questions.Count; i++)
				questions[i].SetGate(aName);
		}

		public Question FindQuestionByName(string aName)
		{
			// Depth-first search: this question first, then each child subtree in order. The first
			// match wins, and null means nothing matched.
			if (name == aName)
				return this;

			for (int i = 0; i < questions.Count; i++)
			{
				Question subQst = questions[i].FindQuestionByName(aName);
				if (subQst != null)
					return subQst;
			}

			return null;
		}

		public Comment GetRelevantComment(AnswerArray answers)
		{
			for (int i = 0; i < comments.Count; i++)
			{
				Comment cmt = comments[i];
				if (cmt.CheckConditions(answers))
					return cmt;
			}
			return null;
		}

		public bool CheckConditions(AnswerArray answers)
		{
			// A question without conditions always applies; otherwise one matching condition is
			// enough.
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

		public void RescanAnswersByConditions(AnswerArray anArray)
		{
			// If this question's conditions fail, answers for it and all its descendants are
			// removed, because GetAllChildren includes the question itself. Children are then
			// checked as well, so a failing child clears its own subtree.
			if (!CheckConditions(anArray))
			{
				QuestionArray childQsts = GetAllChildren();
				for (int i = 0; i < childQsts.Count; i++)
				{
					Answer ans = anArray.FindByQuestion(childQsts[i].Name);
					if (ans != null)
						anArray.RemoveObject(ans);
				}
			}

			for (int i = 0; i < questions.Count; i++)
				questions[i].RescanAnswersByConditions(anArray);

			return;
		}

		public QuestionArray GetAllChildren()
		{
			QuestionArray res = new QuestionArray();
			GetAllChildren(res);
			return res;
		}

		private void GetAllChildren(QuestionArray anArray)
		{
			// Preorder: a node is added before its children. For example, A with children B and C,
			// where B has child D, yields A, B, D, C.
			anArray.Add(this);
			for (int i = 0; i < questions.Count; i++)
				questions[i].GetAllChildren(anArray);
		}

		public void ExecutePosActions(IAlfaContext aCntx, AlfaInstance aGateInst, AnswerArray answers)
		{
			for (int i = 0; i < postActions.Count; i++)
			{
				Action act = postActions[i];
				// Actions run in XML order against the gate instance, and an action with no
				// condition always runs.
				if (act.Condition != null)
				{
					if (act.Condition.Check(answers))
						act.Execute(aCntx, aGateInst);
				}
				else
					act.Execute(aCntx, aGateInst);
			}
		}
	}
}
