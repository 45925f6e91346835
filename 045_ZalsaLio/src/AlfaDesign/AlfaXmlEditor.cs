/*
 * A WinForms control that edits a string property of another object as XML text, reading and
 * writing that property by reflection through the property name given to its constructor. Each
 * text change is written back to the property at once, then the design manager and model managers
 * are notified and OnXMLChanged is raised. Entering the control installs toolbars through the
 * design manager, while leaving or deactivating removes them. A Reset button is added only when
 * XmlTemplate is non-empty at the time the control is entered.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using QuanoLix;
using AlfaCore;
using BellaTra;
using BellaTra.SpecialControls;

namespace AlfaDesign
{
	public class AlfaXmlEditor : UserControl, IDesignWindow, ISite, IServiceProvider
	{
		protected DesignObjectInfo		baseObject;
		private AlfaDesignManager			designManager;
		private IContainer				components;
		private ImageList					imageList;
		private Panel						workPanel;
		public delegate void AlfaXmlEditorOnXMLChangedEventHandler(object sender, EventArgs e);
		public event AlfaXmlEditorOnXMLChangedEventHandler OnXMLChanged;

		private object xmlOwner;
		private PropertyInfo propertyInfo;
		private object userData;
		private string xmlTemplate = "";
		private AlfaXMLTextBox textBox;
		private AlfaObjectArray items = new AlfaObjectArray();
	
		public AlfaXmlEditor()
		{
			this.SetStyle(ControlStyles.Selectable, true);
			this.InitializeComponent();
			FormsTr.TranslateControl(this);
		}

		/// <summary>
		/// Chaining to the parameterless constructor builds workPanel before the text box is added
		/// to it. The text box is filled from the property before TextChanged is subscribed, so
		/// loading the initial value does not run XmlChanged.
		/// </summary>
		public AlfaXmlEditor(AlfaDesignManager aManager, object anObj, string aGetterSetter) : this()
		{
			designManager = aManager;
			xmlOwner = anObj;
			propertyInfo = anObj.GetType().GetProperty(aGetterSetter);
			if (propertyInfo == null)
			{
				throw new AlfaSystemException("Method " + aGetterSetter + " not found");
			}
			textBox = new AlfaXMLTextBox();
			textBox.ShowErrors = true;
			textBox.Name = "XmlTextBox";
			textBox.Dock = DockStyle.Fill;
			textBox.Text = XmlContent;
			textBox.TextChanged += XmlChanged;
			workPanel.Controls.Add(textBox);
			FormsTr.TranslateControl(this);
		}

		/// <summary>
		/// The getter returns "" when the property value is null or not a string, so callers can
		/// compare it with textBox.Text without a null check.
		/// </summary>
		private string XmlContent
		{
			get
			{
				object anObj = propertyInfo.GetGetMethod().Invoke(xmlOwner, null);
				if (anObj != null && anObj is string)
				{
					return (anObj as string);
				}
				return "";
			}
			set
			{
				propertyInfo.GetSetMethod().Invoke(xmlOwner, new object[] { value });
			}
		}

		/// <summary>
		/// Setting Content goes through the text box, so it fires XmlChanged and is written back to
		/// the owner's property.
		/// </summary>
		public string Content
		{
			get { return textBox.Text; }
			set { textBox.Text = value; }
		}

		public DesignObjectInfo BaseObject
		{
			get
			{
				return baseObject;
			}
			set
			{
				baseObject = value;
			}
		}

		public object XmlObject
		{
			get
			{
				return xmlOwner;
			}
		}

		public object UserData
		{
			get
			{
				return userData;
			}
			set
			{
				userData = value;
			}
		}

		public string XmlTemplate
		{
			get { return xmlTemplate; }
			set { xmlTemplate = value; }
		}

		public string Xsd
		{
			get
			{
				return textBox.Xsd;
			}
			set
			{
				textBox.Xsd = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaXmlEditor));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.workPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "NudgeLeft.bmp");
			this.imageList.Images.SetKeyName(1, "NudgeRight.bmp");
			this.imageList.Images.SetKeyName(2, "NudgeUp.bmp");
			this.imageList.Images.SetKeyName(3, "NudgeDown.bmp");
			this.imageList.Images.SetKeyName(4, "Home");
			// 
			// workPanel
			// 
			this.workPanel.BackColor = System.Drawing.Color.FromArgb(255, 224, 192);
			this.workPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.workPanel.Location = new System.Drawing.Point(0, 0);
			this.workPanel.Name = "workPanel";
			this.workPanel.Size = new System.Drawing.Size(738, 600);
			this.workPanel.TabIndex = 2;
			// 
			// AlfaXmlEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.workPanel);
			this.Name = "AlfaXmlEditor";
			this.Size = new System.Drawing.Size(738, 600);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The toolbars are rebuilt and registered each time focus enters the control.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			SetMenu();
			base.Focus();
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			RemoveMenu();
		}

		public void Activate()
		{
			base.Focus();
		}

		public void Deactivate()
		{
			RemoveMenu();
		}

		public void Rescan(object anObj)
		{
		}

		/// <summary>
		/// Adds a trailing "*" when the stored property value differs from the editor text, so a
		/// base object named "Config" is shown as "Config*".
		/// </summary>
		public string GetDocumentCaption()
		{
			string s = baseObject.Name;
			if (!XmlContent.Equals(textBox.Text))
			{
				s += "*";
			}
			return s;
		}

		public void Close()
		{
		}

		/// <summary>
		/// Returns true only when the control is a direct child of workPanel.
		/// </summary>
		public bool IsPageSelected(Control aCtrl)
		{
			if (workPanel.Controls.IndexOf(aCtrl) != -1) return true;
			return false;
		}

		/// <summary>
		/// A linear scan that returns the first item whose Name matches, or null when none does.
		/// </summary>
		private Control FindControlByName(string aName)
		{
	        for (int i = 0; i < items.Count; i++)
	        {
	            Control tObj = items[i] as Control;
				if (tObj.Name == aName)
				{
				    return tObj;
				}
	        }
			return null;
		}

		/// <summary>
		/// Subtracting one from the width and height keeps the right and bottom edges of the gray
		/// border inside the control's bounds.
		/// </summary>
		private void OnPaintLabel(object sender, PaintEventArgs e)
		{
			base.OnPaint(e);
			Control tObj = (Control)sender;
			Pen aPen = new Pen(Color.Gray);
			e.Graphics.DrawRectangle(aPen, 0, 0, tObj.Width - 1, tObj.Height - 1);
			aPen.Dispose();
		}

		#region ISite Members

		IComponent ISite.Component
		{
			get { return this; }
		}

		public static Type ResourceType
		{
			get { return null; }
		}


		string ISite.Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		IContainer ISite.Container
		{
			get { return base.Container; }
		}

		bool ISite.DesignMode
		{
			get { return base.DesignMode; }
		}

    object IServiceProvider.GetService(Type serviceType)
		{
			return base.GetService(serviceType);
		}
		#endregion

		/// <summary>
		/// Falls back to the first image when the key is not found, and returns null when the list
		/// is empty.
		/// </summary>
		System.Drawing.Image GetImage(string aKey)
		{
			Image i = imageList.Images[aKey];
			if (i == null)
			{
				if (imageList.Images.Count > 0)
				{
					i = imageList.Images[0];
				}
			}
			return i;
		}

		/// <summary>
		/// The mask starts from EditButtons with the font and clipboard/undo bits cleared. Every
		/// button gets this window and the shared enabler and click handler.
		/// </summary>
		private void SetMenu()
		{
			AlfaDesignMenuTemplate template = new AlfaDesignMenuTemplate();
			// Init Toolbar mask
			template.ButtonTypes = DesignButtonType.EditButtons;
			template.ButtonTypes &= ~(DesignButtonType.FontToolbar);
			template.ButtonTypes &= ~(DesignButtonType.ToolbarClipboardUndo);
			ToolStrip ts = template.GetToolStrip();

			for (int i = 0; i < ts.Items.Count; i++)
			{
			  AlfaDesignToolButton button = (AlfaDesignToolButton)ts.Items[i];
			  button.DesignWindow = this;
			  button.Enabler += MenuItemEnabler;
			  button.Click += MenuItemExecutor;
			}
			designManager.AddToolBar1(ts);

			if (!String.IsNullOrEmpty(xmlTemplate))
			{
				ToolStrip ts2 = new ToolStrip();
				AlfaDesignToolButton reset = new AlfaDesignToolButton("Reset", "Set Default XML from Template", GetImage("Home"), this);
				reset.Enabler += MenuItemEnabler;
				reset.Click += MenuItemExecutor;
				ts2.Items.Add(reset);
				designManager.AddToolBar2(ts2);
			}
		}

		private void RemoveMenu()
		{
			designManager.RemoveMenu(this);
			designManager.RemoveToolBar1(this);
			designManager.RemoveToolBar2(this);
		}

		/// <summary>
		/// Every toolbar item is always enabled.
		/// </summary>
		private void MenuItemEnabler(ToolStripItem anItem)
		{
		  anItem.Enabled = true;
		}

		/// <summary>
		/// Only the Reset button is handled. When the user confirms, setting Text fires XmlChanged,
		/// which stores the template in the owner's property.
		/// </summary>
		private void MenuItemExecutor(object sender, EventArgs arg)
		{
		  if (((ToolStripItem)sender).Name == "Reset")
		  {
		    if (AlfaGui.ShowWarningYesNo(Tr.Translate("Do you really want to replace this XML with a default XML?")))
		    {
					textBox.Text = xmlTemplate;
		    }
			  return;
		  }
		}

		/// <summary>
		/// The equality check skips redundant writes. The owner is updated before the managers are
		/// notified, so they see the new value. OnXMLChanged is raised on every text change, even
		/// when nothing was written.
		/// </summary>
		private void XmlChanged(object sender, EventArgs args)
		{
			if (!XmlContent.Equals(textBox.Text))
			{
				XmlContent = textBox.Text;
				if (xmlOwner is AlfaObjectDef)
				{
					designManager.ModelSource.ExpandManager.Changed = true;
					designManager.ModelSource.ViewManager.ChangeObject((AlfaObjectDef)xmlOwner);
				}

				if (xmlOwner is IDefMultipleConfigurable)
				{
					designManager.ModelSource.DefMultipleConfigManager.UpdateBackupConfig((IDefMultipleConfigurable)xmlOwner, true);
				}
				if (designManager != null)
				{
					designManager.DocumentChanged(this);
				}
			}

			OnXMLChanged?.Invoke(this, args);
		}
	}
}
