/*
 * Holds one value graph definition in static fields shared by every instance: gap symbols, a time
 * series group, stereotype definitions linked by child stereotypes, the ValueNode class and the
 * classes that may be created. Init fills them once per process from the model's ValueManager XML
 * object, and Reset clears them so that the next context constructor reads them again. The
 * remaining methods query and change ValueNode and ValueArc instances through Cntx, checking each
 * step against the stereotype levels. A node's predicate is an ordered list of sub nodes separated
 * by gap symbols. It is turned into arc weights, and ComputeWeights multiplies these down the
 * graph into node weights.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// ValueManager. The class ValueManager makes the value graph definition accessible.
	/// The definition is held in static members shared by all instances and contains
	/// all informations about the graph.
	/// </summary>
	[AlfaClass("SolutionManagerHandler")]
	public class ValueManager : SolutionManager
	{
		/// <summary>
		/// Set to true only after the whole XML object has been read. It is tested once without the
		/// lock for the fast path and again under lockObj.
		/// </summary>
		private static bool bInit = false;

		/// <summary>
		/// Ordered gap symbols. The position of a symbol in this list is the penalty index used by
		/// ComputeArcWeights. Init ensures the list holds at least "=".
		/// </summary>
		private static AlfaStrArray gaps = new AlfaStrArray();

		/// <summary>
		/// Stereotype definitions keyed by Name. ReadXml keeps only the first definition of each
		/// name.
		/// </summary>
		private static List<ValueStereotype> stereotypeDefinitions = new List<ValueStereotype>();

		private static string timeSeriesGroup = "";

		/// <summary>
		/// Passed to every ValueStereotype.ReadXml. Init throws if the model has no ValueNode
		/// class.
		/// </summary>
		private static AlfaClass valueNodeClass = null;

		/// <summary>
		/// Sorted class names computed by GetAllowedCreateClasses and handed to each stereotype
		/// definition while it is read.
		/// </summary>
		private static AlfaStrArray allowedCreateClasses = new AlfaStrArray();
		/// <summary>
		/// Guards Init and Reset, so a reset cannot interleave with a read in progress.
		/// </summary>
		private static readonly Object lockObj = new Object ();
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ValueManager() : base()
		{
		}

		/// <summary>
		/// Initialises members and sets empty object state.
		/// </summary>
		public ValueManager(IAlfaContext aCntx) : base(aCntx)
		{
			// Only this constructor runs Init. The parameterless constructor leaves the static
			// definition as it is.
			Init();
		}

		/// <summary>
		/// Replaces every static field with a new empty value and clears bInit, so the next Init
		/// reads the XML object again.
		/// </summary>
		public static void Reset()
		{
			lock (lockObj)
			{
				bInit = false;

				gaps = new AlfaStrArray();

				stereotypeDefinitions = new List<ValueStereotype>();

				timeSeriesGroup = "";

				valueNodeClass = null;

				allowedCreateClasses = new AlfaStrArray();
			}
		}

		/// <summary>
		/// Lock name passed to Cntx.SetTrLock by RemoveNode, the state propagation methods and
		/// ComputeWeights, so these graph-wide operations all use the same transaction lock.
		/// </summary>
		private string lockString = "ValueManager";

		[AlfaMethod("SolutionManagerHandler", "OnGetDefaultXmlDef")]
		public override string GetDefaultXmlDef()
		{
			// Serialises the current static definition through WriteXml into a UTF-8 memory stream
			// and reads it back as a string.
			MemoryStream mstream = new MemoryStream(1024);
			try
			{
				AlfaXmlWriter writer = new AlfaXmlWriter(mstream, System.Text.Encoding.UTF8);
				writer.WriteStartDocument();
				WriteXml(writer);
				writer.WriteEndDocument();
				writer.Flush();
				// Rewinds the stream after writing, because ReadToEnd would otherwise start at the
				// end and return nothing.
				mstream.Position = 0;
				StreamReader reader = new StreamReader(mstream, System.Text.Encoding.UTF8);

				return reader.ReadToEnd();
			}
			finally
			{
				mstream.Close();
			}
		}

		protected void Init()
		{
			// Unlocked fast path: once the definition is loaded, callers skip the lock entirely.
			if (bInit)
				return;

			lock (lockObj)
			{
				// Checked again under the lock, because another thread may have finished loading
				// while this one was waiting.
				if (bInit)
					return;

				// These two values must be set before ReadXml runs, because ReadXml passes both of
				// them to each stereotype definition.
				allowedCreateClasses = GetAllowedCreateClasses();

				valueNodeClass = Cntx.ModelSource.FindClassByName("ValueNode");
				if (valueNodeClass == null)
					throw new AlfaSolutionException(SolTr.Translate("Class ValueNode cannot be found."));

				AlfaXmlObject xmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef("ValueManager");
				if (xmlObj == null)
					throw new AlfaSolutionException(SolTr.Translate("The XML object ValueManager cannot be found."));

				// Read subordinate XML elements
				MemoryStream mstream = null;
				StreamWriter sw = null;
				XmlTextReader textReader = null;
				try
				{
					// Copies the XmlDef string into a memory stream and rewinds it, so that
					// XmlTextReader can read it from the start.
					mstream = new MemoryStream();
					sw = new StreamWriter(mstream);
					sw.Write(xmlObj.XmlDef);
					sw.Flush();
					mstream.Position = 0;
					textReader = new XmlTextReader(mstream);
					while (textReader.Read())
					{
						// Every ValueManager element found is passed to ReadXml, and its contents
						// are added to the same static fields.
						if (textReader.NodeType == XmlNodeType.Element && textReader.Name == "ValueManager")
						{
							ReadXml(textReader);
						}
					}
				}
				finally
				{
					// Runs even when reading throws. bInit then stays false, so the next Init
					// reads again, and ReadXml skips stereotype names that are already present.
					if (gaps.Count == 0)
						gaps.Add("=");

					if (mstream != null)
						mstream.Close();

					if (sw != null)
						sw.Close();

					if (textReader != null)
						textReader.Close();
				}

				bInit = true;
			}
		}

		/// <summary>
		/// Reads ClassEntry items from the ValueManagementCreateClasses XML object and matches them
		/// against the model classes. A matching class is added if it has a table. If its entry has
		/// SubClasses set, every child class that has a table is added as well. When the XML object
		/// is missing, the result is empty.
		/// </summary>
		private AlfaStrArray GetAllowedCreateClasses()
		{
			AlfaStrArray classes = new AlfaStrArray();

			AlfaXmlObject xmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef("ValueManagementCreateClasses");
			AlfaClassEntryArray createClasses = new AlfaClassEntryArray();

			if (xmlObj != null)
			{
				ReadXmlObject(xmlObj.XmlDef, createClasses);
			}

			for (int i = 0; i < Cntx.ModelSource.Classes.Count; i++)
			{
				AlfaClass clasee = Cntx.ModelSource.Classes[i];
				// An entry matches a model class by its class name. Classes without an entry are
				// ignored, together with their children.
				AlfaClassEntry cce = createClasses.Find(clasee.Name);
				if (cce != null)
				{
					if (clasee.HasTable)
					{
						classes.Adjoin(clasee.Name);
					}

					if (cce.SubClasses)
					{
						AlfaClassArray subArray = new AlfaClassArray();
						clasee.GetAllChildren(subArray);
						for (int j = 0; j < subArray.Count; j++)
						{
							AlfaClass subClass = subArray[j];
							if (subClass.HasTable)
							{
								classes.Adjoin(subClass.Name);
							}
						}
					}
				}
			}

			// The list is sorted before it is returned.
			classes.Sort();

			return classes;
		}

		/// <summary>
		/// Adds one AlfaClassEntry per ClassEntry element found anywhere in the definition. An
		/// empty definition adds nothing.
		/// </summary>
		private void ReadXmlObject(string aDef, AlfaClassEntryArray createClasses)
		{
			if (aDef == "")
				return;

			XmlTextReader textReader = null;
			StringReader defReader = null;
			try
			{
				defReader = new StringReader(aDef);
				textReader = new XmlTextReader(defReader);

				while (textReader.Read())
				{
					if (textReader.NodeType == XmlNodeType.Element && textReader.Name == "ClassEntry")
					{
						AlfaClassEntry ce = new AlfaClassEntry();
						ce.ReadXml(textReader);
						createClasses.Add(ce);
					}
				}
			}
			finally
			{
				if (defReader != null)
					defReader.Close();

				if (textReader != null)
					textReader.Close();
			}
		}

		/// <summary>
		/// Reads XML representation.
		/// </summary>
		public void ReadXml(XmlTextReader reader)
		{
			// A missing Gaps or TimeSeriesGroup attribute leaves the current value unchanged. Gaps
			// are given as a comma-separated list.
			string s = reader.GetAttribute("Gaps");
			if (s != null)
				gaps.Set(s, ',');

			s = reader.GetAttribute("TimeSeriesGroup");
			if (s != null)
				timeSeriesGroup = s;

			// Empty element?
			if (reader.IsEmptyElement)
				return;

			// Read non empty element
			while (reader.Read())
			{
				// Stops at the first end tag. This is the end of ValueManager only if each
				// StereotypeDefinition's ReadXml has consumed its own end tag.
				if (reader.NodeType == XmlNodeType.EndElement)
					break;

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "StereotypeDefinition")
				{
					ValueStereotype st = new ValueStereotype();
					st.ReadXml(reader, valueNodeClass, allowedCreateClasses, 1);
					// Definitions without a name are dropped. A later definition with a name
					// already in the list is dropped, so the first one wins.
					if (st != null && !string.IsNullOrEmpty(st.Name) && stereotypeDefinitions.Find(s => s.Name == st.Name) == null) // Avoid duplicated entries
					{
						stereotypeDefinitions.Add(st);
					}
				}
			}
		}

		/// <summary>
		/// Writes object as XML element.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			// Writes the same attributes and child elements that ReadXml reads, so the output can
			// be read back in.
			writer.WriteStartElement("ValueManager");
			writer.WriteAttributeString("Gaps", gaps.ToCommaString());
			writer.WriteAttributeString("TimeSeriesGroup", timeSeriesGroup);

			for (int i = 0; i < stereotypeDefinitions.Count; i++)
			{
				stereotypeDefinitions[i].WriteXml(writer);
			}

			writer.WriteEndElement();
		}


		#region ========== Properties =============

		/// <summary>
		/// List of gap symbols which are used between the entries of a predicate
		/// when calculating the arc weights.
		/// </summary>
		public AlfaStrArray Gaps
		{
			// Reads and writes the static field, so setting it on one instance changes the
			// definition seen by every instance.
			get { return gaps; }
			set { gaps = value; }
		}

		/// <summary>
		/// Name of time series group.
		/// </summary>
		public string TimeSeriesGroup
		{
			get { return timeSeriesGroup; }
			set { timeSeriesGroup = value; }
		}

		/// <summary>
		/// List of stereotype definitions.
		/// </summary>
		public List<ValueStereotype> StereotypeDefinitions
		{
			get { return stereotypeDefinitions; }
			set { stereotypeDefinitions = value; }
		}

		#endregion

		/// <summary>
		/// Gets the stereotypes of the next level below the stereotype of the given node.
		/// </summary>
		public List<ValueStereotype> GetNodeSubStereotypes(AlfaReference aNode)
		{
			// Takes the node's combined class and stereotype name, and ParseClassName rewrites
			// stName in place. Returns null when that yields an empty name, and an empty list when
			// no definition has that name.
			List<ValueStereotype> nextStereotypes = null;

			string stName = Cntx.ModelSource.GetClassAndStereotypeName(aNode);
			AlfaClass.ParseClassName(stName, ref stName);

			if (string.IsNullOrEmpty(stName))
				return nextStereotypes;

			ValueStereotype st = stereotypeDefinitions.Find(s => s.Name == stName);

			if (st != null)
			{
				nextStereotypes = st.GetNextLevelStereotypes(stereotypeDefinitions);
			}

			if (nextStereotypes == null)
				nextStereotypes = new List<ValueStereotype>();

			return nextStereotypes;
		}

		/// <summary>
		/// Returns the distinct names of all stereotype definitions.
		/// </summary>
		private AlfaStrArray GetAllStereotypeNames()
		{
			AlfaStrArray names = new AlfaStrArray();

			for (int i = 0; i < stereotypeDefinitions.Count; i++)
			{
				if (!names.Contains(stereotypeDefinitions[i].Name))
					names.Add(stereotypeDefinitions[i].Name);
			}
			return names;
		}

		/// <summary>
		/// Gets all root stereotype names.
		/// </summary>
		public AlfaStrArray GetRootStereotypeNames()
		{
			// A root is any definition whose name never appears as a child of another definition.
			// Example: A has children B and C, and B has child C. The child names are {B, C}, so
			// the result is [A]. If every name is someone's child, the result is empty.
			AlfaStrArray names = new AlfaStrArray();

			if (stereotypeDefinitions != null)
			{
				List<string> childrenNames = new List<string>();

				for (int i = 0; i < stereotypeDefinitions.Count; i++)
				{
					ValueStereotype st = stereotypeDefinitions[i];
					if (st.ChildStereotypes == null || st.ChildStereotypes.Count == 0)
						continue;

					for (int j = 0; j < st.ChildStereotypes.Count; j++)
					{
						ChildStereotype child = st.ChildStereotypes[j];
						if (!childrenNames.Contains(child.Name))
							childrenNames.Add(child.Name);
					}
				}

				List<ValueStereotype> roots = stereotypeDefinitions.FindAll(s => !childrenNames.Contains(s.Name));
				if (roots != null)
				{
					for (int i = 0; i < roots.Count; i++)
						names.Add(roots[i].Name);
				}
			}

			return names;
		}

		/// <summary>
		/// Gets all root stereotypes.
		/// </summary>
		public List<ValueStereotype> GetRootStereotypes()
		{
			// Uses the same root rule as GetRootStereotypeNames but returns the definitions
			// themselves. The result is never null.
			List<ValueStereotype> roots = null;

			if (stereotypeDefinitions != null)
			{
				List<string> childrenNames = new List<string>();

				for (int i = 0; i < stereotypeDefinitions.Count; i++)
				{
					ValueStereotype st = stereotypeDefinitions[i];
					if (st.ChildStereotypes == null || st.ChildStereotypes.Count == 0)
						continue;

					for (int j = 0; j < st.ChildStereotypes.Count; j++)
					{
						ChildStereotype child = st.ChildStereotypes[j];
						if (!childrenNames.Contains(child.Name))
							childrenNames.Add(child.Name);
					}
				}

				roots = stereotypeDefinitions.FindAll(s => !childrenNames.Contains(s.Name));
			}

			if (roots == null)
				roots = new List<ValueStereotype>();

			return roots;
		}

		/// <summary>
		/// Gets the stereotypes following the stereotype of the given node.
		/// </summary>
		public List<ValueStereotype> GetNextStereotypes(AlfaReference aNode)
		{
			// Returns null when the node has no stereotype name. The string overload returns an
			// empty list for an unknown name.
			string stName = Cntx.ModelSource.GetClassAndStereotypeName(aNode);
			AlfaClass.ParseClassName(stName, ref stName);

			if (string.IsNullOrEmpty(stName))
				return null;

			return GetNextStereotypes(stName);
		}

		/// <summary>
		/// Gets the stereotypes following the given stereotype.
		/// </summary>
		public List<ValueStereotype> GetNextStereotypes(string aStereotype)
		{
			ValueStereotype st = stereotypeDefinitions.Find(s => s.Name == aStereotype);
			if (st != null)
				return st.GetNextLevelStereotypes(stereotypeDefinitions);

			return new List<ValueStereotype>();
		}

		/// <summary>
		/// Checks whether the stereotype of the node is a root stereotype.
		/// </summary>
		public bool IsRootStereotype(AlfaReference aNode)
		{
			// Reads the Stereotype attribute directly and recomputes the set of roots on each
			// call.
			string stName = Cntx.GetStrValue(aNode, "Stereotype");
			return GetRootStereotypeNames().Contains(stName);
		}

		/// <summary>
		/// Gets the names of all stereotypes.
		/// </summary>
		public AlfaStrArray GetStereotypeNames()
		{
			AlfaStrArray names = new AlfaStrArray();

			for (int i = 0; i < stereotypeDefinitions.Count; i++)
			{
				ValueStereotype st = stereotypeDefinitions[i];
				if (!names.Contains(st.Name))
					names.Add(st.Name);
			}
			return names;
		}

		/// <summary>
		/// Gets the stereotype with the given name.
		/// </summary>
		public ValueStereotype GetStereotype(string aName)
		{
			return stereotypeDefinitions.Find(s => s.Name == aName);
		}

		/// <summary>
		/// Gets the stereotype of the given node.
		/// </summary>
		public ValueStereotype GetStereotype(AlfaReference aNode)
		{
			string stName = Cntx.GetStrValue(aNode, "Stereotype");
			return GetStereotype(stName);
		}

		/// <summary>
		/// Gets the names of the stereotypes which may be mapped to the given class.
		/// </summary>
		public AlfaStrArray GetStereotypes4MappingClass(string aClassName)
		{
			AlfaStrArray names = new AlfaStrArray();

			for (int i = 0; i < stereotypeDefinitions.Count; i++)
			{
				ValueStereotype st = stereotypeDefinitions[i];
				// Each name is listed once, even if several definitions share it.
				if (st.MappingClasses.Contains(aClassName) && !names.Contains(st.Name))
					names.Add(st.Name);
			}
			return names;
		}

		/// <summary>
		/// Gets the names of the stereotypes which may be mapped to the class of the given instance.
		/// </summary>
		public AlfaStrArray GetStereotypes4MappingClass(AlfaInstance anInst)
		{
			string classAndStereotypeName = anInst.ClassAndStereotypeName;
			string className = anInst.Class.Name;
			AlfaStrArray names = new AlfaStrArray();

			for (int i = 0; i < stereotypeDefinitions.Count; i++)
			{
				ValueStereotype st = stereotypeDefinitions[i];
				// A definition matches if it lists either the instance's combined class and
				// stereotype name or its bare class name.
				if (st.MappingClasses.Contains(classAndStereotypeName) || st.MappingClasses.Contains(className))
				{
					if (!names.Contains(st.Name))
						names.Add(st.Name);
				}
			}
			return names;
		}

		/// <summary>
		/// Checks whether the object may be mapped to the given value node.
		/// </summary>
		public void CheckStereotypeToAdd(AlfaReference anObj, AlfaReference aNode)
		{
			// Returns silently only when the node's stereotype lists the object's combined class
			// and stereotype name. Any other case throws with a translated message. The message
			// uses the stereotype caption when the object's class defines that stereotype, and it
			// names the permitted classes when there are any.
			string stName = Cntx.GetStrValue(aNode, "Stereotype");
			ValueStereotype st = GetStereotype(stName);
			if (st == null)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("The stereotype '{0}' has not been found."), stName));

			AlfaInstance inst = Cntx.GetInstance(anObj);
			if (inst == null)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("The object does not exist.")));

			if (st.MappingClasses.Contains(inst.ClassAndStereotypeName))
				return;

			string objCaption = inst.ClassAndStereotypeName;
			AlfaStereotype objStereotype = inst.Class.Stereotypes.Find(inst.StereotypeName);
			if (objStereotype != null)
				objCaption = Tr.TranslateMM(objStereotype.Caption);

			string msg = string.Format(Tr.Translate("You have selected a {0}. This is not permitted for {1}."), objCaption, stName);
			if (st.MappingClasses.Count > 0)
				msg += string.Format(Tr.Translate("You must select a {0}."), st.MappingClasses.ToCommaString());

			throw new AlfaSolutionException(msg);
		}

		/// <summary>
		/// Creates a data set with an empty row and one row per stereotype name.
		/// </summary>
		public AlfaDataSet CreateStereotypeDataSet(string selStereotypeName)
		{
			// The first row holds an empty name and is selected when selStereotypeName is empty.
			// Each distinct stereotype name then gets one row, and the row whose name matches
			// selStereotypeName is marked selected.
			AlfaDataSet ds = Cntx.CreateDataSet("", "");
			ds.AddColumn("Name", AlfaValueType.String, false);
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo("Name", 0);

			AlfaStrArray names = new AlfaStrArray();

			AlfaDataSetRow row = ds.AddEmptyRow();
			row.Values[0].Set("");
			if (selStereotypeName == "")
				ds.Select(0, true);

			for (int i = 0; i < stereotypeDefinitions.Count; i++)
			{
				ValueStereotype st = stereotypeDefinitions[i];
				if (st == null || names.Contains(st.Name))
					continue;

				names.Add(st.Name);
				row = ds.AddEmptyRow();
				row.Values[0].Set(st.Name);
				if (st.Name == selStereotypeName)
					row.IsSelected = true;
			}

			return ds;
		}

		/// <summary>
		/// Gets the value nodes which have no parent node.
		/// </summary>
		public AlfaDataSet GetRootNodes(string showProps, string sortProps)
		{
			// The left join pairs each node with the arcs where it is the tail. A node that is
			// never a tail has a null Head, which makes it a root. Results are limited by the
			// current user's mandates.
			showProps += ",ValueNode.Weight";
			AlfaSql sql = new AlfaSql("ValueNode", showProps, sortProps);
			sql.Join = "LeftJoin ValueArc ON ValueNode.RefStr = ValueArc.Tail";
			sql.Where = "ValueArc.Head IS NULL";
			sql.Mandates = Cntx.GetCurrentUser().MandateMask;
			return Cntx.GetDataSet(sql);
		}

		/// <summary>
		/// Gets the direct sub nodes of the given value node.
		/// </summary>
		public AlfaDataSet GetSubNodes(AlfaReference aNode, string showProps, string sortProps)
		{
			// Selects nodes that are tails of arcs headed by aNode, adding the arc weight and arc
			// reference to the caller's columns.
			showProps += ",ValueNode.Weight,ValueArc.Weight,ValueArc.RefStr";
			AlfaSql sql = new AlfaSql("ValueNode", showProps, sortProps);
			sql.Join = "LeftJoin ValueArc ON ValueNode.RefStr = ValueArc.Tail";
			sql.Where = "ValueArc.Head CONTAINS " + aNode.ToSqlString();
			sql.Mandates = Cntx.GetCurrentUser().MandateMask;
			return Cntx.GetDataSet(sql);
		}

		/// <summary>
		/// Initialises a new sub node of the given head with the selected stereotype.
		/// </summary>
		public void CreateSubNode(AlfaReference aHead, AlfaReference aNode, string selectedStereotype)
		{
			// The parent's stereotype must exist and have at least one non-null next-level
			// stereotype, otherwise this throws. aNode is then given the selected stereotype and
			// the parent's ObjectState. If the selection is not a next-level stereotype, nothing
			// is changed.
			string parentStName = Cntx.GetStrValue(aHead, "Stereotype");
			ValueStereotype parentSt = stereotypeDefinitions.Find(s => s.Name == parentStName);
			if (parentSt == null)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Parent stereotype {0} not found."), parentStName));

			if (parentSt.ChildStereotypes == null || parentSt.ChildStereotypes.Count == 0)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Parent stereotype {0} has no subordinate stereotype."), parentStName));

			bool hasNext = false;
			List<ValueStereotype> nextStereotypes = parentSt.GetNextLevelStereotypes(stereotypeDefinitions);
			for (int i = 0; i < nextStereotypes.Count; i++)
			{
				if (nextStereotypes[i] != null)
				{
					hasNext = true;
					break;
				}
			}

			if (!hasNext)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Parent stereotype {0} has no subordinate stereotype."), parentStName));

			for (int i = 0; i < nextStereotypes.Count; i++)
			{
				if (selectedStereotype != nextStereotypes[i].Name)
					continue;

				Cntx.SetStereotypeAndID(aNode, nextStereotypes[i].Name);
				Cntx.CopyInstance(aHead, aNode, "ObjectState");
			}
		}

		/// <summary>
		/// Creates an arc between head and tail. Returns an empty reference if the arc already exists.
		/// </summary>
		public AlfaReference CreateArc(AlfaReference aHead, AlfaReference aTail)
		{
			// An existing arc with the same head and tail makes this return AlfaReference.Empty
			// without creating anything.
			AlfaSql sql = new AlfaSql("ValueArc", "", "");
			sql.Where = "(AND Head CONTAINS " + aHead.ToSqlString() + " Tail CONTAINS " + aTail.ToSqlString() + ")";
			if (Cntx.GetDataSet(sql).Count > 0)
				return AlfaReference.Empty;

			string headStName = Cntx.GetStrValue(aHead, "Stereotype");
			string tailStName = Cntx.GetStrValue(aTail, "Stereotype");

			ValueStereotype headSt = stereotypeDefinitions.Find(s => s.Name == headStName);
			if (headSt == null)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Stereotype {0} not found"), headStName));

			if (headSt.ChildStereotypes == null || headSt.ChildStereotypes.Count == 0)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Parent stereotype {0} has no subordinate stereotype."), headStName));

			bool hasNext = false;
			List<ValueStereotype> nextStereotypes = headSt.GetNextLevelStereotypes(stereotypeDefinitions);
			for (int i = 0; i < nextStereotypes.Count; i++)
			{
				if (nextStereotypes[i] != null)
				{
					hasNext = true;
					break;
				}
			}

			if (!hasNext)
				throw new AlfaSolutionException(string.Format(SolTr.Translate("Parent stereotype {0} has no subordinate stereotype."), headStName));

			// The tail's stereotype must be one of the non-null next-level stereotypes of the
			// head's stereotype. Otherwise this throws.
			bool allowed = false;
			for (int i = 0; i < nextStereotypes.Count; i++)
			{
				if (nextStereotypes[i] != null && nextStereotypes[i].Name == tailStName)
				{
					allowed = true;
					break;
				}
			}

			if (!allowed)
				throw new AlfaSolutionException(SolTr.Translate("A value node of this stereotype cannot be added to the selected value node."));

			AlfaInstance arc = Cntx.CreateInstance("ValueArc");
			Cntx.AddRelation(arc.Reference, "Head", aHead);
			Cntx.AddRelation(arc.Reference, "Tail", aTail);
			return arc.Reference;
		}

		/// <summary>
		/// Removes the node from its parent and deletes it with its sub nodes
		/// if it has no other parent.
		/// </summary>
		public void RemoveNode(AlfaReference parentNode, AlfaReference aNode)
		{
			// Takes the transaction lock and loads every arc once. The recursive overload then
			// works on this cached set.
			Cntx.SetTrLock(lockString);
			AlfaSql sql = new AlfaSql("ValueArc", "Head,Tail", "");
			AlfaDataSet arcDS = Cntx.GetDataSet(sql);
			RemoveNode(parentNode, aNode, arcDS);
		}

		/// <summary>
		/// arcDS is read once before any deletion; arcs deleted in this call are marked in it and
		/// no longer count as parents. A node with more than one parent only loses its arc to parentNode
		/// and is kept. Otherwise its children are removed recursively under the same rule, and
		/// then the node itself is deleted.
		/// </summary>
		private void RemoveNode(AlfaReference parentNode, AlfaReference aNode, AlfaDataSet arcDS)
		{
			bool deleteNode = true;
			// Counts the arcs into aNode that still have a head. Heads cleared earlier in the same
			// call no longer count. Example: C has arcs from A and B. Removing C under A counts 2,
			// so only the A to C arc is deleted. A later removal under B counts 1, so C is
			// deleted.
			AlfaDataSetRowArray parentArcs = arcDS.FindRowsByValue("Tail", aNode);
			int parentCount = 0;
			for (int i = 0; i < parentArcs.Count; i++)
			{
				if (!AlfaReference.IsNullOrEmpty(parentArcs[i].GetReference(arcDS.GetColIndex("Head"))))
					parentCount++;
			}
			if (parentCount > 1)
				deleteNode = false;

			for (int i = 0; i < parentArcs.Count; i++)
			{
				// Deletes the arc from parentNode and blanks its Head in the cache, so later
				// parent counts in this call do not see it.
				if (parentArcs[i].GetReference(arcDS.GetColIndex("Head")).Equals(parentNode))
				{
					Cntx.DeleteInstance(parentArcs[i].Reference);
					parentArcs[i].Values[arcDS.GetColIndex("Head")].Set(AlfaReference.Empty);
				}
			}

			if (!deleteNode)
				return;

			// Children are taken from the same cache. Each recursive call passes aNode as the
			// parent, so the child's arc from aNode is deleted first.
			AlfaDataSetRowArray childArcs = arcDS.FindRowsByValue("Head", aNode);
			for (int i = 0; i < childArcs.Count; i++)
			{
				AlfaReference child = childArcs[i].GetReference(arcDS.GetColIndex("Tail"));
				RemoveNode(aNode, child, arcDS);
			}

			// The node itself is deleted only after all of its children have been handled.
			Cntx.DeleteInstance(aNode);
		}

		/// <summary>
		/// Sets the active state to the arcs leading from active parent nodes to the given node.
		/// </summary>
		public void PropagateActiveState(AlfaReference aNode)
		{
			// Selects the arcs into aNode whose head node is active and sets them active. Arcs
			// from inactive parents are left unchanged. A node that is not a root and has no
			// active parent causes an exception.
			string activeState = ObjectStateManager.GetActiveStateName(Cntx);
			bool isRoot = IsRootStereotype(aNode);

			AlfaSql sql = new AlfaSql("ValueArc", "", "");
			sql.Join = "InnerJoin ValueNode ON ValueNode.RefStr = ValueArc.Head";
			sql.Where = "(AND ValueArc.Tail CONTAINS " + aNode.ToSqlString() + " ValueNode.ObjectState LIKE '" + activeState + "')";
			AlfaDataSet arcDS = Cntx.GetDataSet(sql);

			if (arcDS.Count == 0 && !isRoot)
				throw new AlfaSolutionException(SolTr.Translate("The value node cannot be set to active because it has no parent value nodes that are active."));

			for (int i = 0; i < arcDS.Count; i++)
			{
				Cntx.GetInstanceForUpdate(arcDS[i].Reference);
				Cntx.PutValue(arcDS[i].Reference, "ObjectState", activeState);
			}
		}

		/// <summary>
		/// Propagates the plan state from the given node.
		/// </summary>
		public void PropagetePlanState(AlfaReference aNode)
		{
			// Takes the transaction lock and loads every node and every arc once, so
			// PropagateState can test and update states in memory.
			Cntx.SetTrLock(lockString);
			string planState = ObjectStateManager.GetPlanStateName(Cntx);

			AlfaSql sql = new AlfaSql("ValueNode", "ObjectState,Stereotype");
			AlfaDataSet nodeDS = Cntx.GetDataSet(sql);

			sql = new AlfaSql("ValueArc", "Head,Tail,ObjectState");
			AlfaDataSet arcDS = Cntx.GetDataSet(sql);

			PropagateState(aNode, nodeDS, arcDS, planState);
		}

		/// <summary>
		/// Propagates the retired state from the given node.
		/// </summary>
		public void PropagateRetiredState(AlfaReference aNode)
		{
			// Same as the plan state propagation, but with the retired state name.
			Cntx.SetTrLock(lockString);
			string retiredState = ObjectStateManager.GetRetiredStateName(Cntx);

			AlfaSql sql = new AlfaSql("ValueNode", "ObjectState,Stereotype");
			AlfaDataSet nodeDS = Cntx.GetDataSet(sql);

			sql = new AlfaSql("ValueArc", "Head,Tail,ObjectState");
			AlfaDataSet arcDS = Cntx.GetDataSet(sql);

			PropagateState(aNode, nodeDS, arcDS, retiredState);
		}

		/// <summary>
		/// Writes the state both to the stored instance and to the cached row, so later checks in
		/// PropagateState see the new state.
		/// </summary>
		private void SetArcState(AlfaDataSetRow arcRow, AlfaDataSet arcDS, string aState)
		{
			Cntx.GetInstanceForUpdate(arcRow.Reference);
			Cntx.PutValue(arcRow.Reference, "ObjectState", aState);
			arcRow.Values[arcDS.GetColIndex("ObjectState")].Set(aState);
		}

		/// <summary>
		/// Sets the state on every arc into and out of aNode. It then walks the stereotype levels
		/// below, breadth first, with pending growing while it is iterated. A stereotype that has
		/// no nodes at all is skipped together with its sub levels.
		/// </summary>
		private void PropagateState(AlfaReference aNode, AlfaDataSet nodeDS, AlfaDataSet arcDS, string aState)
		{
			// The state of aNode itself is not changed here. Only its incoming and outgoing arcs
			// are set.
			AlfaDataSetRowArray arcRows = arcDS.FindRowsByValue("Tail", aNode);
			for (int i = 0; i < arcRows.Count; i++)
				SetArcState(arcRows[i], arcDS, aState);

			arcRows = arcDS.FindRowsByValue("Head", aNode);
			for (int i = 0; i < arcRows.Count; i++)
				SetArcState(arcRows[i], arcDS, aState);

			// Starts with the stereotypes directly below aNode's stereotype. When the node has no
			// stereotype name, pending is null and the loop does not run.
			List<ValueStereotype> pending = GetNextStereotypes(aNode);
			int index = 0;
			while (pending != null && index < pending.Count)
			{
				ValueStereotype st = pending[index];
				index++;
				if (st == null)
					continue;

				// Nodes are matched by stereotype across the whole cache, not only among the
				// descendants of aNode.
				AlfaDataSetRowArray nodeRows = nodeDS.FindRowsByValue("Stereotype", st.Name);
				if (nodeRows.Count == 0)
					continue;

				for (int i = 0; i < nodeRows.Count; i++)
				{
					AlfaDataSetRow nodeRow = nodeRows[i];
					if (nodeRow.GetString(nodeDS.GetColIndex("ObjectState"), false) == aState)
						continue;

					// A node changes its state only if all incoming arcs have the state already
					AlfaDataSetRowArray nodeArcs = arcDS.FindRowsByValue("Tail", nodeRow.Reference);
					// Example: b1 has arcs from a1, already in the state, and from a2, not yet in
					// it. b1 is skipped. A node with no incoming arcs at all passes this test.
					bool otherState = false;
					for (int j = 0; j < nodeArcs.Count; j++)
					{
						if (nodeArcs[j].GetString(arcDS.GetColIndex("ObjectState"), false) != aState)
							otherState = true;
					}

					if (otherState)
						continue;

					Cntx.GetInstanceForUpdate(nodeRow.Reference);
					Cntx.PutValue(nodeRow.Reference, "ObjectState", aState);
					nodeRow.Values[nodeDS.GetColIndex("ObjectState")].Set(aState);

					// The new node's outgoing arcs are set, so that nodes on the next level can
					// pass the incoming-arc test.
					nodeArcs = arcDS.FindRowsByValue("Head", nodeRow.Reference);
					for (int j = 0; j < nodeArcs.Count; j++)
						SetArcState(nodeArcs[j], arcDS, aState);
				}

				// Sub levels are appended to the end of pending, which gives breadth-first order.
				// A stereotype below several parents is queued once for each parent it is reached
				// from.
				List<ValueStereotype> nextStereotypes = GetNextStereotypes(st.Name);
				if (nextStereotypes != null)
				{
					for (int i = 0; i < nextStereotypes.Count; i++)
						pending.Add(nextStereotypes[i]);
				}
			}
		}

		/// <summary>
		/// Checks whether sub nodes may be added to the given node.
		/// </summary>
		public bool IsSublevelAllowed(AlfaReference aNode)
		{
			// True when at least one non-null stereotype exists below the node's stereotype. False
			// when there are none or when the node has no stereotype name.
			List<ValueStereotype> nextStereotypes = GetNextStereotypes(aNode);
			bool allowed = false;
			if (nextStereotypes != null)
			{
				for (int i = 0; i < nextStereotypes.Count; i++)
				{
					if (nextStereotypes[i] != null)
					{
						allowed = true;
						break;
					}
				}
			}
			return allowed;
		}

		/// <summary>
		/// Creates the data set of the predicate of the given node: the active sub nodes
		/// in predicate order, separated by rows holding the gap symbols.
		/// </summary>
		public AlfaDataSet CreatePredicateDataSet(AlfaReference aNode)
		{
			AlfaDataSet ds = Cntx.CreateDataSet("", "");
			ds.Info = new AlfaDataSetInfo();
			ds.Info.FixedColCount = 0;
			ds.Info.ShowRowNumbers = false;
			ds.AddColumn("Name", AlfaValueType.String, false);

			string stName = Cntx.GetStrValue(aNode, "Stereotype");
			ValueStereotype st = GetStereotype(stName);
			// For an unknown stereotype, the data set is returned with only the Name column.
			if (st == null)
				return ds;

			ds.Info.CreateColInfo(st.Name, ds.GetColIndex("Name"));
			ds.AddColumn("Tail", AlfaValueType.Reference, false);
			ds.AddColumn("Arc", AlfaValueType.Reference, false);
			ds.AddColumn("TailWeight", AlfaValueType.Real, false);
			ds.AddColumn("ArcWeight", AlfaValueType.Real, false);

			AlfaDataSetRowInfo boldInfo = DSStyle.GetBoldInfo(ds);
			// The stored predicate alternates tail reference strings and gap symbols. tailDS holds
			// only active arcs from aNode to active nodes, sorted by name.
			AlfaStrArray predicate = Cntx.GetStrArrayValue(aNode, "Predicate");
			AlfaDataSet gapsDS = Cntx.CreateStringDataSet(gaps, false, false, false);

			AlfaSql sql = new AlfaSql("ValueNode", "ValueNode.Name,ValueArc.RefStr,ValueNode.Weight,ValueArc.Weight", "ValueNode.Name");
			sql.Join = "InnerJoin ValueArc ON ValueArc.Tail = ValueNode.RefStr";
			sql.Where = "(AND ValueArc.Head CONTAINS " + aNode.ToSqlString() + " ValueArc.ObjectState LIKE '" + ObjectStateManager.GetActiveStateName(Cntx) + "' ValueNode.ObjectState LIKE '" + ObjectStateManager.GetActiveStateName(Cntx) + "')";
			AlfaDataSet tailDS = Cntx.GetDataSet(sql);

			// The predicate holds tail, gap, tail, gap, ..., tail
			int i = 0;
			string gap = "";
			// Example: the predicate is [t1, >, t2, =, t3] and t2 is inactive. The rows become t1,
			// >, t3. The gap before a missing tail carries over to the next tail, and the gap
			// after it is dropped.
			while (i < predicate.Count)
			{
				AlfaReference tail = new AlfaReference(predicate[i]);
				AlfaDataSetRow tailRow = tailDS.Rows.FindRowByReference(tail);
				if (tailRow == null)
				{
					i += 2;
					continue;
				}

				if (gap != "")
				{
					AlfaDataSetRow gapRow = ds.AddEmptyRow();
					gapRow.Values[ds.GetColIndex("Name")].Set(gap);
					gapRow.CreateCellInfo(ds.GetColIndex("Name"), gapsDS);
					gap = "";
				}

				AlfaDataSetRow row = ds.AddEmptyRow();
				row.Reference = tail;
				row.Values[ds.GetColIndex("Name")].Set(tailRow.GetString(tailDS.GetColIndex("ValueNode.Name"), true));
				row.Values[ds.GetColIndex("Tail")].Set(tail);
				AlfaReference arc = new AlfaReference(tailRow.GetString(tailDS.GetColIndex("ValueArc.RefStr"), true));
				row.Values[ds.GetColIndex("TailWeight")].Set(tailRow.GetReal(tailDS.GetColIndex("ValueNode.Weight")));
				row.Values[ds.GetColIndex("Arc")].Set(arc);
				row.Values[ds.GetColIndex("ArcWeight")].Set(tailRow.GetReal(tailDS.GetColIndex("ValueArc.Weight")));
				row.RowInfo = boldInfo;

				i++;
				// The gap is read only when another tail follows it, so a trailing gap symbol is
				// ignored.
				if (i < predicate.Count - 1)
					gap = predicate[i];
				i++;
			}

			// Append active sub nodes which are not part of the predicate yet
			for (i = 0; i < tailDS.Count; i++)
			{
				AlfaReference tail = tailDS[i].Reference;
				if (predicate.Contains(tail.ToString()))
					continue;

				if (ds.Count > 0)
				{
					AlfaDataSetRow gapRow = ds.AddEmptyRow();
					gapRow.Values[ds.GetColIndex("Name")].Set("=");
					gapRow.CreateCellInfo(ds.GetColIndex("Name"), gapsDS);
				}

				AlfaDataSetRow row = ds.AddEmptyRow();
				row.Reference = tail;
				row.Values[ds.GetColIndex("Name")].Set(tailDS.GetString(i, "ValueNode.Name"));
				row.Values[ds.GetColIndex("Tail")].Set(tail);
				AlfaReference arc = new AlfaReference(tailDS.GetString(i, "ValueArc.RefStr"));
				row.Values[ds.GetColIndex("Arc")].Set(arc);
				row.RowInfo = boldInfo;
			}

			return ds;
		}

		/// <summary>
		/// Swaps name, tail, arc and weights of two rows of the predicate data set and moves the selection.
		/// </summary>
		public void SwapTails(AlfaDataSet ds, int iTail1, int iTail2)
		{
			// Only cell values are exchanged. Each row keeps its Reference and RowInfo.
			// UpdateWeights and ComputeArcWeights read the Tail column, not Reference.
			AlfaDataSetRow row1 = ds.Rows[iTail1];
			AlfaDataSetRow row2 = ds.Rows[iTail2];

			string name1 = row1.GetString(ds.GetColIndex("Name"), true);
			AlfaReference tail1 = row1.GetReference(ds.GetColIndex("Tail"));
			string name2 = row2.GetString(ds.GetColIndex("Name"), true);
			AlfaReference tail2 = row2.GetReference(ds.GetColIndex("Tail"));

			row1.Values[ds.GetColIndex("Name")].Set(name2);
			row1.Values[ds.GetColIndex("Tail")].Set(tail2);
			row2.Values[ds.GetColIndex("Name")].Set(name1);
			row2.Values[ds.GetColIndex("Tail")].Set(tail1);

			AlfaReference arc1 = row1.GetReference(ds.GetColIndex("Arc"));
			AlfaReference arc2 = row2.GetReference(ds.GetColIndex("Arc"));
			double tailWeight1 = row1.GetReal(ds.GetColIndex("TailWeight"));
			double tailWeight2 = row2.GetReal(ds.GetColIndex("TailWeight"));
			double arcWeight1 = row1.GetReal(ds.GetColIndex("ArcWeight"));
			double arcWeight2 = row2.GetReal(ds.GetColIndex("ArcWeight"));
			row1.Values[ds.GetColIndex("Arc")].Set(arc2);
			row2.Values[ds.GetColIndex("Arc")].Set(arc1);
			row1.Values[ds.GetColIndex("TailWeight")].Set(tailWeight2);
			row2.Values[ds.GetColIndex("TailWeight")].Set(tailWeight1);
			row1.Values[ds.GetColIndex("ArcWeight")].Set(arcWeight2);
			row2.Values[ds.GetColIndex("ArcWeight")].Set(arcWeight1);

			// Names, tails, arcs and weights are exchanged. The selection moves to the second row.
			ds.Select(iTail1, false);
			ds.Select(iTail2, true);
		}

		/// <summary>
		/// Stores the predicate of the node and recomputes the weights of its arcs.
		/// </summary>
		public void UpdateWeights(AlfaReference aNode, AlfaDataSet predicateDS)
		{
			// Rebuilds the predicate from the rows in order: the Tail of each even row and the
			// Name of each odd row. Example: rows t1, >, t3 give [t1, >, t3]. An empty data set
			// leaves the stored predicate unchanged.
			if (predicateDS.Count == 0)
				return;

			AlfaInstance inst = Cntx.GetInstanceForUpdate(aNode);
			AlfaStrArray predicate = new AlfaStrArray();

			int i = 0;
			while (true)
			{
				AlfaReference tail = predicateDS.GetReference(i, "Tail");
				predicate.Add(tail.ToString());
				i++;
				if (i == predicateDS.Count)
					break;

				predicate.Add(predicateDS.GetString(i, "Name"));
				i++;
			}

			inst.PutValue("Predicate", predicate);
			// Arc weights are recomputed from the same rows right after the predicate is stored.
			ComputeArcWeights(aNode, predicateDS);
		}

		/// <summary>
		/// Computes the weights of all active arcs and nodes. Returns the nodes
		/// which should have sub nodes but have none.
		/// </summary>
		public AlfaRefArray ComputeWeights()
		{
			Cntx.SetTrLock(lockString);

			AlfaSql sql = new AlfaSql("ValueArc", "Head,Tail", "");
			sql.Where = "ObjectState LIKE '" + ObjectStateManager.GetActiveStateName(Cntx) + "'";
			// Only active arcs are loaded. Each distinct head has its predicate rebuilt and its
			// arc weights written.
			AlfaDataSet arcDS = Cntx.GetDataSet(sql);

			AlfaRefArray heads = arcDS.GetColumnRefArray("Head");
			heads.RemoveDuplications();

			Hashtable arcWeights = new Hashtable();
			for (int i = 0; i < heads.Count; i++)
			{
				AlfaDataSet predicateDS = CreatePredicateDataSet(heads[i]);
				ComputeArcWeights(heads[i], predicateDS);

				for (int j = 0; j < predicateDS.Count; j++)
				{
					AlfaReference arc = predicateDS.GetReference(j, "Arc");
					if (!arc.IsEmpty)
					{
						double weight = predicateDS.GetReal(j, "ArcWeight");
						// Arc weights are collected by arc reference, so ComputeNodeWeights can
						// look them up.
						arcWeights.Add(arc, weight);
					}
				}

				if (predicateDS != null)
					predicateDS.DisposeFonts();
			}

			Hashtable nodeWeights = new Hashtable();
			sql = new AlfaSql("ValueNode", "Stereotype", "");
			sql.Where = "ObjectState LIKE '" + ObjectStateManager.GetActiveStateName(Cntx) + "'";
			AlfaDataSet nodeDS = Cntx.GetDataSet(sql);

			AlfaRefArray deadEnds = new AlfaRefArray();
			// Nodes are processed in the order of the stereotype definitions. A head's weight is
			// read when its stereotype is reached, so weight added to it later by a stereotype
			// further down the list is not passed on to its tails.
			for (int i = 0; i < stereotypeDefinitions.Count; i++)
			{
				ValueStereotype st = stereotypeDefinitions[i];
				if (st == null)
					continue;

				AlfaDataSetRowArray nodeRows = nodeDS.FindRowsByValue("Stereotype", st.Name);
				for (int j = 0; j < nodeRows.Count; j++)
				{
					AlfaReference node = nodeRows[j].Reference;
					// A dead end is an active node without active outgoing arcs whose stereotype
					// declares child stereotypes.
					if (!ComputeNodeWeights(arcDS, nodeWeights, arcWeights, node) && st.ChildStereotypes != null && st.ChildStereotypes.Count > 0)
						deadEnds.Add(nodeRows[j].Reference);
				}
			}

			AlfaRefArray nodes = new AlfaRefArray();
			// Only nodes reached as a tail are written. A node that is only ever a head, such as a
			// root, keeps its stored Weight and DeadEnd values.
			nodes.AddRange(nodeWeights.Keys);
			for (int i = 0; i < nodes.Count; i++)
			{
				if (AlfaReference.IsNullOrEmpty(nodes[i]))
					continue;

				Cntx.GetInstanceForUpdate(nodes[i]);
				double weight = (double)nodeWeights[nodes[i]];
				Cntx.PutValue(nodes[i], "Weight", weight);

				if (deadEnds.Contains(nodes[i]))
					Cntx.PutValue(nodes[i], "DeadEnd", true);
				else
					Cntx.PutValue(nodes[i], "DeadEnd", false);
			}

			return deadEnds;
		}

		/// <summary>
		/// With n tails and gap indices g, step = 1/(n(m(n-1)+1)), where m is the number of gaps.
		/// The first weight is (1 - step·Σ(n-1-i)·g_i)/n, and each later tail adds g_{i-1}·step.
		/// Example: gaps "=", "&gt;" and the predicate t1 &gt; t2 = t3 give step 1/15 and weights
		/// 13/45, 16/45 and 16/45, which sum to 1.
		/// </summary>
		private void ComputeArcWeights(AlfaReference aHead, AlfaDataSet predicateDS)
		{
			if (predicateDS.Count == 0)
				return;

			AlfaRefArray tails = new AlfaRefArray();
			AlfaIntArray gapIndices = new AlfaIntArray();

			int i = 0;
			while (true)
			{
				tails.Add(predicateDS.GetReference(i, "Tail"));
				i++;
				if (i >= predicateDS.Count)
					break;

				string gap = predicateDS.GetString(i, "Name");
				int gapIndex = gaps.IndexOf(gap);
				// A gap symbol that is not in the gaps list counts as index 0, the same as the
				// first symbol.
				if (gapIndex == -1)
					gapIndex = 0;

				gapIndices.Add(gapIndex);
				i++;
			}

			double step = 1d / (tails.Count * (gapIndices.Count * (tails.Count - 1) + 1));

			double weight = 0d;
			for (i = 0; i < gapIndices.Count; i++)
				weight += (tails.Count - 1 - i) * gapIndices[i];

			weight = 1d - step * weight;
			weight /= tails.Count;

			AlfaReference arc = predicateDS.GetReference(0, "Arc");
			Cntx.GetInstanceForUpdate(arc);
			Cntx.PutValue(arc, "Weight", weight);
			predicateDS[0].Values[predicateDS.GetColIndex("ArcWeight")].Set(weight);

			for (i = 1; i < tails.Count; i++)
			{
				weight += gapIndices[i - 1] * step;

				// Later arcs are found through the first row whose Tail matches. The first arc is
				// taken directly from row 0.
				AlfaDataSetRow row = predicateDS.FindRowByValue("Tail", tails[i]);
				if (row != null)
				{
					arc = row.GetReference(predicateDS.GetColIndex("Arc"));
					Cntx.GetInstanceForUpdate(arc);
					Cntx.PutValue(arc, "Weight", weight);
					row.Values[predicateDS.GetColIndex("ArcWeight")].Set(weight);
				}
			}
		}

		/// <summary>
		/// Every tail adds headWeight × arcWeight to its own weight. A head without a weight counts
		/// as 1, and an arc without a weight counts as 1. Example: root R has arcs of 0.4 to A and
		/// 0.6 to B. A then passes 0.5 of its weight to B, so B becomes 0.6 + 0.2 = 0.8. Returns
		/// false when the head has no active outgoing arcs.
		/// </summary>
		private bool ComputeNodeWeights(AlfaDataSet arcDS, Hashtable nodeWeights, Hashtable arcWeights, AlfaReference aHead)
		{
			double headWeight = 1d;
			if (nodeWeights.Contains(aHead))
				headWeight = (double)nodeWeights[aHead];

			AlfaDataSetRowArray arcRows = arcDS.FindRowsByValue("Head", aHead);
			if (arcRows.Count == 0)
				return false;

			for (int i = 0; i < arcRows.Count; i++)
			{
				AlfaReference arc = arcRows[i].Reference;
				AlfaReference tail = arcRows[i].GetReference(arcDS.GetColIndex("Tail"));

				double arcWeight = 1d;
				if (arcWeights.ContainsKey(arc))
					arcWeight = (double)arcWeights[arc];

				double tailWeight = headWeight * arcWeight;
				if (nodeWeights.Contains(tail))
					tailWeight += (double)nodeWeights[tail];

				nodeWeights[tail] = tailWeight;
			}

			return true;
		}

		/// <summary>
		/// Creates the report data set with names and weights of the active nodes of the given stereotype.
		/// </summary>
		public AlfaDataSet CreateWeightsReportDataSet(string stereotypeName)
		{
			// Returns null for an empty name. Single quotes in the name are doubled before it is
			// placed in the query. Results are limited to active nodes within the current user's
			// mandates.
			if (stereotypeName == "")
				return null;

			AlfaSql sql = new AlfaSql("ValueNode", "Name,Weight", "Name,Weight");
			sql.Mandates = Cntx.GetCurrentUser().MandateMask;
			sql.Where = "(AND Stereotype LIKE '" + (stereotypeName ?? "").Replace("'", "''") + "' ObjectState LIKE '" + ObjectStateManager.GetActiveStateName(Cntx) + "')";
			AlfaDataSet ds = Cntx.GetDataSet(sql);

			ds.Info = new AlfaDataSetInfo();
			// Column headers are translated, while the underlying column names stay Name and
			// Weight.
			ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"));
			ds.Info.CreateColInfo(SolTr.Translate("Weight"), ds.GetColIndex("Weight"));
			return ds;
		}
	}
}
