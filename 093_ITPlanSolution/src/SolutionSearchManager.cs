/*
 * Saves and restores per-class search field values on a context instance. Save stores each listed
 * property as an entry ClassName|Property|Value in the ClassSearchPatterns text, replacing earlier
 * entries for the same class. Restore reads the stored ClassName and applies the matching entries
 * back onto the instance. Both methods swallow every exception, so a failure part-way leaves the
 * instance partly updated without any signal.
 */
using System;
using System.Linq;

using AlfaCore;
using QuanoLix;
using MibeNor;

namespace ITPlanSolution
{
	public class SolutionSearchManager
	{
		private IAlfaContext cntx;

		public SolutionSearchManager(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public void SaveClassSearchSettings(AlfaInstance aContextInst, string aClassName, string aPropNames)
		{
			try
			{
				if (aContextInst == null || aClassName == "")
					return;
				aContextInst.PutValue("ClassName", aClassName);
				AlfaStrArray lPropNames = new AlfaStrArray(aPropNames, ',');
				for (int i = 0; i < lPropNames.Count; i++)
				{
					string lPropName = lPropNames[i];
					AlfaValue lValue = aContextInst.GetValue(lPropName);
					// Undefined values are stored as "*" so Restore clears the field, and string
					// arrays are stored comma-joined; example: a Category holding A and B on class
					// Task gives the entry Task|Category|A,B.
					if (lValue == null || !lValue.Defined())
						lPropNames[i] = aClassName + '|' + lPropName + '|' + '*';
					else if (lValue.Type == AlfaValueType.StringArray)
						lPropNames[i] = aClassName + '|' + lPropName + '|' + ((AlfaStrCValue)lValue).Datum.ToCommaString();
					else
						lPropNames[i] = aClassName + '|' + lPropName + '|' + lValue.ToString();
				}
				string lCSP = cntx.GetStrValue(aContextInst, "ClassSearchPatterns");
				AlfaStrArray lCSPArr = new AlfaStrArray();
				lCSPArr.Set(lCSP);
				string lClassNamePattern = aClassName + "|";
				// Walks backwards so RemoveAt never shifts entries not yet visited; it drops blank
				// entries, every entry of this class, and malformed entries with fewer than three
				// parts.
				for (int i = lCSPArr.Count-1; i >= 0; i--)
				{
					if (lCSPArr[i] == "")
						lCSPArr.RemoveAt(i);
					else
					if (lCSPArr[i].IndexOf(lClassNamePattern) == 0)
						lCSPArr.RemoveAt(i);
					else
					{
						AlfaStrArray lArr = new AlfaStrArray(lCSPArr[i], '|');
						if (lArr.Count < 3)
							lCSPArr.RemoveAt(i);
					}
				}
				// With no properties listed, the class's old entries are still removed and none
				// are added.
				if (lPropNames.Count != 0)
					lCSPArr.Add(lPropNames);
				aContextInst.PutValue("ClassSearchPatterns", lCSPArr.ToText());
			}
			catch
			{
			}
		}


		public void RestoreClassSearchSettings(AlfaInstance aContextInst, string aPropNames)
		{
			try
			{
				if (aContextInst == null)
					return;
				string lCN = cntx.GetStrValue(aContextInst, "ClassName");
				if (lCN == "")
					return;
				string lCSP = cntx.GetStrValue(aContextInst, "ClassSearchPatterns");
				if (lCSP == "")
					return;
				AlfaStrArray lPropNames = new AlfaStrArray(aPropNames, ',');
				// Listed fields are cleared first, so a field without a saved entry ends up empty
				// rather than keeping its current value.
				foreach (string lPropName in lPropNames)
				{
					aContextInst.ClearValue(lPropName, false);
				}
				AlfaStrArray lCSPArr = new AlfaStrArray();
				lCSPArr.Set(lCSP);
				string lClassNamePattern = lCN + "|";
				for (int i = lCSPArr.Count - 1; i >= 0; i--)
				{
					// Only entries for the saved class are applied, and only for properties named
					// in aPropNames.
					if (lCSPArr[i].IndexOf(lClassNamePattern) == 0)
					{
						AlfaStrArray lArr = new AlfaStrArray(lCSPArr[i], '|');
						if (lArr.Count >= 3 && lPropNames.Contains(lArr[1]))
						{
							AlfaValue lValue = aContextInst.GetValue(lArr[1]);
							if (lValue != null)
							{
								// "*" leaves the field empty; for string-array fields the comma
								// text is split back into an array, and any other value is put
								// back as text.
								if (lArr[2].Equals("*"))
									aContextInst.ClearValue(lArr[1], false);
								else
								if (lValue.Type == AlfaValueType.StringArray)
								{
									AlfaStrArray lAA = new AlfaStrArray(lArr[2], ',');
									aContextInst.PutValue(lArr[1], new AlfaStrCValue(lAA));
								}
								else
									aContextInst.PutValue(lArr[1], lArr[2]);
							}
						}
					}
				}
			}
			catch
			{
			}
		}
	}
}
