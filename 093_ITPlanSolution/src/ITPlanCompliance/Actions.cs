/*
 * Compliance model types read from XML. UserGroup carries a name and a role, and Action holds an
 * optional Condition and a "property=value" expression that it writes to an instance. Typed arrays
 * wrap AlfaObjectArray with casting indexers. Each ReadXml reads the attributes of the reader's
 * current element, returns at once for an empty element, and otherwise reads until the first end
 * tag it meets.
 */
using System;
using QuanoLix;
using AlfaCore;
using System.Xml;
namespace ITPlanCompliance
{
	/// <summary>
	///This class hadles Usergroup
	/// </summary>
	public class UserGroup
	{
		private IAlfaContext cntx;
		private string name = "";
		private string role = "";
		public UserGroup()
		{
		}
		public UserGroup(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public String Name
		{
			get{ return name;}
			set{ name = value;}
		}
		public String Role
		{
			get{ return role;}
			set{ role = value;}
		}


		/// <summary>
		/// The reader must be positioned on the UserGroup element; attributes other than Name and
		/// Role are ignored.
		/// </summary>
		public void ReadXml(XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch(reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "Role":
						role = reader.Value;
						break;
				}
			}
			// Returns from the last attribute to the element, so IsEmptyElement is tested on the
			// element itself.
			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;
			// The loop begins on the start element and stops at the first EndElement, leaving the
			// reader on it.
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
	}

	/// <summary>
	/// This class represents user group array.
	/// </summary>
	public class UserGroupArray : QuanoLix.AlfaObjectArray
	{
		public UserGroupArray() : base(4)
		{
		}

		public UserGroup this[int index]
		{
			get{return (UserGroup)base[index];}
			set{base[index] = value;}
		}

		/// <summary>
		/// Returns the first group whose Role matches exactly (case-sensitive), or null if none
		/// does.
		/// </summary>
		public UserGroup FindByRole(string aRole)
		{
			for(int zu = 0; zu < Count; zu++)
			{
				if(this[zu].Role == aRole)
					return this[zu];
			}
			return null;
		}
	}
	/// <summary>
	/// This class represents an action.
	/// </summary>
	public class Action
	{
		private Condition condition;
		private string expression = "";

		public Action()
		{
		}

		public Condition Condition
		{
			get{ return condition;}
			set{ condition = value;}
		}

		public String Expression
		{
			get{ return expression;}
			set{ expression = value;}
		}

		public void ReadXml(XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if(reader.Name == "Expression")
					expression = reader.Value;
			}
			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;
			do
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						// Each nested Condition is parsed recursively; if several appear, the last
						// one read is kept.
						if(reader.Name == "Condition")
						{
							Condition condition = new Condition();
							condition.ReadXml(reader);
							this.condition = condition;
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
			while(reader.Read());
		}

		public void Execute(IAlfaContext aCntx, AlfaInstance anInst)
		{
			// "Status=Open" splits into two parts and writes "Open" to property Status. Any split
			// that does not give exactly two parts does nothing.
			AlfaStrArray expr = new AlfaStrArray(expression, '=');
			if(expr.Count != 2)
				return;
			anInst.PutValue(expr[0], expr[1]);
		}
	}

	/// <summary>
	/// This class is action array
	/// </summary>
	public class ActionArray : QuanoLix.AlfaObjectArray
	{
		public ActionArray() : base(4)
		{
		}

		public Action this[int index]
		{
			get{return (Action)base[index];}
			set{base[index] = value;}
		}
	}
}
