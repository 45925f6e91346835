using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// Search box: a text box that shows Placeholder while it is empty and calls OnSearch with the
	/// current text each time the text changes, so the caller can filter as the user types.
	/// </summary>
	public class InputSearchControl : System.Windows.Forms.UserControl
	{
		private const int EM_SETCUEBANNER = 0x1501;

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

		private System.Windows.Forms.TextBox edtSearch;
		private string placeholder = "";

		/// <summary>Called with the search text after every change of the text.</summary>
		public Action<object, string> OnSearch = null;

		public InputSearchControl()
		{
			InitializeComponent();
		}

		/// <summary>Grey hint shown in the empty box.</summary>
		public string Placeholder
		{
			get { return placeholder; }
			set
			{
				placeholder = value ?? "";
				SetCueBanner();
			}
		}

		/// <summary>The search text.</summary>
		public string SearchText
		{
			get { return edtSearch.Text; }
			set { edtSearch.Text = value; }
		}

		private void SetCueBanner()
		{
			if (edtSearch.IsHandleCreated)
			{
				SendMessage(edtSearch.Handle, EM_SETCUEBANNER, (IntPtr)1, placeholder);
			}
		}

		private void edtSearch_HandleCreated(object sender, EventArgs e)
		{
			SetCueBanner();
		}

		private void edtSearch_TextChanged(object sender, EventArgs e)
		{
			if (OnSearch != null)
			{
				OnSearch(this, edtSearch.Text);
			}
		}

		private void InitializeComponent()
		{
			this.edtSearch = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// edtSearch
			// 
			this.edtSearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.edtSearch.Name = "edtSearch";
			this.edtSearch.TabIndex = 0;
			this.edtSearch.HandleCreated += new System.EventHandler(this.edtSearch_HandleCreated);
			this.edtSearch.TextChanged += new System.EventHandler(this.edtSearch_TextChanged);
			// 
			// InputSearchControl
			// 
			this.Controls.Add(this.edtSearch);
			this.Name = "InputSearchControl";
			this.Size = new System.Drawing.Size(300, 21);
			this.ResumeLayout(false);
		}
	}
}
