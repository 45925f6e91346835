using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// Borderless pop-up list opened below a drop-down button. A click on an entry closes it with
	/// SelectedIndex set to that entry; losing the focus or Escape closes it with SelectedIndex -1.
	/// </summary>
	public class AlfaDropDownForm : Form
	{
		private ListBox listBox;
		private ArrayList items;
		private DockStyle alignment = DockStyle.Right;
		private int selectedIndex = -1;

		public AlfaDropDownForm()
		{
			listBox = new ListBox();
			listBox.BorderStyle = BorderStyle.FixedSingle;
			listBox.Dock = DockStyle.Fill;
			listBox.IntegralHeight = false;
			listBox.MouseClick += new MouseEventHandler(OnListMouseClick);
			listBox.KeyDown += new KeyEventHandler(OnListKeyDown);

			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
			KeyPreview = true;
			Controls.Add(listBox);
		}

		/// <summary>
		/// Side of the button the list opens to: with Right the list's left edge is at Location,
		/// with Left its right edge is at Location.
		/// </summary>
		public DockStyle Alignment
		{
			get { return alignment; }
			set { alignment = value; }
		}

		/// <summary>The entries, shown by their text.</summary>
		public ArrayList Items
		{
			get { return items; }
			set
			{
				items = value;
				listBox.Items.Clear();
				if (items != null)
				{
					foreach (object item in items)
					{
						listBox.Items.Add(item);
					}
				}
			}
		}

		/// <summary>Index of the chosen entry in Items, or -1 when the list closed without a choice.</summary>
		public int SelectedIndex
		{
			get { return selectedIndex; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			int iWidth = 120;
			foreach (object item in listBox.Items)
			{
				iWidth = Math.Max(iWidth, TextRenderer.MeasureText(Convert.ToString(item), listBox.Font).Width + 8);
			}
			int iHeight = Math.Max(1, listBox.Items.Count) * listBox.ItemHeight + 4;
			Size = new Size(iWidth, Math.Min(iHeight, 400));
			if (alignment == DockStyle.Left)
			{
				Left -= Width;
			}
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			Close();
		}

		private void OnListMouseClick(object sender, MouseEventArgs e)
		{
			int iIndex = listBox.IndexFromPoint(e.Location);
			if (iIndex != ListBox.NoMatches)
			{
				selectedIndex = iIndex;
				Close();
			}
		}

		private void OnListKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter && listBox.SelectedIndex >= 0)
			{
				selectedIndex = listBox.SelectedIndex;
				Close();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}
	}
}
