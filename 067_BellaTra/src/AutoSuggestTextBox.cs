/*
 * Text box that drives an AutoSuggestPopUp from an AutoSuggestList. While it is focused, each text
 * change records a new query pattern, and a 100 ms timer, started on the first change, recomputes
 * the list once typing pauses; the popup is then shown, refreshed or closed. ProcessCmdKey routes
 * Enter, Escape, Up and Down to popup navigation and activation ahead of normal key handling.
 * Activating an item stores it, writes its text and raises ItemActivated. In grid mode, Enter and
 * Escape with the popup closed raise validation and cancel events, and losing focus closes the
 * popup and stops the timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PrideRen;
using Message = System.Windows.Forms.Message;

namespace BellaTra
{
	public class AutoSuggestTextBox : System.Windows.Forms.TextBox
	{
		private AutoSuggestPopUp popWindow = null;
		private string queryPattern = "";
		/// <summary>
		/// Item last committed by activation or SetActiveItem. OnLostFocus reads it to decide
		/// whether clearing the text should commit a null item.
		/// </summary>
		private object activeItem = "";
		/// <summary>
		/// Rows the popup shows before it adds a vertical scroll bar.
		/// </summary>
		private int maxShowItems = 7;
		/// <summary>
		/// When set, activation and SetActiveItem also make the item text the query pattern, so the
		/// TextChanged their text update raises is not treated as new typing.
		/// </summary>
		private bool bResetQueryPattern = true;
        private System.Windows.Forms.Timer typingTimer = null;
        /// <summary>
        /// Set while a typed change awaits recomputation.
        /// </summary>
        private bool bNeedReset = false;
        /// <summary>
        /// Set by each change; it makes the next tick wait one more interval.
        /// </summary>
        private bool bTextChanged = false;
        /// <summary>
        /// False while the timer is stopped; the next text change re-enables it.
        /// </summary>
        private bool bTimerInitialized = false;

		public EventHandler ItemActivated = null;
		public EventHandler EditCanceled = null;
		public System.ComponentModel.CancelEventHandler ValidatingSpecial = null;
		private AutoSuggestList listSource = null;
		private bool bGridControl;

		private const int WM_ACTIVATEAPP	= 0x001c;	// 28
		private const int WM_KEYDOWN	= 0x0100;	// 256

		public AutoSuggestTextBox()
		{
			InitializeComponent();
			listSource = new AutoSuggestList();
		}

		public AutoSuggestList ListSource
		{
            get { return listSource; }
            set 
            {
                listSource = value; 
            }
        }

        public int MaxShowItems
        {
			get {return maxShowItems;}
			set {maxShowItems = value;}
        }


		public object ActiveItem
		{
			get {return activeItem;}
			set {activeItem = value;}
        }

        public bool IsGridControl
        {
            get { return bGridControl; }
            set { bGridControl = value; }
        }

        public bool ResetQueryPattern
        {
			get {return bResetQueryPattern;}
			set {bResetQueryPattern = value;}
        }
    
	
		#region Private members
		/// <summary>
		/// Disposes the popup and timer and nulls both, so later use recreates them.
		/// </summary>
		public void DisposeConnector()
        {
			if (popWindow != null)
			{
				popWindow.Dispose();
				popWindow = null;
			}

			if (typingTimer != null)
			{
				typingTimer.Dispose();
				typingTimer = null;
			}
        }

        public void InitConnector()
        {
			queryPattern = this.Text;
        }

        /// <summary>
        /// Stops the timer and clears all pending-change flags. The popup is emptied and hidden but
        /// kept for reuse.
        /// </summary>
        public void CloseConnector()
        {
            bNeedReset = false;
            bTextChanged = false;
			if (typingTimer != null)
            {
                typingTimer.Enabled = false;
                bTimerInitialized = false;
            }

			if (popWindow != null)
			{
				popWindow.ClearContent();
				popWindow.Visible = false;
			}
        }

        private bool IsPopupOpened()
        {
            return (popWindow != null && popWindow.Visible);
        }

        private void ResetEnumerator()
        {
            if (popWindow != null)
                popWindow.ResetContent();
        }

        /// <summary>
        /// Empty content closes everything, an open popup is refilled in place, and otherwise the
        /// popup is created and shown.
        /// </summary>
        public void RecomputeSource(string aText)
        {
            CreateNewContent(aText);

            if (IsEmptyContent())
            {
                CloseConnector();
                return;
            }

			if (IsPopupOpened())
			{
				ResetEnumerator();
                return;
            }

			ShowPopupWithNewContent();
		}

		public void CreateNewContent(string aText)
		{
			listSource.CreateNewContent(aText);
		}

		public bool IsEmptyContent()
		{
			return listSource.IsEmpty();
		}

		/// <summary>
		/// Returning true consumes the key. Enter and Escape are always consumed. In grid mode
		/// Enter activates the item and then calls SelectNextPopupItem, which finds the popup
		/// hidden and reopens it with the current list if that list is not empty. Up and Down are
		/// always consumed, so they never move the caret.
		/// </summary>
		public bool OnKeyDownConnector(System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				if (IsPopupOpened())
				{
					ActivatePopupItem();
					if (IsGridControl)
						SelectNextPopupItem();
					return true;
				}
				else if (IsGridControl)
				{
					ValidateAndActivate();
				}
				return true;
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				if (IsPopupOpened())
				{
					popWindow.Visible = false;
					return true;
				}
				else if (IsGridControl)
				{				
					CancelEdit();
				}
				return true;
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.Down)
			{
				SelectNextPopupItem();
				return true;
			}
			else if (e.KeyCode == System.Windows.Forms.Keys.Up)
			{
				SelectPrevPopupItem();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Debounce: a change made during the last interval postpones work by one tick, and the
		/// following tick recomputes. Typing at 0 ms with ticks at 100 and 200 recomputes at 200;
		/// another keystroke at 150 pushes it to 300.
		/// </summary>
		protected void typingTimer_Tick(object sender, System.EventArgs e)
        {
            if (bTextChanged)
            {
                bTextChanged = false;
                return;
            }
            if (bNeedReset)
            {
                bNeedReset = false;
                RecomputeSource(this.Text);
                return;
            }
		}

		/// <summary>
		/// Text equal to the pattern, or already an entry in the list (as after activation),
		/// cancels any pending recomputation instead of scheduling one. Clearing the text empties
		/// the pattern, and UpdatePopWindow then closes the popup.
		/// </summary>
		public void OnTextChangedConnector(string aNewText)
		{
            if (bTimerInitialized == false)
            {
                if (typingTimer == null)
                {
                    typingTimer = new System.Windows.Forms.Timer();
                    typingTimer.Tick += new EventHandler(typingTimer_Tick);
                    typingTimer.Interval = 100;
                }
                typingTimer.Enabled = true;
                bTimerInitialized = true;
            }
            if (aNewText != queryPattern && listSource.Contains(aNewText) == false)
            {
                bTextChanged = true;
                bNeedReset = true;
                queryPattern = aNewText;
            }
            else
                bNeedReset = false;

            UpdatePopWindow();
        }

        /// <summary>
        /// Hiding the popup does not clear its list, so the selection read next is still valid.
        /// With ResetQueryPattern on, the pattern is set before ActivateItem writes the text, so
        /// the resulting TextChanged sees no change.
        /// </summary>
        public void ActivatePopupItem()
        {
            if (IsPopupOpened())
            {
				popWindow.Visible = false;
				int nSelectedItem = popWindow.SelectedIndex;
				if (nSelectedItem != -1)
				{
					object anItem = popWindow.GetItem(nSelectedItem);
					if (anItem != null)
					{
						string sItem = anItem.ToString();
						if (ResetQueryPattern)
						{
							queryPattern = sItem;
							ActivateItem(anItem);
						}
						else
							ActivateItem(anItem);
					}
				}
			}
        }

		private void UpdatePopWindow()
		{
			if (queryPattern == "")
			{
                CloseConnector();
				return;
            }
		}

		public void CreatePopup()
		{
			if (popWindow == null)
			{
				popWindow = new AutoSuggestPopUp();
			}
		}

		public void ShowPopupWithNewContent()
		{
			CreatePopup();
			if (popWindow != null)
			{
				// ControlEdit must be set before ResetContent, which reads ListSource through it.
				popWindow.ControlEdit = this;
				popWindow.ResetContent();
				if (popWindow.Visible == false)
				{
					popWindow.Visible = true;
				}
			}
		}

		public void ShowPopupWindow()
		{
			if (popWindow != null && popWindow.Visible == false)
			{
				popWindow.Visible = true;
			}
		}

        /// <summary>
        /// Down wraps through "no selection". With 3 items the selection goes 0, 1, 2, -1, 0. If
        /// the popup is hidden, the first Down only opens it, with nothing selected.
        /// </summary>
        protected void SelectNextPopupItem()
        {
            if (listSource.IsEmpty())
                return;

			CreatePopup();
			if (popWindow != null)
			{
				if (popWindow.Visible == false)
				{
					ShowPopupWithNewContent();
					return;
				}
				int nCurrItem = popWindow.SelectedIndex;

				int nNewItem = nCurrItem + 1;
				if (nNewItem > 0 && nCurrItem == (popWindow.GetItemsCount() - 1))
					nNewItem = -1;

				popWindow.SelectedIndex = nNewItem;

				if (nNewItem != -1)
				{
					object anItem = popWindow.GetItem(nNewItem);
				}
			}
		}

        /// <summary>
        /// Acts only on a visible popup. With 3 items Up goes -1, 2, 1, 0, -1.
        /// </summary>
        protected void SelectPrevPopupItem()
        {
			if (popWindow != null && popWindow.Visible)
			{
				int nCurrItem = popWindow.SelectedIndex;

				int nNewItem = nCurrItem - 1;
				if (nCurrItem < 0)
					nNewItem = popWindow.GetItemsCount() - 1;

				popWindow.SelectedIndex = nNewItem;

				if (nNewItem != -1)
				{
					object anItem = popWindow.GetItem(nNewItem);
				}
			}
		}

		protected void OnItemActivated(EventArgs e)
		{
			if (ItemActivated != null)
				ItemActivated(this, e);
		}

		protected void OnEditCanceled(EventArgs e)
		{
			if (EditCanceled != null)
				EditCanceled(this, e);
		}

		protected void OnValidatingSpecial(System.ComponentModel.CancelEventArgs e)
		{
			if (ValidatingSpecial != null)
				ValidatingSpecial(this, e);
		}

		/// <summary>
		/// While bResetQueryPattern is on, aRefImage must be non-null. The pattern is set before
		/// Text so the TextChanged this raises is not taken as typing.
		/// </summary>
		public void SetActiveItem(AlfaCore.AlfaRefImage aRefImage)
		{
			activeItem = aRefImage;
			if (bResetQueryPattern) 
			{
				queryPattern = aRefImage.Image;
				this.Text = aRefImage.Image;
			}
		}

        /// <summary>
        /// A null item records null and raises ItemActivated without touching the text. Otherwise
        /// the caret moves to the end of the written text.
        /// </summary>
        public void ActivateItem(object anItem)
		{
			activeItem = anItem;
			if (anItem != null)
			{
				string sItemString = anItem.ToString();
				this.Text = sItemString;
				this.SelectionStart = sItemString.Length;
			}
			EventArgs eArgs = new EventArgs();
			OnItemActivated(eArgs);
		}
        
		public void CancelEdit()
        {
			EventArgs eArgs = new EventArgs();
			OnEditCanceled(eArgs);
        }

        /// <summary>
        /// Any ValidatingSpecial handler can set Cancel to stop ItemActivated from being raised.
        /// </summary>
        public void ValidateAndActivate()
        {
			System.ComponentModel.CancelEventArgs cArgs = new System.ComponentModel.CancelEventArgs(false);
			OnValidatingSpecial(cArgs);
			if (cArgs.Cancel == false)
			{
				EventArgs eArgs = new EventArgs();
				OnItemActivated(eArgs);
			}
        }

        public void ShowPopupIfAny()
        {
            ShowPopupWindow();
        }

        /// <summary>
        /// Brings back the last typed pattern in place of activated text, with the caret at the
        /// end.
        /// </summary>
        public void RestoreQueryPattern()
        {
            Text = queryPattern;
			SelectionStart = Text.Length;
		}
		#endregion

		#region Designer generated code
		private void InitializeComponent()
		{
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		}
		#endregion

		protected override void OnGotFocus(EventArgs e)
        {
			base.OnGotFocus(e);
			// Takes the current text as the pattern so that focusing is not treated as a change.
			InitConnector();
		}

		protected override void OnLostFocus(EventArgs e)
        {
			base.OnLostFocus(e);
			
			// Outside grid mode, leaving with empty text commits a null item. ActivateItem(null)
			// then makes activeItem null, so this does not repeat on the next focus loss.
			if (bGridControl == false && activeItem != null && Text == "")
					ActivateItem(null);

			CloseConnector();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			// Only changes made while focused drive suggestions, so text set while unfocused
			// starts no timer.
			if (Focused)
				OnTextChangedConnector(Text);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// KeyCode drops modifier bits, so for example Shift+Down also moves the selection.
			System.Windows.Forms.KeyEventArgs eArgs = new System.Windows.Forms.KeyEventArgs(keyData);
			if (OnKeyDownConnector(eArgs))
				return true;
			else
				return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				DisposeConnector();
			}
			base.Dispose( disposing );
		}
	}
}
