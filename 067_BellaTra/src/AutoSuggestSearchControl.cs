/*
 * Combines an AutoSuggestTextBox and a search button into one user control that serves as an
 * IPresentationPanel for a reference value held as an AlfaRefImage. The current value lives in
 * refImage. Setting RefImage, ValidateEditText and OnEditBoxItemActivated keep it in step with the
 * edit box, whose Text and BackColor this control exposes as its own. DataToControl and Rescan
 * pull the value and the suggestion list from the AlfaControl given to the view constructor, and
 * owners react through the public OnSelect, OnEditCanceled and OnSearchButtonClick delegates.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AlfaCore;
using PrideRen;
using QuanoLix;
using PrideRen.AutoSuggestLists;
using Microsoft.Extensions.DependencyInjection;

namespace BellaTra
{ 
  public class AutoSuggestSearchControl : System.Windows.Forms.UserControl, IPresentationPanel
	{
		private System.ComponentModel.Container components = null;
        private AlfaView view = null;
        private AlfaControl control = null;
        private AlfaRefImage refImage = null;
        private AutoSuggestTextBox edtText;
        private AutoSuggestBurttonSearch btnSearch;
        /// <summary>
        /// Public delegate fields, invoked with this control rather than the child as sender.
        /// </summary>
        public EventHandler OnSearchButtonClick = null;
        public EventHandler OnSelect = null;
        public EventHandler OnEditCanceled = null;
        public CancelEventHandler OnValidatingSpecial = null;
        Point cell = new Point(-1, -1);

        public AutoSuggestSearchControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        public AutoSuggestSearchControl(AlfaModelSource aMS, string aClassName)
        {
            InitializeComponent();
           	// Passes a path manager only when the model source has a service provider; otherwise
           	// the list receives null.
           	edtText.ListSource = new AutoSuggestSearchList(aMS, aClassName, aMS.ServiceProvider?.GetService<AlfaCore.Infrastructure.IRuntimePathManager>());
        }

        public AutoSuggestSearchControl(AlfaView aView, AlfaControl aControl)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            view = aView;
            control = aControl;
        }
        public System.Windows.Forms.Control GridControl
        {
            get
            {
                return btnSearch.GridControl;
            }
            set
            {
                btnSearch.GridControl = value;
                // Grid mode follows the button: a null grid control turns it off in the edit box.
                edtText.IsGridControl = btnSearch.GridControl != null;
            }
        }

		/// <summary>
		/// Needs the constructor taking a view and control, since control is read without a null
		/// check.
		/// </summary>
		public void Rescan()
		{
            RefImage = control.RefImage;
		}

		public void SaveRunTimeSettings()
		{
		}
    
		public void OnShow() {}
        
		/// <summary>
		/// Реализация интерфейса IPresentationPanel 
		/// </summary>
        public AlfaRefImage RefImage
		{
            get 
            {
                return refImage;

            }
            set
            {
                // Also updates the edit box through SetActiveItem, which reads the value's Image
                // while ResetQueryPattern is on, so the value must be non-null then.
                refImage = value;
                edtText.SetActiveItem(value);
            }
        }


		/// <summary>
		/// Does nothing without a view. It prefers the control's Suggestor and otherwise builds a
		/// list from the control. If both are null, or building throws, the existing ListSource is
		/// kept.
		/// </summary>
		public void DataToControl()
		{
			if (view == null)
				return;

            RefImage = control.RefImage;
            try
            {
                AutoSuggestList aList = control.Suggestor;
                if (aList == null)
                    aList = AutoSuggestSearchList.CreateFromControl(control);

                if (aList != null)
                    edtText.ListSource = aList;
            }
            catch
            {
            }
		}

        /// <summary>
        /// Text equal to the current image's Image is valid at once. Otherwise the list is
        /// regenerated for the text and the text itself must be found in it; the found entry is
        /// cast to AlfaRefImage. Empty text is valid and maps to an empty image. For example,
        /// refImage "Oslo" with text "Osl" is invalid if the list has no "Osl", and refImage is
        /// left unchanged. The result is stored only when bSetValidValue is set.
        /// </summary>
        public bool ValidateEditText(bool bSetValidValue) 
        {
            string  sEditText = this.Text;
            AlfaRefImage aImage = new AlfaRefImage();
            if (refImage != null)
                aImage = refImage;

            if (aImage.Image == sEditText)
                return true;
			AutoSuggestList valueList = edtText.ListSource;

            bool bValid = true;
            if (sEditText != "")
            {
                if(valueList != null)
				{
					valueList.CreateNewContent(sEditText);

					int nIndex = valueList.IndexOf(sEditText);
					bValid = (nIndex != -1);

					if (bValid)
						aImage = (AlfaRefImage)valueList[nIndex];
				}
            }
            else
                aImage = new AlfaRefImage();

            if (bValid && bSetValidValue) 
            {
                refImage = aImage;
                edtText.SetActiveItem(aImage);
            }
			return bValid;

        }

        /// <summary>
        /// True only for non-empty text that differs from the current image, or any non-empty text
        /// when there is no image.
        /// </summary>
        public bool ChangedAndNotEmpty()
        {
            bool bResult = false;
            string  sEditText = this.Text;
			if (sEditText != "")
			{
				if (refImage == null)
					bResult = true;
				else
					bResult = sEditText != refImage.Image;
			}

            return bResult;

        }


        /// <summary>
        /// Puts the current image's text back, or clears the box when there is no image.
        /// </summary>
        public void RestoreEditText()
        {
            string  sText = "";
            if (refImage != null)
                sText = refImage.Image;

            this.Text = sText;
        }


        public void ShowPopupIfAny()
        {
            edtText.ShowPopupIfAny();
        }

        public void RestoreQueryPattern()
        {
            edtText.RestoreQueryPattern();
        }


        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaEditSearchControl));

			this.edtText = new AutoSuggestTextBox();
            this.btnSearch = new AutoSuggestBurttonSearch();
			this.SuspendLayout();

			// 
			// edtText
			// 

			this.edtText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.edtText.Location = new System.Drawing.Point(0, 0);
			this.edtText.Name = "edtText";
			this.edtText.Size = new System.Drawing.Size(274, 20);
			this.edtText.TabIndex = 0;
			this.edtText.Text = "";
			edtText.ItemActivated += new EventHandler(OnEditBoxItemActivated);
			edtText.EditCanceled += new EventHandler(OnEditBoxEditCanceled);

			// 
			// btnSearch
			// 

			this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSearch.FlatStyle = FlatStyle.Popup;
			this.btnSearch.Image = (Image)((System.Drawing.Image)resources.GetObject("btnSearch.Image"));
			this.btnSearch.Location = new System.Drawing.Point(275, 0);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(20, 19);
			this.btnSearch.TabIndex = 1;
			this.btnSearch.Click += new EventHandler(OnButtonClickInternal);

			// 
			// TorlafenEditSearchControl
			// 

			this.BackColor = System.Drawing.Color.White;

            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.edtText);

            this.Name = "AlfaEditSearchControl";
            this.Size = new System.Drawing.Size(296, 20);
            this.ResumeLayout(false);
        }

        #endregion

        private void OnButtonClickInternal(object sender, System.EventArgs e)
        {
            // The press has completed as a click, so the flag set by the button's mouse-down is
            // cleared. Focus returns to the edit box only when a handler is attached.
            btnSearch.SearchButtonActivating = false;

            if (OnSearchButtonClick != null)
            {
                OnSearchButtonClick(this, e);
                edtText.Focus();
            }
        }

        private void OnEditBoxItemActivated(object sender, System.EventArgs e)
        {
            // A null item commits an empty image. An item that is not an AlfaRefImage leaves
            // refImage unchanged, but OnSelect is raised either way.
            if (edtText.ActiveItem == null)
                refImage = new AlfaRefImage();
            else if (edtText.ActiveItem is AlfaRefImage)
                refImage = (AlfaRefImage)(edtText.ActiveItem);

            if (OnSelect != null)
                OnSelect(this, e);
        }

        private void OnEditBoxEditCanceled(object sender, System.EventArgs e)
        {
            if (OnEditCanceled != null)
                OnEditCanceled(this, e);
        }

        private void OnEditBoxValidatingSpecial(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (OnValidatingSpecial != null)
                OnValidatingSpecial(this, e);
        }


        public TextBox TextBox 
		{ 
			get 
			{ 
				return edtText; 
			} 
		}
        
		public GridEnabledButton ButtonSearch
		{
			get 
			{ 
				return btnSearch; 
			} 
		}

        /// <summary>
        /// Forwards to the edit box, so ValidateEditText, ChangedAndNotEmpty and RestoreEditText
        /// all work on the edited text.
        /// </summary>
        public override string Text
		{
			get
			{ 
				return edtText.Text; 
			} 

			set
			{ 
				edtText.Text = value; 
			} 
		}

		public bool ResetQueryPattern
		{
			get 
			{ 
				return edtText.ResetQueryPattern; 
			} 

			set
			{ 
				edtText.ResetQueryPattern = value; 
			} 
		}

		/// <summary>
		/// Forwards to the edit box, so the White set in InitializeComponent colours the edit box.
		/// </summary>
		public override System.Drawing.Color BackColor 
		{ 
			get 
			{ 
				return edtText.BackColor; 
			} 

			set
			{ 
				edtText.BackColor = value; 
			} 
		}

		public bool IsInFocus()
		{
			return edtText.Focused || btnSearch.Focused;
		}

        #region AutoSuggestBurttonSearch public members
        /// <summary>
        /// Set from a left press on the button until its Click handler clears it. A press released
        /// off the button raises no Click, so the flag stays set.
        /// </summary>
        public bool SearchButtonActivating
		{
			get 
			{ 
				return btnSearch.SearchButtonActivating; 
			} 

			set
			{ 
				btnSearch.SearchButtonActivating = value; 
			} 
		}
        #endregion

        #endregion
    }
}
