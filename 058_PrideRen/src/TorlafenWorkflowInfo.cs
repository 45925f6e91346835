/*
 * Holds the settings for one workflow run: the workflow step or template it uses, the view scheme,
 * the custom editor name, the step header, and flags for confirm, refuse and continue, deletions
 * and how it was launched. One constructor starts from a step, another from a template plus a
 * new-object flag, and a third copies another instance field by field. After construction, callers
 * read and change every value through the public properties or the public ClassOperation field.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class AlfaWorkflowInfo
    {
        private QuanoLix.AlfaViewScheme viewScheme;
        private string customEditor = "";
        private string stepHeader = "";
        private AlfaCore.AlfaWorkflowStep step;
        /// <summary>
        /// The three permission flags start as true, so a new instance allows confirm, refuse and
        /// continue until a caller clears them.
        /// </summary>
        private bool bCanConfirm = true;
        private bool bCanRefuse = true;
        private bool bCanContinue = true;
        private bool bDeleteArtifact;
        private bool bDeleteWorkflow;
        private AlfaCore.AlfaWorkflowTemplate wft;
        private bool bStartForNewObject; // Запускается для нового объекта
        private bool bSystem; // Запускается ли он системно
        private bool bInternal; // Запускается ли он внутренне
        private bool bWizardRes;
        private bool bGuidePageLink;
        /// <summary>
        /// A public field with no property around it. No constructor assigns it, and the copy
        /// constructor leaves it out, so a copy starts with the default ClassOperation value.
        /// </summary>
        public AlfaCore.ClassOperation ClassOperation;
        /// <summary>
        /// The other constructors chain here through this(). The field initializers run in every
        /// case, so the flags and strings have their defaults before the body of any constructor
        /// sets values.
        /// </summary>
        public AlfaWorkflowInfo() { }
        #region Конструкторы
        /// <summary>
        /// Only the step is set here. The template stays null and all launch flags stay false.
        /// </summary>
        public AlfaWorkflowInfo(AlfaCore.AlfaWorkflowStep aStep)
            : this()
        {
            this.step = aStep;
        }
        /// <summary>
        /// Only the template and the new-object flag are set here. The step stays null.
        /// </summary>
        public AlfaWorkflowInfo(AlfaCore.AlfaWorkflowTemplate aTemplate, bool bStartForNewObject)
            : this()
        {
            this.wft = aTemplate;
            this.bStartForNewObject = bStartForNewObject;
        }
        /// <summary>
        /// Copies every private field from anInfo. A null argument throws NullReferenceException on
        /// the first field read.
        /// </summary>
        public AlfaWorkflowInfo(AlfaWorkflowInfo anInfo)
            : this()
        {
            this.viewScheme = anInfo.viewScheme;
            this.customEditor = anInfo.customEditor;
            this.stepHeader = anInfo.stepHeader;
            this.step = anInfo.step;
            this.bCanConfirm = anInfo.bCanConfirm;
            this.bCanContinue = anInfo.bCanContinue;
            this.bCanRefuse = anInfo.bCanRefuse;
            this.bDeleteArtifact = anInfo.bDeleteArtifact;
            this.bDeleteWorkflow = anInfo.bDeleteWorkflow;
            this.wft = anInfo.wft;
            this.bStartForNewObject = anInfo.bStartForNewObject;
            this.bSystem = anInfo.bSystem;
            this.bInternal = anInfo.bInternal;
            this.bWizardRes = anInfo.bWizardRes;
            this.bGuidePageLink = anInfo.bGuidePageLink;
        }
        #endregion
        /// <summary>
        /// Only this setter and the copy constructor change bSystem. The other constructors leave
        /// it false.
        /// </summary>
        public bool System
        {
            get { return bSystem; }
            set { bSystem = value; }
        }
        public bool Internal
        {
            get { return bInternal; }
            set { bInternal = value; }
        }
        public QuanoLix.AlfaViewScheme ViewScheme
        {
            get { return viewScheme; }
            set { viewScheme = value; }
        }
        public string CustomEditor
        {
            get { return customEditor; }
            set { customEditor = value; }
        }
        public string StepHeader
        {
            get { return stepHeader; }
            set { stepHeader = value; }
        }
        public AlfaCore.AlfaWorkflowStep Step
        {
            get { return step; }
            set { step = value; }
        }
        public AlfaCore.AlfaWorkflowTemplate Template
        {
            get { return wft; }
            set { wft = value; }
        }
        public bool StartForNewObject
        {
            get { return bStartForNewObject; }
            set { bStartForNewObject = value; }
        }
        public bool CanConfirm
        {
            get { return bCanConfirm; }
            set { bCanConfirm = value; }
        }
        public bool CanRefuse
        {
            get { return bCanRefuse; }
            set { bCanRefuse = value; }
        }
        public bool CanContinue
        {
            get { return bCanContinue; }
            set { bCanContinue = value; }
        }
        public bool DeleteArtifact
        {
            get { return bDeleteArtifact; }
            set { bDeleteArtifact = value; }
        }
        public bool DeleteWorkflow
        {
            get { return bDeleteWorkflow; }
            set { bDeleteWorkflow = value; }
        }
        /// <summary>
        /// Reads and writes bWizardRes. No constructor sets it except the copy constructor.
        /// </summary>
        public bool WizardResult
        {
            get { return bWizardRes; }
            set { bWizardRes = value; }
        }
        public bool GuidePageLink
        {
            get { return bGuidePageLink; }
            set { bGuidePageLink = value; }
        }
    }
}
