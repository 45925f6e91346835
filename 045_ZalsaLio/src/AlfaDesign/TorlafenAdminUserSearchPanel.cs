/*
 * A search bar for user administration, docked at the top of its host, with a pattern box, a
 * search-property list, an optional profile list, a no-password checkbox, an Update button and a
 * label showing the search limit. While the pattern box or a list has focus, Update becomes the
 * host form's accept button, so Enter starts a search; the previous accept button is restored on
 * focus loss and on dispose. Clicking Update only raises UpdatePressed. The subscriber then reads
 * Pattern, Property, Profile, UsersNoPassword and BoolProperties to run the search.
 */
using System;

using System.Windows.Forms;

using QuanoLix;

using AlfaCore;
using BellaTra;

using static AlfaDesign.AlfaUserDataSetPanel;

namespace AlfaDesign
{
  public class AlfaAdminUserSearchPanel : AlfaDecorPanel30
  {
    public AlfaAdminUserSearchPanel(AlfaStrArray profileNames, bool bShowProfiles, bool bCustomProps, Form mainForm, int maxCount)
    {
      this.bShowProfiles = bShowProfiles;
      this.bCustomProps = bCustomProps;
      this.mainForm = mainForm;
      // The form's accept button at construction is kept, so a LostFocus before any GotFocus
      // restores this value.
      this.prevAcceptButton = mainForm.AcceptButton;
      this.maxCount = maxCount;

      // bShowProfiles and maxCount must be stored before this call, because InitControls reads
      // them to create the profile controls, place Update and word the limit label; FillComboBoxes
      // then needs the lists created here.
      InitControls();

      FillComboBoxes(profileNames);

      this.edtSearchPattern.GotFocus += OnGotFocus;

      // The profile list exists only when bShowProfiles is set, so its focus handlers are attached
      // only then.
      if (bShowProfiles)
      {
        this.cmbProfile.GotFocus += OnGotFocus;
      }

      cmbSearchProperty.GotFocus += OnGotFocus;

      edtSearchPattern.LostFocus += OnLostFocus;

      if (bShowProfiles)
      {
        this.cmbProfile.LostFocus += OnLostFocus;
      }

      cmbSearchProperty.LostFocus += OnLostFocus;

      // Runs after InitControls and FillComboBoxes, so the controls and list items created there
      // exist when the panel is handed over.
      FormsTr.TranslateControl(this);
    }

    /// <summary>
    /// Saves whatever accept button the form has now and substitutes Update, so pressing Enter in
    /// one of the input controls clicks Update.
    /// </summary>
    private void OnGotFocus(object sender, EventArgs e)
    {
      if (this.mainForm != null)
      {
        this.prevAcceptButton = mainForm.AcceptButton;

        mainForm.AcceptButton = this.btnUpdate;
      }
    }

    /// <summary>
    /// Puts back the button saved by the last OnGotFocus, or the one captured in the constructor.
    /// </summary>
    private void OnLostFocus(object sender, EventArgs e)
    {
      if (this.mainForm != null)
      {
        this.mainForm.AcceptButton = this.prevAcceptButton;
      }
    }

    private void InitControls()
    {
      SuspendLayout();

      this.edtSearchPattern = new TextBox();
      edtSearchPattern.Location = new System.Drawing.Point(10, 30);
      edtSearchPattern.Size = new System.Drawing.Size(100, 20);
      edtSearchPattern.TabIndex = 0;
      this.Controls.Add(edtSearchPattern);

      this.cmbSearchProperty = new ComboBox();
      cmbSearchProperty.Location = new System.Drawing.Point(117, 30);
      cmbSearchProperty.Size = new System.Drawing.Size(177, 21);
      cmbSearchProperty.TabIndex = 1;
      cmbSearchProperty.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.Controls.Add(cmbSearchProperty);

      if (bShowProfiles)
      {
        this.cmbProfile = new ComboBox();
        cmbProfile.Location = new System.Drawing.Point(300, 30);
        cmbProfile.Size = new System.Drawing.Size(121, 21);
        cmbProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cmbProfile.TabIndex = 2;
        this.Controls.Add(cmbProfile);

        // labProfile
        labProfile = new Label();
        labProfile.AutoSize = true;
        labProfile.Location = new System.Drawing.Point(297, 14);
        labProfile.Size = new System.Drawing.Size(36, 13);
        labProfile.TabIndex = 4;
        labProfile.Text = "User Profile";
        this.Controls.Add(labProfile);

      }


      this.chkUsersNoPass = new CheckBox();
      chkUsersNoPass.AutoSize = true;
      chkUsersNoPass.Location = new System.Drawing.Point(10, 60);
      chkUsersNoPass.Size = new System.Drawing.Size(36, 13);
      chkUsersNoPass.TabIndex = 4;
      chkUsersNoPass.Text = "Show Briritor-Managed Users Without Password";
      this.Controls.Add(chkUsersNoPass);

      // btnUpdate
      this.btnUpdate = new AlfaButtonControl();
      btnUpdate.BackColor = System.Drawing.SystemColors.ControlLight;
      // Update follows the property list, which ends at 117 + 177 = 294. When the profile list
      // occupies 300 to 421, Update moves to x = 440.
      var btnLoc = new System.Drawing.Point(310, 28);
      if (bShowProfiles)
      {
        btnLoc.X = 440;
      }
      btnUpdate.Location = btnLoc;
      btnUpdate.Size = new System.Drawing.Size(75, 22);
      btnUpdate.TabIndex = 3;
      btnUpdate.Text = "Update";
      btnUpdate.UseVisualStyleBackColor = true;
      btnUpdate.Click += new System.EventHandler(this.OnUpdateClicked);
      this.Controls.Add(btnUpdate);

      // labSearchPattern
      this.labSearchPattern = new Label();
      labSearchPattern.AutoSize = true;
      labSearchPattern.Location = new System.Drawing.Point(8, 14);
      labSearchPattern.Size = new System.Drawing.Size(77, 13);
      labSearchPattern.TabIndex = 3;
      labSearchPattern.Text = "Search Pattern";
      this.Controls.Add(labSearchPattern);

      // labSearchLimit
      this.labSearchLimit = new Label();
      labSearchLimit.AutoSize = true;
      // The label sits 50 px right of Update and a quarter of its height lower. With profiles this
      // gives x = 440 + 75 + 50 = 565 and y = 28 + 22 / 4 = 33 (integer division); without
      // profiles, x = 435.
      labSearchLimit.Location = new System.Drawing.Point(btnUpdate.Location.X + btnUpdate.Size.Width + 50, btnUpdate.Location.Y + btnUpdate.Size.Height / 4);
      labSearchLimit.ForeColor = AlfaGuiScheme.CurrentScheme.CaptionBarWarningForeColor;

      // A maxCount of 0 gets its own message; any other value is appended, e.g. 500 gives "...set
      // to 500".
      if (maxCount == 0)
      {
        labSearchLimit.Text = Tr.Translate("The search limit has not been defined.");
      }
      else
      {
        labSearchLimit.Text = Tr.Translate("The search limit has been set to ") + maxCount.ToString();
      }

      this.Controls.Add(labSearchLimit);

      this.Height = 90;
      this.BackColor = System.Drawing.ColorTranslator.FromHtml("#E7ECEE");

      this.Dock = DockStyle.Top;
      ResumeLayout(false);
    }
    protected override void Dispose(bool disposing)
    {
      // Restores the saved button only while Update is still the accept button, so a form whose
      // accept button has since been changed keeps it.
      if (disposing && this.mainForm != null && this.mainForm.AcceptButton == this.btnUpdate)
        this.mainForm.AcceptButton = this.prevAcceptButton;

      base.Dispose(disposing);
    }
    private void OnUpdateClicked(Object sender, EventArgs e)
    {
      // No search happens here; with no subscriber a click does nothing.
      if (UpdatePressed != null)
      {
        UpdatePressed();
      }
    }
    private void FillComboBoxes(AlfaStrArray profileNames)
    {

      // The names are sorted first, so the profile list shows them in sorted order.
      profileNames?.Sort();

      NamedTObject<SearchTypes> pNamedPlace;

      if (this.bShowProfiles)
      {
        // An empty first entry precedes the names. When profileNames is given it is selected, so
        // Profile returns an empty string until a name is picked.
        cmbProfile.Items.Add("");

        if (profileNames != null)
        {
          for (int i = 0; i < profileNames.Count; i++)
          {
            cmbProfile.Items.Add(profileNames[i]);
          }

          if (cmbProfile.Items.Count > 0)
          {
            cmbProfile.SelectedIndex = 0;
          }
        }
      }

      // Each entry pairs a translated label with a SearchTypes value, which Property reads back.
      // Index 0, selected below, is the standard-attribute search.
      pNamedPlace = new NamedTObject<SearchTypes>(Tr.Translate("Search All Standard Attributes"), SearchTypes.AllStandardAttrs);
      cmbSearchProperty.Items.Add(pNamedPlace);

      pNamedPlace = new NamedTObject<SearchTypes>(Tr.Translate("Deletion Request"), SearchTypes.DeletionRequest);
      cmbSearchProperty.Items.Add(pNamedPlace);

      pNamedPlace = new NamedTObject<SearchTypes>(Tr.Translate("Email"), SearchTypes.EMail);
      cmbSearchProperty.Items.Add(pNamedPlace);

      pNamedPlace = new NamedTObject<SearchTypes>(Tr.Translate("Name"), SearchTypes.Name);
      cmbSearchProperty.Items.Add(pNamedPlace);

      pNamedPlace = new NamedTObject<SearchTypes>(Tr.Translate("Technical Name"), SearchTypes.TechName);
      cmbSearchProperty.Items.Add(pNamedPlace);

      pNamedPlace = new NamedTObject<SearchTypes>(Tr.Translate("User Name"), SearchTypes.UserName);
      cmbSearchProperty.Items.Add(pNamedPlace);

      // Names of search types, as enum strings, that the caller gets through BoolProperties; only
      // DeletionRequest is added.
      boolProperties = new AlfaStrArray();

      boolProperties.Add(SearchTypes.DeletionRequest.ToString());

      // The custom-attribute search is appended last and only when bCustomProps is set, so the
      // positions of the standard entries stay the same.
      if (this.bCustomProps)
      {
        pNamedPlace = new NamedTObject<SearchTypes>(Tr.Translate("Search All Custom Attributes"), SearchTypes.AllCustomAttrs);
        cmbSearchProperty.Items.Add(pNamedPlace);
      }

      cmbSearchProperty.SelectedIndex = 0;
    }
    public String Profile { get { return cmbProfile.SelectedItem.ToString(); } }
    /// <summary>
    /// Casts the selected entry back to the pair built in FillComboBoxes. SelectedIndex was set to
    /// 0 there, so an entry is selected from the start.
    /// </summary>
    public SearchTypes Property { get { return (cmbSearchProperty.SelectedItem as NamedTObject<SearchTypes>).Object; } }
    public String Pattern { get { return (edtSearchPattern.Text); } }

    public bool UsersNoPassword { get { return (chkUsersNoPass.Checked); } }

    public AlfaStrArray BoolProperties { get { return boolProperties; } }

    /// <summary>
    /// Selects the whole pattern so typing replaces it. Focusing also triggers OnGotFocus, which
    /// makes Update the accept button.
    /// </summary>
    public void HighlightPattern()
    {
      this.edtSearchPattern.SelectAll();

      this.edtSearchPattern.Focus();
    }

    AlfaButtonControl btnUpdate;
    private ComboBox cmbSearchProperty;
    private TextBox edtSearchPattern;
    private Label labProfile;
    private Label labSearchPattern;
    private Label labSearchLimit;
    private ComboBox cmbProfile;
    private CheckBox chkUsersNoPass;

    private System.Windows.Forms.Form mainForm;
    private IButtonControl prevAcceptButton;

    private int maxCount;

    /// <summary>
    /// Public delegate raised by OnUpdateClicked; several handlers can be combined on it.
    /// </summary>
    public UserUpdateHook UpdatePressed;

    private bool bShowProfiles = false;
    private bool bCustomProps = false;

    private AlfaStrArray boolProperties;

  }
}
