/*
 * A drop-down list editor for the property grid that offers the method names of one property and
 * closes the drop-down when one is picked. The host must set Service, Descriptor and Property
 * before EditValue, because the EditValue setter casts Property to AlfaMethodDescriptor, asks
 * Descriptor for the matching method names and fills the list with them. A pick stores the chosen
 * item as the edit value and calls CloseDropDown on the service.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Windows.Forms.Design;

namespace BellaTra {
  public class AlfaPropGridMethodEditor : System.Windows.Forms.UserControl, AlfaIDEditor {
    private ListBox listBox;
    private System.ComponentModel.Container components = null;
    private AlfaModelSource ms;

    public AlfaPropGridMethodEditor(AlfaModelSource aMS) {
      this.ms = aMS;
      InitializeComponent();
      this.listBox.Items.Clear();
    }

    public AlfaModelSource ModelSource { get { return ms; } }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing )
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.listBox = new ListBox();
      this.SuspendLayout();
      // 
      // listBox
      // 
      this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.listBox.Dock = DockStyle.Fill;
      this.listBox.Name = "listBox";
      this.listBox.Size = new System.Drawing.Size(216, 120);
      this.listBox.TabIndex = 0;
      this.listBox.SelectedIndexChanged += new EventHandler(OnSelectItem);
      // 
      // TorlafenDMethodsEditor
      // 
      this.Controls.AddRange(new Control[] { listBox });
      this.Name = "AlfaDMethodsEditor";
      this.Size = new System.Drawing.Size(216, 120);
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Set while EditValue fills and selects the list, so a SelectedIndexChanged raised by setting
    /// Text is not taken as a user pick that would close the drop-down.
    /// </summary>
    bool bInSetValue = false;
    // handlers
    private void OnSelectItem(object sender, System.EventArgs e) {
      if (bInSetValue)
        return;
      editValue = listBox.SelectedItem;
      svc.CloseDropDown();
    }

    IWindowsFormsEditorService AlfaIDEditor.Service {
      get { return svc; }
      set { svc = value; }
    }
    AlfaObjDescriptor AlfaIDEditor.Descriptor {
      get { return descriptor; }
      set { descriptor = value; }
    }
    AlfaObjPropDescriptor AlfaIDEditor.Property {
      get { return property; }
      set { property = value; }
    }
    object AlfaIDEditor.EditValue { 
      get { return editValue; }
      set { 
        editValue = value;
        bInSetValue = true;
        AlfaMethodDescriptor pdesc = (AlfaMethodDescriptor)property;
        AlfaStrArray sa = descriptor.GetMethodCollection(pdesc);
        for (int i = 0; i < sa.Count; i++)
                listBox.Items.Add(sa[i]);
        listBox.Text = (string)editValue;
        // The height becomes 20 pixels per method but never grows past the current height; with 3
        // methods and a 120-pixel control it becomes 60.
        this.Height = Math.Min(this.Height, sa.Count * 20);
        listBox.Height = this.Height;
        bInSetValue = false;
      }
    }
    bool AlfaIDEditor.ReadOnly { 
      get { return false; }
      set { }
    }

   private IWindowsFormsEditorService svc = null;
   private AlfaObjDescriptor descriptor = null;
   private AlfaObjPropDescriptor property = null;
   private object editValue = null;

 }
}
