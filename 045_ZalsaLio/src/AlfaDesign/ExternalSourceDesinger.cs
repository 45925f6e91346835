/*
 * Design window for an external source that fills itself with one docked ExternalSourceControl.
 * The constructor builds that child first, then keeps the design manager, the external source and
 * the runtime model source in protected fields for subclasses. Of its window members, only the
 * caption does any work.
 */
using AlfaCore;
using ZendeLin;
using BellaTra;
using PrideRen.UIThemes;
using ZendeLin.PropGridDescriptors.UIThemes;

namespace AlfaDesign
{
	public class ExternalSourceDesinger : System.Windows.Forms.UserControl, IDesignWindow
	{
		protected AlfaModelSource ms;
		protected AlfaDesignManager designManager;

		protected AlfaExternalSource extSrc;
		protected DesignObjectInfo baseObject;

		private System.ComponentModel.IContainer components;
		private ExternalSource.ExternalSourceControl extSrcControl;

		public ExternalSourceDesinger(AlfaDesignManager aDesignManager, AlfaExternalSource anExtSrc)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The model source comes from AlfaRunTimeEnv.ModelSource rather than from the caller.
			this.ms = AlfaRunTimeEnv.ModelSource;

			designManager = aDesignManager;
			extSrc = anExtSrc;
		}

		public DesignObjectInfo BaseObject
		{
			get { return baseObject; }
			set { baseObject = value; }
		}

		#region IDesignWindow Members
		/// <summary>
		/// Activate, Deactivate, Close and Rescan have empty bodies here.
		/// </summary>
		public void Activate()
		{
		}
		public void Deactivate()
		{
		}
		public void Close()
		{
		}

		public string GetDocumentCaption()
		{
			// A source named Orders with Changed set gets the caption Orders*; without changes it
			// is just Orders.
			string caption = extSrc.Name;
			if (extSrc.Changed) caption += "*";
			return caption;
		}

		public void Rescan(object anObj)
		{
		}
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The child control is not in components; base.Dispose releases it through the
			// Controls collection.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.extSrcControl = new AlfaDesign.ExternalSource.ExternalSourceControl();
			this.SuspendLayout();
			// 
			// extSrcControl
			// 
			this.extSrcControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.extSrcControl.Handler = null;
			this.extSrcControl.Location = new System.Drawing.Point(0, 0);
			this.extSrcControl.Name = "extSrcControl";
			this.extSrcControl.PropertyGrid = null;
			this.extSrcControl.Size = new System.Drawing.Size(971, 539);
			this.extSrcControl.TabIndex = 0;
			// 
			// ExternalSourceDesinger
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.extSrcControl);
			this.Name = "ExternalSourceDesinger";
			this.Size = new System.Drawing.Size(971, 539);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
