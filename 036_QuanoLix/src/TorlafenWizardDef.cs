/*
 * Holds a tree of wizard steps and reads and writes it as nested XML. Each step carries
 * preconditions, checks, entry, exit and cancel actions, a view scheme, secondary views, class
 * settings and child steps. ReadXml resets a step, takes its attributes, then reads nested
 * elements and recurses into child step elements; WriteXml writes the same elements back in a
 * fixed order. Parent links come from reading or AddStep, depth comes only from reading, and
 * SetLevelId renumbers the dotted ids. Method lists are gathered through the whole tree so
 * RescanMethods can match them by name against a second tree.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;

namespace QuanoLix {
    /// <summary>
    /// One node of the wizard tree; equality with another step or a plain string is by Name,
    /// ignoring case.
    /// </summary>
    public class AlfaWizardStep : IAlfaXmlSerializable, IAlfaQueryScan {
        #region Constructors
        public AlfaWizardStep() {
        }

        public AlfaWizardStep(AlfaWizardStep anObj) {
            XmlSerializableUtils.Copy(anObj, XMLTAG, this);
        }
        /// <summary>
        /// Sets only the view and step type; Name stays empty unless set later or derived by
        /// ReadXml from view and step type.
        /// </summary>
        public AlfaWizardStep(string aView, AlfaWizardStepType aStepType) {
            view = aView;
            stepType = aStepType;
        }
        #endregion

        /// <summary>
        /// Returns a name that no secondary view of this step uses; names are compared with ==, so
        /// case counts. With an empty argument and step name "Order" the result is "SV_Order_1", or
        /// "SV_Order_2" if that is taken; an unused name such as "Detail" comes back unchanged, a
        /// used one becomes "Detail_1", "Detail_2" and so on.
        /// </summary>
        public string GetUniqueSecondaryViewName(string iniName) {
            string result = "";
            if (string.IsNullOrEmpty(iniName))
                iniName = "SV_" + name + "_";
            else {
                if (secondaryViews.Find(delegate (SecondaryViewDef a) { return a.Name == iniName; }) == null)
                    return iniName;
                iniName = iniName + "_";
            }
            // Post-increment in the loop makes the first candidate end in 1, then 2, until Find
            // returns null.
            int i = 1;
            do {
                result = iniName + i++;
            } while (secondaryViews.Find(delegate (SecondaryViewDef a) { return a.Name == result; }) != null);
            return result;
        }

        /// <summary>
        /// Assigns aStep's scheme to this step, then pairs each child with the child of aStep that
        /// has the same name (ignoring case) and recurses; children with no counterpart keep their
        /// own scheme.
        /// </summary>
        public void SetViewSchemes(AlfaWizardStep aStep) {
            viewScheme = aStep.viewScheme;
            for (int i = 0; i < steps.Count; i++) {
                AlfaWizardStep bStep = aStep.Steps.FindByName(steps[i].name);
                if (bStep != null) {
                    steps[i].SetViewSchemes(bStep);
                }
            }
        }

        /// <summary>
        /// Depth-first: returns true on the first scheme in this subtree that reports Changed, so
        /// the rest are not visited; a null scheme counts as unchanged.
        /// </summary>
        public bool IsViewSchemeChanged() {
            if (viewScheme != null) {
                if (viewScheme.Changed) {
                    return true;
                }
            }
            for (int i = 0; i < steps.Count; i++) {
                if (steps[i].IsViewSchemeChanged())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Calls Clear on every non-null scheme in the subtree, this step's first, then each child
        /// in order.
        /// </summary>
        public void ClearViewScheme() {
            if (viewScheme != null)
                viewScheme.Clear();
            for (int i = 0; i < steps.Count; i++) {
                steps[i].ClearViewScheme();
            }
        }

        /// <summary>
        /// Filled from AlfaClassLocalSettings elements in ReadXml and written last by WriteXml;
        /// ReadXml never empties it.
        /// </summary>
        public AlfaClassLocalSettingsArray BaseProperties { get; set; } = new AlfaClassLocalSettingsArray();
        #region Attributes

        public const string XMLTAG = "AlfaWizardStep";
        [JsonIgnoreAttribute]
        public string XmlElementTag {
            get { return XMLTAG; }
        }
        protected string name = "";
        protected string className = "";
        protected string caption = "";
        protected string comment = "";

        public Color CaptionColor {
            get { return captionColor; }
            set { captionColor = value; }
        }
        private Color captionColor = Color.Empty;

        public string CaptionSuffix {
            get { return captionSuffix; }
            set { captionSuffix = value; }
        }
        private string captionSuffix = "";

        public List<SecondaryViewDef> SecondaryViews {
            get { return secondaryViews; }
        }
        private List<SecondaryViewDef> secondaryViews = new List<SecondaryViewDef>();
        
        protected string techComment = "";
        protected string view = "";
        protected string page = "";
        protected string xmlDef = "";
        protected AlfaWizardStepType stepType = AlfaWizardStepType.View;
        /// <summary>
        /// The field is marked for JSON because it is protected and the IsEnabled property is
        /// excluded, so JSON output carries the value under the field's name.
        /// </summary>
        [JsonPropertyAttribute]
        protected bool bEnabled = true;
        protected AlfaWizardConditionArray preConditions = new AlfaWizardConditionArray();
        protected AlfaWizardCheckArray checkEntries = new AlfaWizardCheckArray();

        /// <summary>
        /// Each action list is created with the event type it holds; ReadXml sorts incoming actions
        /// into these three lists by EventType.
        /// </summary>
        protected AlfaWizardActionArray preActions = new AlfaWizardActionArray(WizardActionEventType.StepEntered);
        protected AlfaWizardActionArray postActions = new AlfaWizardActionArray(WizardActionEventType.StepExited);
        protected AlfaWizardActionArray cancelActions = new AlfaWizardActionArray(WizardActionEventType.StepCanceled);
        protected string customEditor = "";
        protected AlfaViewScheme viewScheme = new AlfaViewScheme();
        protected string helpFile = "";
        protected string headerHtml = "";
        protected string baseRefQuery = "";
        /// <summary>
        /// Child steps; only AddStep and ReadXml set their Parent, assigning through the Steps
        /// property does not.
        /// </summary>
        protected AlfaWizardStepArray steps = new AlfaWizardStepArray();
        /// <summary>
        /// Base reference, precondition status and message are runtime state: none is read or
        /// written by the XML methods, and their properties are excluded from JSON.
        /// </summary>
        private AlfaReference baseRef = AlfaReference.Empty;
        private AlfaWizardPrecondStatus precondStatus = AlfaWizardPrecondStatus.Unknown;
        private string precondMessage = "";
        protected string sExitButtonHint = "";
        protected string levelId = "";

        #endregion
        #region Properties

        [JsonIgnoreAttribute]
        public object Tag { get; 
            set; 
        }

        [JsonIgnoreAttribute]
        public AlfaWizardStep Parent {
            get { return parent; }
            set { parent = value; }
        }
        protected AlfaWizardStep parent;

        /// <summary>
        /// Replacing the list does not set Parent or level on the steps it holds.
        /// </summary>
        public AlfaWizardStepArray Steps {
            get { return steps; }
            set { steps = value; }
        }
        public AlfaWizardConditionArray PreConditions {
            get { return preConditions; }
            set { preConditions = value; }
        }

        public AlfaWizardCheckArray CheckEntries {
            get { return checkEntries; }
            set { checkEntries = value; }
        }
        public AlfaWizardActionArray PreActions {
            get { return preActions; }
            set { preActions = value; }
        }
        public AlfaWizardActionArray PostActions {
            get { return postActions; }
            set { postActions = value; }
        }
        public AlfaWizardActionArray CancelActions {
            get { return cancelActions; }
            set { cancelActions = value; }
        }

        [JsonIgnoreAttribute]
        public string HelpFile {
            get { return helpFile; }
            set { helpFile = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Read from the "Number" attribute and always written back.
        /// </summary>
        public int Number {
            get { return number; }
            set { number = value; }
        }

        /// <summary>
        /// Depth in the tree; ReadXml gives each child its parent's level plus one, while steps
        /// added with AddStep keep whatever value they had, 0 by default.
        /// </summary>
        [JsonIgnoreAttribute]
        public int Level {
            get { return level; }
        }
        public string LevelId {
            get { return levelId; }
            set { levelId = value; }
        }
        /// <summary>
        /// Casts the argument, so a non-step throws InvalidCastException; unlike Equals this
        /// comparison is culture-based and does not ignore case.
        /// </summary>
        public int CompareTo(object anObj) {
            AlfaWizardStep aStep = (AlfaWizardStep)anObj;
            return Name.CompareTo(aStep.Name);
        }
        public override string ToString() {
            return Name;
        }
        public string Name { 
            get { return name; }
            set { name = value; }
        }
        public string ClassName {
            get { return className; }
            set { className = value; }
        }
        public string Comment {
            get { return comment; }
            set { comment = value; }
        }
        public string TechComment {
            get { return techComment; }
            set { techComment = value; }
        }
        public string Caption {
            get { return caption; }
            set { caption = value;}
        }
        public string HeaderHtml {
            get { return headerHtml; }
            set { headerHtml = value;}
        }
        public string View {
            get { return view; }
            set { view = value;}
        }
        public string Page {
            get { return page; }
            set { page = value;}
        }
        public AlfaViewScheme ViewScheme {
            get { return viewScheme; }
            set { viewScheme = value;}
        }
        public string XmlDef {
            get { return xmlDef; }
            set { xmlDef = value;}
        }
        public AlfaWizardStepType StepType {
            get { return stepType; }
            set { stepType = value; }
        }
        public string BaseRefQuery {
            get { return baseRefQuery; }
            set { baseRefQuery = value; }
        }
        [JsonIgnoreAttribute]
        public AlfaReference BaseReference {
            get { return baseRef; }
            set { baseRef = value; }
        }
        [JsonIgnoreAttribute]
        public AlfaWizardPrecondStatus PreconditionStatus {
            get { return precondStatus; }
            set { precondStatus = value; }
        }
        [JsonIgnoreAttribute]
        public string PreconditionMessage {
            get { return precondMessage; }
            set { precondMessage = value; }
        }

        /// <summary>
        /// Excluded from JSON because the underlying field bEnabled is serialized directly.
        /// </summary>
        [JsonIgnoreAttribute]
        public bool IsEnabled {
            get { return bEnabled; }
            set { bEnabled = value; }
        }
        public bool IsReadOnly {
            get { return bReadOnly; }
            set { bReadOnly = value; }
        }
        protected bool bReadOnly = false;

        [JsonIgnoreAttribute]
        public bool IsEditor {
            get { return stepType == AlfaWizardStepType.Editor; }
        }

        [JsonIgnoreAttribute]
        public bool IsDecisionTree {
            get { return stepType == AlfaWizardStepType.DecisionTree; }
        }

        public string CustomEditor {
            get { return customEditor; }
            set { customEditor = value; }
        }

        public bool TabAsStep {
            get { return bTabAsStep; }
            set { bTabAsStep = value; }
        }

        public string ExitButtonHint {
            get { return sExitButtonHint; }
            set { sExitButtonHint = value; }
        }

        /// <summary>
        /// Appends to tmp, without clearing it, the methods of the checks, then the preconditions,
        /// then the entry, exit and cancel actions, then recurses into each child, so the result is
        /// a flat list in that order and duplicates are kept.
        /// </summary>
        public void GetStepMethods(AlfaMethodArray tmp) {
            for (int i=0; i<checkEntries.Count;i++) {
                AlfaWizardCheck check = checkEntries[i];
                for (int k=0;k<check.Methods.Count;k++) {
                    tmp.Add(check.Methods[k]);
                }
            }
            for (int i=0; i<preConditions.Count;i++) {
                AlfaWizardCondition cond = preConditions[i];
                for (int k=0;k<cond.Methods.Count;k++) {
                    tmp.Add(cond.Methods[k]);
                }
            }
            for (int j=0;j<preActions.Count;j++) {
                preActions[j].GetActionMethods(tmp);
            }
            for (int j=0;j<postActions.Count;j++) {
                postActions[j].GetActionMethods(tmp);
            }
            for (int j=0;j<cancelActions.Count;j++) {
                cancelActions[j].GetActionMethods(tmp);
            }
            for (int i=0;i<steps.Count;i++) {
                steps[i].GetStepMethods(tmp);
            }
        }

        /// <summary>
        /// Builds flat method lists for this tree and srcStep's tree, then for each method here
        /// takes the one in the source list that Find returns for the same name and copies its
        /// MethodInfo; methods with no match keep their current MethodInfo.
        /// </summary>
        public void RescanMethods(AlfaWizardStep srcStep) {
            AlfaMethodArray destMethods = new AlfaMethodArray();
            GetStepMethods(destMethods);
            AlfaMethodArray srcMethods = new AlfaMethodArray();
            srcStep.GetStepMethods(srcMethods);
            for (int i=0;i<destMethods.Count;i++) {
                AlfaMethod mSrc = srcMethods.Find(destMethods[i].Name);
                if (mSrc != null) {
                    destMethods[i].MethodInfo = mSrc.MethodInfo;
                }
            }
        }

        public void ReadXml(XmlReader reader) {
            // State is reset before reading so that reusing an instance never appends to lists
            // from an earlier load. BaseProperties are not cleared here, so reading twice adds to
            // them.
            viewScheme = new AlfaViewScheme();
            preConditions.Clear();
            checkEntries.Clear();
            steps.Clear();
            secondaryViews.Clear();
            preActions.Clear();
            postActions.Clear();
            cancelActions.Clear();
            comment = "";
            techComment = "";
            // Attributes are matched by exact name; unknown attributes are ignored and absent ones
            // keep the values the fields already had, apart from those reset above.
            for (int i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name") {
                    name = reader.Value;
                } else if (reader.Name=="ClassName") {
                    className = reader.Value;
                } else if (reader.Name == "Number") {
                    // XmlConvert.ToInt32 throws FormatException on a non-numeric value, which ends
                    // the whole read.
                    number = XmlConvert.ToInt32(reader.Value);
                } else if (reader.Name == "LevelId") {
                    levelId = reader.Value;
                } else if (reader.Name == "View") {
                    view = reader.Value;
                } else if (reader.Name == "Page") {
                    page = reader.Value;
                } else if (reader.Name == "Caption") {
                    caption = reader.Value;
                } else if (reader.Name == "CaptionSuffix") {
                    captionSuffix = reader.Value;
                } else if (reader.Name == "CaptionColor") {
                    // ColorTranslator.FromHtml accepts forms such as "#FF0000" or a named color.
                    captionColor = ColorTranslator.FromHtml(reader.Value);
                } else if (reader.Name == "XmlDef") {
                    xmlDef = reader.Value;
                } else if (reader.Name == "Comment") {
                    comment = reader.Value;
                } else if (reader.Name == "TechComment") {
                    techComment = reader.Value;
                } else if (reader.Name == "HeaderHtml") {
                    headerHtml = reader.Value;
                } else if (reader.Name == "CustomEditor") {
                    customEditor = reader.Value;
                } else if (reader.Name == "ViewType" || reader.Name=="StepType") {
                    stepType = (AlfaWizardStepType)Enum.Parse(typeof(AlfaWizardStepType), reader.Value, true);
                } else if (reader.Name == "Enabled") {
                    bEnabled = XmlConvert.ToBoolean(reader.Value);
                } else if (reader.Name == "TabAsStep") {
                    bTabAsStep = XmlConvert.ToBoolean(reader.Value);
                } else if (reader.Name == "IsReadOnly") {
                    bReadOnly = XmlConvert.ToBoolean(reader.Value);
                } else if (reader.Name.Equals("BaseRefQuery")) {
                    baseRefQuery = reader.Value;
                    break;
                } else if (reader.Name == "ExitButtonHint") {
                    sExitButtonHint = reader.Value;
                }
            }
            // A step without a Name gets one from view and type, e.g. view "Orders" with type
            // Editor gives "Orders - Editor".
            if (name == "") {
                name = this.view + " - " + Enum.GetName(typeof(AlfaWizardStepType), this.stepType);
            }
            // Moving back to the element is needed because IsEmptyElement refers to the element
            // node, not to an attribute; a self-closing step has no children and no end tag, so
            // reading on would consume its siblings.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // Reads the step's children until its own end tag; nested step elements are handed to
            // a child ReadXml, which consumes through that child's end tag.
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        if (reader.Name == XMLTAG) {
                            AlfaWizardStep aStep = new AlfaWizardStep();
                            // Level is set before the recursive read so that grandchildren get
                            // their parent's level plus one; Parent is set afterwards.
                            aStep.level = this.level + 1;
                            aStep.ReadXml(reader);
                            aStep.Parent = this;
                            steps.Add(aStep);
                        } else if (reader.Name == "SecondaryViewDef") {
                            SecondaryViewDef aDef = new SecondaryViewDef(this);
                            aDef.ReadXml(reader);
                            secondaryViews.Add(aDef);
                        } else if (reader.Name == "AlfaWizardCondition") {
                            AlfaWizardCondition aCond = new AlfaWizardCondition();
                            aCond.ReadXml(reader);
                            preConditions.Add(aCond);
                        } else if (reader.Name == "AlfaWizardCheck") {
                            AlfaWizardCheck aCheck = new AlfaWizardCheck();
                            aCheck.ReadXml(reader);
                            checkEntries.Add(aCheck);
                        } else if (reader.Name == "AlfaWizardAction") {
                            AlfaWizardAction aAction = new AlfaWizardAction();
                            aAction.ReadXml(reader);
                            if (aAction.EventType == WizardActionEventType.StepEntered) {
                                preActions.Add(aAction);
                            } else if (aAction.EventType == WizardActionEventType.StepExited) {
                                postActions.Add(aAction);
                            } else if (aAction.EventType == WizardActionEventType.StepCanceled) {
                                cancelActions.Add(aAction);
                            }
                        } else if (reader.Name == "AlfaViewScheme") {
                            viewScheme = new AlfaViewScheme();
                            viewScheme.OwnerTag = this;
                            viewScheme.BackwardCompatibiltyMode = true;
                            viewScheme.ReadXml(reader);
                            if (viewScheme.Name == "") {
                                viewScheme.Name = name;
                            }
                        } else if (reader.Name == "AlfaClassLocalSettings") {
                            AlfaClassLocalSettings classSettings = new AlfaClassLocalSettings();
                            classSettings.ReadXml(reader);
                            BaseProperties.Add(classSettings);
                        }
                        break;
                    // Returning at the end tag means the renaming below runs only if the reader
                    // runs out of nodes first.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
            if (this.viewScheme != null) {
                viewScheme.Name = name;
            }
        }

        /// <summary>
        /// Writes attributes first, then children in this order: view scheme, preconditions, entry
        /// actions, cancel actions, checks, exit actions, child steps, secondary views, class
        /// settings. ReadXml accepts child elements in any order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Name", name);
            // ClassName is left out when empty or whitespace, so reading the output leaves
            // className at its current value.
            if (!string.IsNullOrEmpty(className.Trim()))
                xmlWriter.WriteAttributeString("ClassName", className);
            xmlWriter.WriteAttributeString("Number", XmlConvert.ToString(number));
            xmlWriter.WriteAttributeString("LevelId", levelId);
            xmlWriter.WriteAttributeString("Caption", caption);
            // An empty color is not written, so reading it back keeps the default Color.Empty.
            if (CaptionColor != Color.Empty)
                xmlWriter.WriteAttributeString("CaptionColor", ColorTranslator.ToHtml(CaptionColor));
            xmlWriter.WriteAttributeString("CaptionSuffix", captionSuffix);
            xmlWriter.WriteAttributeString("XmlDef", xmlDef);
            if (comment != "") {
                xmlWriter.WriteAttributeString("Comment", comment);
            }
            if (techComment != "") {
                xmlWriter.WriteAttributeString("TechComment", techComment);
            }
            if (headerHtml != "") {
                xmlWriter.WriteAttributeString("HeaderHtml", headerHtml);
            }
            xmlWriter.WriteAttributeString("View", view);
            if (!string.IsNullOrEmpty(page))
                xmlWriter.WriteAttributeString("Page", page);
            // The type is always written as "StepType"; "ViewType" is only accepted on reading.
            xmlWriter.WriteAttributeString("StepType", Enum.GetName(typeof(AlfaWizardStepType), stepType));
            xmlWriter.WriteAttributeString("CustomEditor", customEditor);
            xmlWriter.WriteAttributeString("Enabled", XmlConvert.ToString(bEnabled));
            xmlWriter.WriteAttributeString("TabAsStep", XmlConvert.ToString(bTabAsStep));
            xmlWriter.WriteAttributeString("ExitButtonHint", sExitButtonHint);
            xmlWriter.WriteAttributeString("IsReadOnly", XmlConvert.ToString(bReadOnly));
            if (baseRefQuery != "")
                xmlWriter.WriteAttributeString("BaseRefQuery", baseRefQuery);
            if (viewScheme != null) {
                // Writing also changes the scheme: one without a name gets the step's name.
                if (viewScheme.Name == "")
                    viewScheme.Name = name;
                viewScheme.WriteXml(xmlWriter);
            }
            for (int i=0;i<preConditions.Count;i++) {
                preConditions[i].WriteXml(xmlWriter);
            }
            for (int i=0;i<preActions.Count;i++) {
                preActions[i].WriteXml(xmlWriter);
            }
            for (int i=0;i<cancelActions.Count;i++) {
                cancelActions[i].WriteXml(xmlWriter);
            }
            for (int i=0;i<checkEntries.Count;i++) {
                checkEntries[i].WriteXml(xmlWriter);
            }
            for (int i = 0; i < postActions.Count; i++) {
                postActions[i].WriteXml(xmlWriter);
            }
            for (int i=0;i<steps.Count;i++) {
                steps[i].WriteXml(xmlWriter);
            }
            for (int i = 0; i < secondaryViews.Count; i++) {
                secondaryViews[i].WriteXml(xmlWriter);
            }
            foreach (AlfaClassLocalSettings aSetting in BaseProperties) {
                aSetting.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Equality is by Name ignoring case, against either a string or another step; any other
        /// type gives false.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is string) {
                return Name.Equals((string)obj, StringComparison.InvariantCultureIgnoreCase);
            } else if (obj is AlfaWizardStep) {
                return ((AlfaWizardStep)obj).Name.Equals(this.Name, StringComparison.InvariantCultureIgnoreCase);
            } else {
                return false;
            }
        }

        /// <summary>
        /// Requires Equals to hold, then compares only the counts of each collection; contents and
        /// child steps are not compared.
        /// </summary>
        public bool EqualsRecursive(object obj) {
            if (Equals(obj) == false)
                return false;
            AlfaWizardStep imp = obj as AlfaWizardStep;
            if (imp == null)
                return false;
            if (preConditions.Count != imp.preConditions.Count)
                return false;
            if (preActions.Count != imp.preActions.Count)
                return false;
            if (cancelActions.Count != imp.cancelActions.Count)
                return false;
            if (checkEntries.Count != imp.checkEntries.Count)
                return false;
            if (postActions.Count != imp.postActions.Count)
                return false;
            if (secondaryViews.Count != imp.secondaryViews.Count)
                return false;
            if (steps.Count != imp.Steps.Count)
                return false;
            return true;
        }

        public override int GetHashCode() {
            return Name.GetHashCode();
        }
        /// <summary>
        /// Links the child back to this step but does not change its level or level id; call
        /// SetLevelId afterwards to renumber.
        /// </summary>
        public void AddStep(AlfaWizardStep aStep) {
            steps.Add(aStep);
            aStep.Parent = this;
        }
        public void RemoveStep(AlfaWizardStep aStep) {
            steps.RemoveObject(aStep);
            aStep.Parent = null;
        }
        /// <summary>
        /// The list starts with this step and walks up the Parent chain, e.g. for a grandchild:
        /// grandchild, child, root.
        /// </summary>
        public AlfaWizardStepArray GetAllParents() {
            AlfaWizardStepArray aList = new AlfaWizardStepArray();
            GetAllParents(aList);
            return aList;
        }
        /// <summary>
        /// Adds to tmp without clearing it, so repeated calls with the same array accumulate.
        /// </summary>
        public void GetAllParents(AlfaWizardStepArray tmp) {
            tmp.Add(this);
            if (parent!=null)
                parent.GetAllParents(tmp);
        }
        /// <summary>
        /// Pre-order list of this step and every descendant, each parent before its children.
        /// </summary>
        public AlfaWizardStepArray GetAllChildren() {
            AlfaWizardStepArray aList = new AlfaWizardStepArray();
            GetAllChildren(aList);
            return aList;
        }
        public void GetAllChildren(AlfaWizardStepArray tmp) {
            tmp.Add(this);
            for (int i=0;i<steps.Count;i++) {
                steps[i].GetAllChildren(tmp);
            }
        }
        /// <summary>
        /// Sets the same status on this step and every descendant.
        /// </summary>
        public void SetPreconditionStatus(AlfaWizardPrecondStatus aStatus) {
            precondStatus = aStatus;
            for (int i=0;i<steps.Count;i++) {
                steps[i].SetPreconditionStatus(aStatus);
            }
        }
        /// <summary>
        /// Gives children dotted ids from their 1-based position, e.g. SetLevelId("1") on a step
        /// with two children, the second having one child, yields "1", "1.1", "1.2" and "1.2.1".
        /// </summary>
        public void SetLevelId(string anId) {
            this.levelId = anId;
            for (int i=0;i<steps.Count;i++) {
                steps[i].SetLevelId(anId+"."+(i+1));
            }
        }
        #endregion

        #region ITorlafenQueryScan Members

        /// <summary>
        /// Returns one info object named after this step holding a QueryInfo for each check with
        /// non-empty Sql; child steps are not scanned, and the query name and caption come from the
        /// check's ToString.
        /// </summary>
        public QueryInfoObject ScanForQueries() {
            QueryInfoObject info = new QueryInfoObject();
            info.Name = this.Name;
            info.Owner = this;
            
            foreach (AlfaWizardCheck check in CheckEntries) {
                if (string.IsNullOrEmpty(check.Sql) == false) {
                    QueryInfo query = new QueryInfo();
                    query.Name = check.ToString();
                    query.Caption = check.ToString();
                    query.Query = check.Sql;
                    query.ErrCode = QueryInfo.ErrorCodes.NotApplicable;
                    query.OwnerType = QueryInfo.OwnerTypes.Unknown;
                    info.AddChildInfo(query);
                }
            }

            return info;
        }

        #endregion

        /// <summary>
        /// number comes from XML, level from nesting depth during ReadXml, bTabAsStep from the
        /// "TabAsStep" attribute.
        /// </summary>
        protected int number;
        protected bool bTabAsStep = false;
        protected int level;
    }

    /// <summary>
    /// List of steps created with an initial capacity of 4 unless a size is given.
    /// </summary>
    public class AlfaWizardStepArray : List<AlfaWizardStep>, IAlfaObjectRecursiveEqualityComparer {
        public AlfaWizardStepArray(): base(4) {}
        public AlfaWizardStepArray(int aSize) : base(aSize) { }
        /// <summary>
        /// Returns the first step whose name matches ignoring case, or null when none does.
        /// </summary>
        public AlfaWizardStep FindByName(string aName) {
            return Find(delegate(AlfaWizardStep wS) { return wS.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase); });
        }
        #region Properties
        /// <summary>
        /// While set, Equals returns false for every argument, the list itself included.
        /// </summary>
        public bool IsChanged {
            get { return bChanged; }
            set { bChanged = value; }
        }
        private bool bChanged = false;
        #endregion

        #region Methods
        /// <summary>
        /// List&lt;T&gt; does not override Equals, so when unchanged this is reference equality.
        /// </summary>
        public override bool Equals(object obj) {
            if (bChanged) {
                return false;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares the two lists position by position with the steps' EqualsRecursive, so the same
        /// steps in a different order do not match.
        /// </summary>
        public bool EqualsRecursive(object anObj) {
            AlfaWizardStepArray arr = anObj as AlfaWizardStepArray;
            if (arr == null)
                return false;
            if (this.Count != arr.Count)
                return false;
            for (int i = 0; i < this.Count; i++) {
                if (!this[i].EqualsRecursive(arr[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves a step to newPosition; the position is taken in the list after removal. For
        /// [A,B,C], Replace(A,2) leaves [B,C], and 2 &gt;= Count appends, giving [B,C,A];
        /// Replace(C,0) gives [C,A,B].
        /// </summary>
        public void Replace(AlfaWizardStep aView, int newPosition) {

            // List.Remove finds the item through the step's overridden Equals, so the first step
            // with the same name ignoring case is removed, whichever object it is.
            this.Remove(aView);
            if (newPosition >=this.Count || this.Count == 0) {
                Add(aView);
                return;
            }
            
            // A negative position makes Insert throw ArgumentOutOfRangeException; the error is
            // logged and the step is appended instead.
            try {
                Insert(newPosition, aView);
            } catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                Add(aView);
            }
        }

        #endregion


    }

    /// <summary>
    /// One check on a wizard step: a message with a property, SQL text or methods, a presence level
    /// and a result type, with its own XML form.
    /// </summary>
    public class AlfaWizardCheck : IAlfaXmlSerializable {

        #region ITorlafenXmlSerializable Members
        public const string XMLTAG = "AlfaWizardCheck";
        [JsonIgnoreAttribute]
        public string XmlElementTag {
            get { return XMLTAG; }
        }
        #endregion

        #region Constructors
        public AlfaWizardCheck() {
        }
        public AlfaWizardCheck(AlfaWizardCheck anObj) {
            XmlSerializableUtils.Copy(anObj, XMLTAG, this);
        }
        #endregion

        protected string message = "";
        protected string property = "";
        protected string classes = "";
        protected string sql = "";
        /// <summary>
        /// Checks are Desirable unless XML or a setter says otherwise.
        /// </summary>
        protected AlfaWizardCheckType presence = AlfaWizardCheckType.Desirable;
        protected AlfaMethodArray methods = new AlfaMethodArray();
        protected string page = "";
        protected string name = "";
        protected string comment = "";
        protected AlfaRuleResultType checkResultType;
        #region Properties
        /// <summary>
        /// A check counts as defined only with a non-empty message and at least one of property,
        /// SQL or methods; e.g. message "x", property "  ", empty SQL and no methods gives false.
        /// </summary>
        [JsonIgnoreAttribute]
        public bool IsDefined {
            get {
                if (this.message == "")
                    return false;
                if (property.Trim() == "" && sql.Trim() == "" && methods.Count == 0)
                    return false;
                return true;
            }
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        public string Comment {
            get { return comment; }
            set { comment = value; }
        }

        /// <summary>
        /// Falls back through name, comment, message, property and SQL, returning the first
        /// non-empty one, else "CheckEntry".
        /// </summary>
        public override string ToString() {
            if (name != "")
                return name;
            if (comment != "")
                return comment;
            if (message != "")
                return message;
            if (this.property != "")
                return this.property;
            if (this.sql != "")
                return this.sql;
            return "CheckEntry";
        }

        public AlfaMethodArray Methods {
            get { return methods; }
        }
        public string Page {
            get { return page; }
            set { page = value; }
        }
        public string Property {
            get { return property; }
            set { property = value;}
        }
        [JsonIgnoreAttribute]
        public string Classes {
            get { return classes; }
            set { classes = value; }
        }
        public string Sql {
            get { return sql; }
            set { sql = value;}
        }
        public string Message {
            get { return message; }
            set { message = value;}
        }
        public AlfaWizardCheckType Presence {
            get { return presence; }
            set { presence= value;}
        }
        /// <summary>
        /// Two-state view of presence: any value other than Desirable shows as Always, and setting
        /// it stores only Desirable or Always.
        /// </summary>
        [JsonIgnoreAttribute]
        public AlfaWizardCheckType_Design Presence_Design {
            get {
                if (presence == AlfaWizardCheckType.Desirable)
                    return AlfaWizardCheckType_Design.Desirable;
                else
                    return AlfaWizardCheckType_Design.Always;
            }
            set {
                if (value == AlfaWizardCheckType_Design.Desirable)
                    presence = AlfaWizardCheckType.Desirable;
                else
                    presence = AlfaWizardCheckType.Always;
            }
        }

        public AlfaRuleResultType CheckResultType {
            get { return checkResultType; }
            set { checkResultType = value; }
        }
        #endregion

        /// <summary>
        /// Only name and comment are reset; other fields keep earlier values when their attribute
        /// is absent, and the method list is cleared after the attributes are read.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            name = "";
            comment = "";
            for (int i=0;i<reader.AttributeCount;i++) {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name") {
                    name = reader.Value;
                } else if (reader.Name == "Comment") {
                    comment = reader.Value;
                } else if (reader.Name=="Message") {
                    message = reader.Value;
                } else if (reader.Name=="Property") {
                    property = reader.Value;
                } else if (reader.Name == "Classes") {
                    classes = reader.Value;
                } else if (reader.Name == "Sql") {
                    sql = reader.Value;
                } else if (reader.Name == "Page") {
                    page = reader.Value;
                } else if (reader.Name == "Presence") {
                    
                    // Info is stored as Always; a value Enum.Parse cannot match is logged and
                    // presence keeps its previous value.
                    try {
                        presence = (AlfaWizardCheckType)Enum.Parse(typeof(AlfaWizardCheckType),reader.Value,true);
                        if (presence == AlfaWizardCheckType.Info)
                            presence = AlfaWizardCheckType.Always;
                    } catch (Exception exc1) {
                        LogHelper.WriteDebug(LogSubjects.System, exc1.Message, exc1);
                    }
                } else if (reader.Name == "CheckResultType") {
                    // An unknown result type is logged and the previous value kept, so a bad
                    // attribute does not stop the read.
                    try {
                        checkResultType = (AlfaRuleResultType)Enum.Parse(typeof(AlfaRuleResultType), reader.Value,true);
                    } catch (Exception ex) {
                        LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                    }
                }
            }
            
            methods.Clear();
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // Reads AlfaMethod children until the first end tag at this level; the EndElement case
            // only leaves the switch, the check after it leaves the loop.
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        if (reader.Name=="AlfaMethod") {
                            if (methods==null) 
                                methods = new AlfaMethodArray();
                            AlfaMethod aMethod = new AlfaMethod();
                            aMethod.ReadXml(reader);
                            methods.Add(aMethod);
                        } 
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
                if (reader.NodeType == XmlNodeType.EndElement) {
                    break;
                }
            }
        }

        /// <summary>
        /// Message, Presence and CheckResultType are always written; the other attributes only when
        /// non-empty, and Classes is read but never written.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter) {
            xmlWriter.WriteStartElement(XMLTAG);
            if (name != "")
                xmlWriter.WriteAttributeString("Name", name);
            if (comment != "")
                xmlWriter.WriteAttributeString("Comment", comment);
            xmlWriter.WriteAttributeString("Message", message);
            if (property != "")
            xmlWriter.WriteAttributeString("Property", property);
            if (sql != "") 
                xmlWriter.WriteAttributeString("Sql", sql);
            if (page != "")
                xmlWriter.WriteAttributeString("Page", page);            
            // Enum names are written so that ReadXml can parse them back with Enum.Parse.
            xmlWriter.WriteAttributeString("Presence", presence.ToString());
            xmlWriter.WriteAttributeString("CheckResultType", checkResultType.ToString());
            
            for (int i=0;i<methods.Count;i++) {
                methods[i].WriteXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();

        }
    }

    /// <summary>
    /// List of checks created with an initial capacity of 4 unless a size is given.
    /// </summary>
    public class AlfaWizardCheckArray : List<AlfaWizardCheck> {
        public AlfaWizardCheckArray() : base(4) {
        }
        public AlfaWizardCheckArray(int aSize) : base(aSize) {
        }
    }
}
