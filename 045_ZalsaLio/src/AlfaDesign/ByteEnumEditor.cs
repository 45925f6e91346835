/*
 * Provides a drop-down editor that shows the named values of a flag enum as a checked list and
 * turns the user's ticks back into an enum value. Setting EditValue fills the list from the
 * value's enum type, ticks the flags the value holds, and only then hooks ItemCheck. Each later
 * tick or untick rebuilds editValue from the ticked names, and the result is read back through
 * EditValue.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using AlfaCore;
using PrideRen;
using BellaTra;
using ZendeLin;
using QuanoLix;

namespace AlfaDesign
{
    public class ByteEnumEditor : UserControl, AlfaIDEditor
    {
        #region Variables
        private System.Windows.Forms.CheckedListBox listBox;
        private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc;
        private AlfaModelSource ms;
        private AlfaObjDescriptor descriptor;
        private AlfaObjPropDescriptor property;
        /// <summary>
        /// Current value being edited; OnItemCheck replaces it after each tick change.
        /// </summary>
        private object editValue;
        #endregion

        #region Constructor
        /// <summary>
        /// Keeps the model source so that ModelSource can return it.
        /// </summary>
        public ByteEnumEditor(AlfaModelSource aMS)
        {
            ms = aMS;
            InitializeComponent();
        }
        #endregion

        #region Properties
        public AlfaModelSource ModelSource { get { return ms; }}
        #endregion

        #region Aux methods
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBox = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // listBox
            // 
            this.listBox.CheckOnClick = true;
            this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox.Name = "listBox";
            this.listBox.Size = new System.Drawing.Size(216, 256);
            this.listBox.TabIndex = 0;
            // 
            // ByteEnumEditor
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.listBox});
            this.Name = "ByteEnumEditor";
            this.Size = new System.Drawing.Size(216, 264);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// ItemCheck fires before the box changes state, so the clicked row counts as ticked only
        /// when its CurrentValue is not yet Checked. The ticked names are joined with ", ", which
        /// Enum.Parse reads as a combination of flags. For example, with A ticked and B just
        /// clicked, s is "A, B" and editValue becomes A|B.
        /// </summary>
        private void OnItemCheck(object sender, ItemCheckEventArgs args)
        {
            string s = "";
			for (int i = 0; i < listBox.Items.Count; i++)
			{
				string item = listBox.Items[i].ToString();

				if (i == args.Index)
				{
					if (args.CurrentValue == CheckState.Checked) continue;
				}
				else { if (!listBox.GetItemChecked(i)) continue; }

				if (s != "") s += ", ";
				s += item;
			}
			try
            {
                // With nothing ticked, the enum's zero value is used if it is defined. Otherwise
                // Enum.Parse gets an empty string, which throws, so the exception is logged and
                // editValue stays unchanged.
                if (s == "")
                {
                    var type = editValue.GetType();
                    var tmp = Enum.ToObject(type, (byte)0) as Enum;
                    if (Enum.IsDefined(type, tmp))
                        editValue = tmp;
                    else editValue = Enum.Parse(editValue.GetType(), s, false);
                }
                else editValue = Enum.Parse(editValue.GetType(), s, false);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, e.Message, e);
            }
        }
        #endregion

        #region TorlafenIDEditor Members

        /// <summary>
        /// The Service, Descriptor and Property values are only stored here for the caller.
        /// </summary>
        IWindowsFormsEditorService AlfaIDEditor.Service
        {
            get { return edSvc; }
            set { edSvc = value; }
        }

        AlfaObjDescriptor AlfaIDEditor.Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; }
        }

        AlfaObjPropDescriptor AlfaIDEditor.Property
        {
            get { return property; }
            set { property = value; }
        }
        object AlfaIDEditor.EditValue
        {
            get { return editValue; }
            set
            {
                editValue = value;
                Type editValueType = value.GetType();
                bool tIgnorZeroValInPropGrid = false;
                // A FlagsIgnorZeroValInPropGrid attribute on the enum type hides its zero-valued
                // entry from the list.
                object[] attrs = editValueType.GetCustomAttributes(true);
                if (attrs != null)
                {
                    for (int i = 0; i < attrs.Length; i++)
                    {
                        if (attrs[i] is FlagsIgnorZeroValInPropGrid)
                        {
                            tIgnorZeroValInPropGrid = true;
                            break;
                        }
                    }
                }
                bool mm0removed = false;
                if (value is byte)
                {
                    byte b = (byte)editValue;
                    Array values = Enum.GetValues(editValue.GetType());
                    string[] names = Enum.GetNames(editValue.GetType());
                    for (int i = 0; i < names.Length - 1; i++)
                    {
                        byte vb = (byte)values.GetValue(i);
                       
                        if (!((vb==0) && tIgnorZeroValInPropGrid))
                        {                        
                            listBox.Items.Add(names[i]);
                            if ((b & vb) != 0)
                                listBox.SetItemChecked(i, true);
                        }
                        else mm0removed = true;
                    }
					// Caps the height at 20 pixels per name. For example, 5 names give 100, which
					// is below the default 264.
					Height = Math.Min(Height, 20 * names.Length);
					listBox.Height = Height;
                }
                else if (value is Enum)
                {
                    Enum e = editValue as Enum;
                    // tmp is the enum's zero value. HasFlag of zero is true for any value, so zero
                    // is handled apart from the real flags.
                    var tmp = Enum.ToObject(e.GetType(), (byte)0) as Enum;
                    var ContainsOnlyZero = e.Equals(tmp);
                    Array values = Enum.GetValues(editValue.GetType());
                    string[] names = Enum.GetNames(editValue.GetType());
                    for (int i = 0; i < names.Length; i++)
                    {
                        var vb = values.GetValue(i) as Enum;

                        if (!(vb.Equals(tmp) && tIgnorZeroValInPropGrid))
                        {
                            // Once the zero entry has been skipped, list indexes trail enum
                            // indexes by one. For example, with None=0, A=1 and B=2 and zero
                            // hidden, A (i=1) goes to row 0 and B to row 1.
                            var iitem = i - (mm0removed ? 1 : 0);
                            listBox.Items.Add(names[i]);
                            // A value equal to zero ticks only the zero entry.
                            if (ContainsOnlyZero)
                            {
                                if (vb.Equals(tmp)) listBox.SetItemChecked(iitem, true);
                                continue;
                            }
                            if ((!vb.Equals(tmp)) && e.HasFlag(vb))
                                listBox.SetItemChecked(iitem, true);
                        }
                        else mm0removed = true;
                    }
					Height = Math.Min(Height, 20 * names.Length);
					listBox.Height = Height;

                }
				// Subscribing only after the initial ticks keeps population from triggering
				// OnItemCheck.
				listBox.ItemCheck += OnItemCheck;
            }
        }
        bool AlfaIDEditor.ReadOnly
        {
            // Always editable, and the setter ignores any value it is given.
            get { return false; }
            set {}
        }
        #endregion
    }
}
