/*
 * Holds what a monitor found for one object (reference, id, name, view link, inactivity days and a
 * table of values keyed by caption) and renders those values as tab-indented text.
 * GetChangedValues walks the Values table and handles three kinds of entry: a plain AlfaValue, a
 * nested MonitorObjectChangesArray, or a nested MonitorObjectChanges, recursing one or two tab
 * levels deeper for the nested kinds. Lines come out in Hashtable enumeration order, not in the
 * order values were added. MonitorObjectChangesArray is a typed ArrayList whose entries can be
 * looked up by reference.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;

namespace GaldaTo
{
	public class MonitorObjectChanges
	{
		private AlfaReference reference = AlfaReference.Empty;
		private string name = "";
		private string id = "";
		private string objectViewLink = "";
		private int inactivityPeriod;
		/// <summary>
		/// Keys are cast to string when rendered; values of any type other than the three handled
		/// ones are skipped without output.
		/// </summary>
		private Hashtable values = new Hashtable();

		public MonitorObjectChanges()
		{
		}

		public MonitorObjectChanges(AlfaReference aReference)
		{
			reference = aReference;
		}

		public AlfaReference Reference
		{
			get
			{
				return reference;
			}
			set
			{
				reference = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
		public string ObjectViewLink
		{
			get
			{
				return objectViewLink;
			}
			set
			{
				objectViewLink = value;
			}
		}

		public Hashtable Values
		{
			get
			{
				return values;
			}
		}

		public int InactivityPeriod
		{
			get
			{
				return inactivityPeriod;
			}
			set
			{
				inactivityPeriod = value;
			}
		}

		public string GetChangedValues()
		{
			return GetChangedValues(0);
		}

		/// <summary>
		/// Zero or negative indents give no tab prefix. Entries are joined with CRLF, and only the
		/// first AlfaValue skips the leading break; for example, indents 1 with two values gives
		/// "\tA : x\r\n\tB : y".
		/// </summary>
		public string GetChangedValues(int indents)
		{
			string res = "";

			string identL = "";
			if (indents > 0)
			{
				identL = new string('\t', indents);
			}

			IDictionaryEnumerator en = values.GetEnumerator();
			while (en.MoveNext())
			{
				string key = (string)en.Key;
				object oVal = en.Value;
				if (oVal is AlfaValue)
				{
					AlfaValue val = (AlfaValue)oVal;
					if (res != "")
					{
						res = res + "\r\n" + identL;
					}
					else
					{
						res = identL;
					}

					string strVal = "";
					// Reference values are not printed; a translated fixed sentence stands in for
					// them.
					if (val.IsRefValue())
					{
						strVal = SolTr.Translate("The reference value has been changed.");
					}
					else
					{
						strVal = val.ToString();
					}
					res = res + key + " : " + strVal;
				}
				else if (oVal is MonitorObjectChangesArray)
				{
					MonitorObjectChangesArray mocArray = (MonitorObjectChangesArray)oVal;
					res = res + identL + key + "\r\n";

					for (int i = 0; i < mocArray.Count; i++)
					{
						MonitorObjectChanges moc = mocArray[i];
						int identsP = indents + 1;
						if (moc.Name != "" || moc.Id != "")
						{
							res = res + identL + "\t";

							// A non-empty reference gets the translated word for object, then the
							// id and the quoted name; otherwise the id is padded with spaces on
							// both sides.
							if (!moc.Reference.IsEmpty)
							{
								res += SolTr.Translate("Object");

								if (moc.Id != "")
								{
									res = res + " " + moc.Id;
								}
								if (moc.Name != "")
								{
									res = res + " '" + moc.Name + "'";
								}
							}
							else
							{
								if (moc.Id != "")
								{
									res = res + " " + moc.Id + " ";
								}
								if (moc.Name != "")
								{
									res += moc.Name;
								}
							}

							identsP++;
							res += "\r\n";
						}

						// Children are indented one level below their header line, or one level
						// below their parent when there is no header line.
						string m = moc.GetChangedValues(identsP);
						if (m != "")
						{
							res = res + m + "\r\n";
						}
					}
				}
				else if (oVal is MonitorObjectChanges)
				{
					MonitorObjectChanges moc = (MonitorObjectChanges)oVal;
					res = res + identL + key + "\r\n";

					int identsP = indents + 1;
					if (moc.Name != "")
					{
						res = res + identL + "\t" + moc.Name;
						identsP++;
					}

					res += "\r\n";
					string m = moc.GetChangedValues(identsP);
					if (m != "")
					{
						res = res + m + "\r\n";
					}
					// A nested single object is followed by an extra blank line.
					res += "\r\n";
				}
			}
			return res;
		}

	}

	public class MonitorObjectChangesArray : ArrayList
	{
		public MonitorObjectChangesArray() : base(4)
		{
		}

		public MonitorObjectChangesArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// Reading an item that was added through the untyped ArrayList members and is not a
		/// MonitorObjectChanges throws InvalidCastException.
		/// </summary>
		public new MonitorObjectChanges this[int index]
		{
			get
			{
				return (MonitorObjectChanges)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// Linear search using Equals; returns the first match, or null when none matches.
		/// </summary>
		public MonitorObjectChanges Find(AlfaReference aRef)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Reference.Equals(aRef))
				{
					return this[i];
				}
			}

			return null;
		}

	}
}
