/*
 * Shows a modal Windows Forms dialog that edits a user profile object passed in by the caller,
 * along with a separate description string and a list of existing profile names used for duplicate
 * checks. The constructor builds the controls, fills the combo boxes from enums, the top-menu
 * guide project, the GUI scheme table and the view schemes, and then copies the profile's values
 * into them. The profile is written only when the dialog is closed with OK. OnClosing then calls
 * ComposeValues, which validates the input and writes the control values back into the same
 * profile instance, and keeps the dialog open if any step throws. Callers read the results through
 * Profile, Description and WorkflowTemplate.
 */
#region using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using BellaTra;

#endregion using directives

namespace AlfaDesign;

public class AlfaProfileDialog : Form
{
#region constructors

    /// <summary>
    /// Order matters here. The controls must exist before anything touches them, and the fields
    /// must be set before InitComboBoxes reads profile. FillControls runs last because its combo
    /// selections need the items that InitComboBoxes adds.
    /// </summary>
    public AlfaProfileDialog(AlfaStrArray profileNames, AlfaUserProfile userProfile, string description)
    {
        InitializeComponent();
        profile             = userProfile;
        this.profileNames   = profileNames;
        this.description    = description;

        // An empty Reference marks a profile that has not been stored yet, so the title says it is
        // new instead of showing a name.
        if (userProfile.Reference.IsEmpty)
            Text = "New User Profile";
        else
            Text = profile.Name;

        InitComboBoxes();
        FillControls();
    } //AlfaProfileDialog()

#endregion constructors

#region private properties

    /// <summary>
    /// Names of existing profiles; only IsNameConflicting reads them.
    /// </summary>
    private AlfaStrArray        profileNames;
    /// <summary>
    /// The instance edited in place and handed back unchanged in identity through Profile.
    /// </summary>
    private AlfaUserProfile     profile;
    /// <summary>
    /// Captured once at construction; every database lookup in the dialog goes through its Context.
    /// </summary>
    private AlfaModelSource     ms = AlfaRunTimeEnv.ModelSource;
    /// <summary>
    /// Kept apart from the profile; replaced by the edit box text only when OK succeeds.
    /// </summary>
    private string              description = "";

#endregion private properties

#region designer fields

    private IContainer      components;
    private Label           labName;
    private TextBox         edtName;
    private ComboBox        cmbType;
    private Label           labType;
    private Button          btnCancel;
    private Button          btnOK;
    private TabControl      tabControl;
    private TabPage         tabGeneral;
    private CheckBox        cbxAnonymous;
    private TextBox         edtDescription;
    private Label           labDescription;
    private ComboBox        cmbViewSchemes;
    private Label           labViewScheme;
    private ComboBox        cmbGuidePage;
    private Label           labGuidePage;
    private Label           labWorkflowTemplate;
    private ComboBox        cmbWorkflowTemplate;
    private CheckBox        cbxSelfAdministration;
    private TabPage         tabGuideViews;
    /// <summary>
    /// A checklist with one entry per guide start view; the checked entries become the profile's
    /// AllowedGuideViews.
    /// </summary>
    private CheckedListBox  labGuideViews;
    private Label           label1;
    private Label           label2;
    private ComboBox        cmbGuiScheme;
    private ComboBox        cmbDeviceType;
    private Label           label3;
    private CheckBox        cbxUseWaiAria;

#endregion designer fields

#region private methods

    private void FillControls()
    {
        labDescription  .Text = Tr.Translate("Description");
        labGuidePage    .Text = Tr.Translate("Guide Page");
        labName         .Text = Tr.Translate("Name");
        labType         .Text = Tr.Translate("Type");
        labViewScheme   .Text = Tr.Translate("View Scheme");
        cbxAnonymous    .Text = Tr.Translate("Use for Anonymous Users");

        edtName                 .Text = profile.Name;
        cmbType                 .SelectedItem = profile.Type.ToString();
        edtDescription          .Text = description;
        cbxAnonymous            .Checked = profile.Anonymous;
        cbxSelfAdministration   .Checked = profile.SelfAdmin;
        cbxUseWaiAria           .Checked = profile.UseAria;

        // Loads the Name column of workflow templates, limited to those whose StartBaseClass is
        // PROFILE_REQUEST.
        AlfaSql si_sql              = new("WorkflowTemplate", "Name", "Name");
        si_sql.Where                = "StartBaseClass = 'PROFILE_REQUEST'";
        AlfaDataSet _dataSet        = ms.Context.GetDataSet(si_sql);
        // The workflow stored under WORKFLOW for this profile's reference is read now but selected
        // only at the end, after the list has been filled.
        string wfReference          = ms.Context.GetStrValue(profile.Reference, "WORKFLOW");
        int _nameColumn = _dataSet.GetColIndex("Name");

        // The empty first entry lets a profile have no workflow template, which WorkflowTemplate
        // then reports as an empty string.
        cmbWorkflowTemplate.Items.Add(string.Empty);
        for (int i = 0; i < _dataSet.Count; i++)
        {
            string s = _dataSet[i].GetString(_nameColumn, true);
            cmbWorkflowTemplate.Items.Add(s);
        }

        // Start view names are gathered and sorted so the checklist is alphabetical; without a
        // top-menu project the list stays empty.
        AlfaStrArray guideViews     = new();
        GPProject project           = GPProject.GetProjectForTopMenu(AlfaRunTimeEnv.ModelSource);
        if (project != null)
        {
            for (int i = 0; i < project.StartViews.Count; i++)
                guideViews.Add(project.StartViews[i].Name);
        }
        guideViews.Sort();

        for (int i = 0; i < guideViews.Count; i++)
        {
            string name = guideViews[i];
            // Each view starts checked when the profile already allows it. For example, if
            // AllowedGuideViews holds "Orders", that entry appears ticked.
            labGuideViews.Items.Add(name, profile.AllowedGuideViews.Contains(name));
        }

        cmbWorkflowTemplate.SelectedItem = wfReference;
    } //FillControls()

    /// <summary>
    /// Fills the type, guide page, device type, GUI scheme and view scheme lists. The three middle
    /// blocks each catch and log their own failure, so a failing source leaves only that combo
    /// incomplete and the dialog still opens.
    /// </summary>
    private void InitComboBoxes()
    {
        string[] names = Enum.GetNames(typeof(UserProfileType));
        for (int i = 0; i < names.Length; i++)
            cmbType.Items.Add(names[i]);

        cmbType.SelectedItem = profile.Type.ToString();

        try
        {
            // The list is a blank entry followed by the start pages and then the start views, in
            // project order and unsorted.
            cmbGuidePage.Items.Add("");
            GPProject project = GPProject.GetProjectForTopMenu(AlfaRunTimeEnv.ModelSource);
            if (project != null)
            {
                for (int i = 0; i < project.StartPages.Count; i++)
                    cmbGuidePage.Items.Add(project.StartPages[i].Name);
                for (int i = 0; i < project.StartViews.Count; i++)
                    cmbGuidePage.Items.Add(project.StartViews[i].Name);

                cmbGuidePage.SelectedItem = profile.GuidePage.ToString();
            }
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e, false);
        }

        try
        {
            string[] typesNames = Enum.GetNames(typeof(AlfaUserProfile.ApplicableTypes));
            if (typesNames != null)
            {
                for (int i = 0; i < typesNames.Length; i++)
                {
                    // Each enum name is parsed back to its value and wrapped with translated
                    // display text. Every name adds exactly one item in order, so index i of the
                    // names is also index i of the items.
                    if (Enum.TryParse(typesNames[i], out AlfaUserProfile.ApplicableTypes type))
                    {
                        cmbDeviceType.Items.Add(new NamedTObject<AlfaUserProfile.ApplicableTypes>(AlfaUserProfile.GetApplicableTypeTranslation(typesNames[i]), type));
                        if (profile.ApplicableType.ToString() == typesNames[i])
                            cmbDeviceType.SelectedIndex = i;
                    }
                }
            }
            if (cmbDeviceType.SelectedIndex == -1)
                cmbDeviceType.SelectedItem = AlfaUserProfile.ApplicableTypes.All.ToString();
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e, false);
        }

        try
        {
            // The blank first entry stands for no GUI scheme and is selected when the profile has
            // none.
            cmbGuiScheme.Items.Add("");
            AlfaSql si_sql          = new("ALFA_GUIDEF", "NAME", "NAME");
            si_sql.Where            = "TYPE = 'GuiScheme'";
            AlfaDataSet _dataSet    = ms.Context.GetDataSet(si_sql);
            if (profile.GuiScheme == null)
                cmbGuiScheme.SelectedIndex = 0;

            if (_dataSet != null)
            {
                for (int i = 0; i < _dataSet.Count; i++)
                {
                    cmbGuiScheme.Items.Add(_dataSet.GetString(i, "NAME"));
                    // Schemes are matched by name, so a profile whose scheme name is missing from
                    // the table ends up with no selection.
                    if (profile.GuiScheme != null && profile.GuiScheme.ToString() == _dataSet.GetString(i, "NAME"))
                        cmbGuiScheme.SelectedItem = profile.GuiScheme.ToString();
                }
            }
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e, false);
        }

        cmbViewSchemes.Items.Add("");
        for (int i = 0; i<ms.ViewManager.ViewSchemes.Count; i++)
        {
            AlfaViewScheme vs = ms.ViewManager.ViewSchemes[i];
            // Developers see every view scheme; other users see only visible ones.
            if (ms.ExpandManager.IsDeveloper || vs.Visibility == Visibility.Visible)
                cmbViewSchemes.Items.Add(vs.Name);
        }
        cmbViewSchemes.SelectedItem = profile.ViewScheme;
    } //InitComboBoxes()

    /// <summary>
    /// Validates the controls and writes them into profile. Each failure switches to the General
    /// tab, focuses the offending control and throws a translated message for OnClosing to show.
    /// Steps run in order, so a throw after the name step leaves the earlier fields already
    /// written.
    /// </summary>
    private void ComposeValues()
    {
        if (edtName.Text == "")
        {
            tabControl.SelectedTab = tabGeneral;
            edtName.Focus();
            throw new Exception(Tr.Translate("The Name attribute must be defined."));
        }

        // The name is checked for duplicates before anything is written.
        if (IsNameConflicting())
        {
            tabControl.SelectedTab = tabGeneral;
            edtName.Focus();
            throw new Exception(Tr.Translate("A user profile with this name already exists."));
        }

        profile.Name = edtName.Text;

        try
        {
            // A missing selection throws inside the try and is reported as an incorrect type.
            profile.Type = (UserProfileType)Enum.Parse(typeof(UserProfileType), cmbType.SelectedItem.ToString());
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e, false);
            tabControl.SelectedTab = tabGeneral;
            cmbType.Focus();
            throw new Exception(Tr.Translate("The type selected for the user profile is incorrect."));
        }

        try
        {
            // The blank entry is a valid choice and is stored as an empty string; only a missing
            // selection fails.
            profile.GuidePage = cmbGuidePage.SelectedItem.ToString();
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e, false);
            tabControl.SelectedTab = tabGeneral;
            cmbGuidePage.Focus();
            throw new Exception(Tr.Translate("The guide page selected for the user profile is incorrect."));
        }

        try
        {
            // The name is stored first. If a scheme object with that name is found, the object is
            // assigned and the name is cleared, so only one of the two carries the choice. A blank
            // or missing selection clears GuiScheme.
            if(cmbGuiScheme.SelectedItem != null && !string.IsNullOrEmpty(cmbGuiScheme.SelectedItem.ToString()))
            {
                profile.GuiSchemeName = cmbGuiScheme.SelectedItem.ToString();
                AlfaGuiScheme res = ms.ViewManager.GuiSchemes.FindByName(profile.GuiSchemeName);
                if (res != null)
                {
                    profile.GuiScheme = res;
                    profile.GuiSchemeName = "";
                }
            }
            else
                profile.GuiScheme = null;
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e, false);
            tabControl.SelectedTab = tabGeneral;
            cmbGuiScheme.Focus();
            throw new Exception(Tr.Translate("The GUI Scheme selected for the user profile is incorrect."));
        }

        try
        {
            // Defaults to All, so a missing or unrecognised selection still leaves a defined
            // device type.
            profile.ApplicableType = AlfaUserProfile.ApplicableTypes.All;
            NamedTObject<AlfaUserProfile.ApplicableTypes> TypeItem = cmbDeviceType.SelectedItem as NamedTObject<AlfaUserProfile.ApplicableTypes>;
            if (TypeItem != null)
                profile.ApplicableType = TypeItem.Object;
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.Error, e.Message, e, false);
            tabControl.SelectedTab = tabGeneral;
            cmbDeviceType.Focus();
            throw new Exception(Tr.Translate("The Device Type selected for the user profile is incorrect."));
        }
        profile.Anonymous   = cbxAnonymous.Checked;
        description         = edtDescription.Text;
        // A missing selection is stored as an empty string rather than null.
        profile.ViewScheme  = (string)cmbViewSchemes.SelectedItem;
        if (profile.ViewScheme == null)
            profile.ViewScheme = "";

        // The list is rebuilt entirely from the checked items, so allowed views that are not in
        // the checklist are dropped.
        profile.AllowedGuideViews.Clear();
        for (int i = 0; i < labGuideViews.Items.Count; i++)
        {
            if (labGuideViews.GetItemChecked(i))
                profile.AllowedGuideViews.Add((string)labGuideViews.Items[i]);
        }

        profile.SelfAdmin = cbxSelfAdministration.Checked;
        profile.UseAria   = cbxUseWaiAria.Checked;
    } //ComposeValues()

    /// <summary>
    /// A name conflicts only when it is among the existing names and is not this profile's own
    /// name. For a stored profile, its own name is read from the database; for a new one, it is
    /// profile.Name. For example, a stored profile "Sales" kept as "Sales" passes, but renamed to
    /// an existing "Admin" it conflicts.
    /// </summary>
    private bool IsNameConflicting()
    {
        bool answer = false;

        string s = edtName.Text;
        if (profileNames.Contains(s))
        {
            if (!profile.Reference.IsEmpty)
            {
                if (ms.Context.GetStrValue(profile.Reference, "NAME") != s)
                    answer = true;
            }
            else if (profile.Name != s)
                answer = true;
        } //if (profileNames.Contains(s))

        return answer;
    } //IsNameConflicting()

    private void InitializeComponent()
    {
        labName                 = new Label();
        edtName                 = new TextBox();
        cmbType                 = new ComboBox();
        labType                 = new Label();
        btnCancel               = new Button();
        btnOK                   = new Button();
        tabControl              = new TabControl();
        tabGeneral              = new TabPage();
        labWorkflowTemplate     = new Label();
        cmbWorkflowTemplate     = new ComboBox();
        cmbGuidePage            = new ComboBox();
        labGuidePage            = new Label();
        labViewScheme           = new Label();
        cmbViewSchemes          = new ComboBox();
        cbxSelfAdministration   = new CheckBox();
        cbxAnonymous            = new CheckBox();
        edtDescription          = new TextBox();
        labDescription          = new Label();
        tabGuideViews           = new TabPage();
        label1                  = new Label();
        labGuideViews           = new CheckedListBox();
        label2                  = new Label();
        cmbGuiScheme            = new ComboBox();
        cmbDeviceType           = new ComboBox();
        label3                  = new Label();
        cbxUseWaiAria           = new CheckBox();
        tabControl.SuspendLayout();
        tabGeneral.SuspendLayout();
        tabGuideViews.SuspendLayout();
        SuspendLayout();
        // 
        // labName
        // 
        labName.AutoSize = true;
        labName.Location = new Point(11, 9);
        labName.Name = "labName";
        labName.Size = new Size(34, 13);
        labName.TabIndex = 0;
        labName.Text = "Name";
        // 
        // edtName
        // 
        edtName.BackColor = Color.FromArgb(251, 193, 117);
        edtName.Location = new Point(14, 25);
        edtName.Name = "edtName";
        edtName.Size = new Size(387, 20);
        edtName.TabIndex = 1;
        // 
        // cmbType
        // 
        cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbType.FormattingEnabled = true;
        cmbType.Location = new Point(14, 67);
        cmbType.Name = "cmbType";
        cmbType.Size = new Size(192, 21);
        cmbType.TabIndex = 3;
        // 
        // labType
        // 
        labType.AutoSize = true;
        labType.Location = new Point(11, 51);
        labType.Name = "labType";
        labType.Size = new Size(31, 13);
        labType.TabIndex = 2;
        labType.Text = "Type";
        // 
        // btnCancel
        // 
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.FlatStyle = FlatStyle.Flat;
        btnCancel.Location = new Point(329, 452);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(74, 23);
        btnCancel.TabIndex = 20;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = true;
        // 
        // btnOK
        // 
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.DialogResult = DialogResult.OK;
        btnOK.FlatStyle = FlatStyle.Flat;
        btnOK.Location = new Point(248, 452);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(74, 23);
        btnOK.TabIndex = 21;
        btnOK.Text = "OK";
        btnOK.UseVisualStyleBackColor = true;
        // 
        // tabControl
        // 
        tabControl.Controls.Add(tabGeneral);
        tabControl.Controls.Add(tabGuideViews);
        tabControl.Location = new Point(-2, 0);
        tabControl.Name = "tabControl";
        tabControl.SelectedIndex = 0;
        tabControl.Size = new Size(416, 436);
        tabControl.TabIndex = 8;
        // 
        // tabGeneral
        // 
        tabGeneral.Controls.Add(cbxUseWaiAria);
        tabGeneral.Controls.Add(label2);
        tabGeneral.Controls.Add(cmbGuiScheme);
        tabGeneral.Controls.Add(cmbDeviceType);
        tabGeneral.Controls.Add(label3);
        tabGeneral.Controls.Add(labWorkflowTemplate);
        tabGeneral.Controls.Add(cmbWorkflowTemplate);
        tabGeneral.Controls.Add(cmbGuidePage);
        tabGeneral.Controls.Add(labGuidePage);
        tabGeneral.Controls.Add(labViewScheme);
        tabGeneral.Controls.Add(cmbViewSchemes);
        tabGeneral.Controls.Add(cbxSelfAdministration);
        tabGeneral.Controls.Add(cbxAnonymous);
        tabGeneral.Controls.Add(edtDescription);
        tabGeneral.Controls.Add(labDescription);
        tabGeneral.Controls.Add(cmbType);
        tabGeneral.Controls.Add(labType);
        tabGeneral.Controls.Add(edtName);
        tabGeneral.Controls.Add(labName);
        tabGeneral.Location = new Point(4, 22);
        tabGeneral.Name = "tabGeneral";
        tabGeneral.Padding = new Padding(3);
        tabGeneral.Size = new Size(408, 410);
        tabGeneral.TabIndex = 0;
        tabGeneral.Text = "General";
        tabGeneral.UseVisualStyleBackColor = true;
        // 
        // labWorkflowTemplate
        // 
        labWorkflowTemplate.AutoSize = true;
        labWorkflowTemplate.Location = new Point(209, 91);
        labWorkflowTemplate.Name = "labWorkflowTemplate";
        labWorkflowTemplate.Size = new Size(99, 13);
        labWorkflowTemplate.TabIndex = 11;
        labWorkflowTemplate.Text = "Workflow Template";
        // 
        // cmbWorkflowTemplate
        // 
        cmbWorkflowTemplate.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbWorkflowTemplate.FormattingEnabled = true;
        cmbWorkflowTemplate.Location = new Point(212, 107);
        cmbWorkflowTemplate.Name = "cmbWorkflowTemplate";
        cmbWorkflowTemplate.Size = new Size(189, 21);
        cmbWorkflowTemplate.TabIndex = 8;
        // 
        // cmbGuidePage
        // 
        cmbGuidePage.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbGuidePage.FormattingEnabled = true;
        cmbGuidePage.Location = new Point(14, 107);
        cmbGuidePage.Name = "cmbGuidePage";
        cmbGuidePage.Size = new Size(192, 21);
        cmbGuidePage.TabIndex = 7;
        // 
        // labGuidePage
        // 
        labGuidePage.AutoSize = true;
        labGuidePage.Location = new Point(11, 91);
        labGuidePage.Name = "labGuidePage";
        labGuidePage.Size = new Size(61, 13);
        labGuidePage.TabIndex = 6;
        labGuidePage.Text = "Guide Page";
        // 
        // labViewScheme
        // 
        labViewScheme.AutoSize = true;
        labViewScheme.Location = new Point(209, 51);
        labViewScheme.Name = "labViewScheme";
        labViewScheme.Size = new Size(69, 13);
        labViewScheme.TabIndex = 4;
        labViewScheme.Text = "View Scheme";
        // 
        // cmbViewSchemes
        // 
        cmbViewSchemes.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbViewSchemes.FormattingEnabled = true;
        cmbViewSchemes.Location = new Point(212, 67);
        cmbViewSchemes.Name = "cmbViewSchemes";
        cmbViewSchemes.Size = new Size(189, 21);
        cmbViewSchemes.TabIndex = 5;
        // 
        // cbxSelfAdministration
        // 
        cbxSelfAdministration.AutoSize = true;
        cbxSelfAdministration.Location = new Point(14, 365);
        cbxSelfAdministration.Name = "cbxSelfAdministration";
        cbxSelfAdministration.Size = new Size(115, 17);
        cbxSelfAdministration.TabIndex = 10;
        cbxSelfAdministration.Text = "Self-Administration";
        cbxSelfAdministration.UseVisualStyleBackColor = true;
        // 
        // cbxAnonymous
        // 
        cbxAnonymous.AutoSize = true;
        cbxAnonymous.Location = new Point(14, 342);
        cbxAnonymous.Name = "cbxAnonymous";
        cbxAnonymous.Size = new Size(150, 17);
        cbxAnonymous.TabIndex = 10;
        cbxAnonymous.Text = "Use for Anonymous Users";
        cbxAnonymous.UseVisualStyleBackColor = true;
        // 
        // edtDescription
        // 
        edtDescription.Location = new Point(14, 196);
        edtDescription.Multiline = true;
        edtDescription.Name = "edtDescription";
        edtDescription.ScrollBars = ScrollBars.Vertical;
        edtDescription.Size = new Size(387, 140);
        edtDescription.TabIndex = 9;
        // 
        // labDescription
        // 
        labDescription.AutoSize = true;
        labDescription.Location = new Point(14, 180);
        labDescription.Name = "labDescription";
        labDescription.Size = new Size(60, 13);
        labDescription.TabIndex = 8;
        labDescription.Text = "Description";
        // 
        // tabGuideViews
        // 
        tabGuideViews.Controls.Add(label1);
        tabGuideViews.Controls.Add(labGuideViews);
        tabGuideViews.Location = new Point(4, 22);
        tabGuideViews.Name = "tabGuideViews";
        tabGuideViews.Padding = new Padding(3);
        tabGuideViews.Size = new Size(408, 410);
        tabGuideViews.TabIndex = 1;
        tabGuideViews.Text = "Other";
        tabGuideViews.UseVisualStyleBackColor = true;
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(16, 32);
        label1.Name = "label1";
        label1.Size = new Size(104, 13);
        label1.TabIndex = 69;
        label1.Text = "Allowed Guide Views";
        // 
        // labGuideViews
        // 
        labGuideViews.CheckOnClick = true;
        labGuideViews.FormattingEnabled = true;
        labGuideViews.Location = new Point(19, 48);
        labGuideViews.Name = "labGuideViews";
        labGuideViews.Size = new Size(368, 319);
        labGuideViews.TabIndex = 68;
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(209, 135);
        label2.Name = "label2";
        label2.Size = new Size(65, 13);
        label2.TabIndex = 15;
        label2.Text = "GUI Scheme";
        // 
        // cmbGuiScheme
        // 
        cmbGuiScheme.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbGuiScheme.FormattingEnabled = true;
        cmbGuiScheme.Location = new Point(212, 151);
        cmbGuiScheme.Name = "cmbGuiScheme";
        cmbGuiScheme.Size = new Size(189, 21);
        cmbGuiScheme.TabIndex = 14;
        // 
        // cmbDeviceType
        // 
        cmbDeviceType.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbDeviceType.FormattingEnabled = true;
        cmbDeviceType.Location = new Point(14, 151);
        cmbDeviceType.Name = "cmbDeviceType";
        cmbDeviceType.Size = new Size(192, 21);
        cmbDeviceType.TabIndex = 13;
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new Point(11, 135);
        label3.Name = "label3";
        label3.Size = new Size(66, 13);
        label3.TabIndex = 12;
        label3.Text = "Device Type";
        // 
        // cbxUseWaiAria
        // 
        cbxUseWaiAria.AutoSize = true;
        cbxUseWaiAria.Location = new Point(14, 387);
        cbxUseWaiAria.Name = "cbxUseWaiAria";
        cbxUseWaiAria.Size = new Size(97, 17);
        cbxUseWaiAria.TabIndex = 16;
        cbxUseWaiAria.Text = "Use WAI-ARIA";
        cbxUseWaiAria.UseVisualStyleBackColor = true;
        // 
        // AlfaProfileDialog
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(416, 487);
        Controls.Add(btnOK);
        Controls.Add(btnCancel);
        Controls.Add(tabControl);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Name = "AlfaProfileDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "AlfaAdminProfileDlg";
        tabControl.ResumeLayout(false);
        tabGeneral.ResumeLayout(false);
        tabGeneral.PerformLayout();
        tabGuideViews.ResumeLayout(false);
        tabGuideViews.PerformLayout();
        ResumeLayout(false);
    } //InitializeComponent()

#endregion private methods

#region overrides

    /// <summary>
    /// Only OK triggers validation. A failure cancels the close and shows the error, so the user
    /// can correct the entries. Cancel or the close box skips ComposeValues and leaves the profile
    /// untouched.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        if(DialogResult == DialogResult.OK)
        {
            try
            {
                ComposeValues();
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                AlfaGui.ShowError(this, ex);
            }
        } //if (this.DialogResult == DialogResult.OK)

        base.OnClosing(e);
    } //OnClosing()

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    } //Dispose()

#endregion overrides

#region public properties

    /// <summary>
    /// The same instance passed to the constructor, updated in place after a successful OK.
    /// </summary>
    public AlfaUserProfile Profile
    { get { return profile; } }

    /// <summary>
    /// The constructor's description unless an OK close succeeded, in which case it holds the edit
    /// box text.
    /// </summary>
    public string Description
    { get { return description; } }

    /// <summary>
    /// The text of the selected template; the blank entry yields an empty string.
    /// </summary>
    public string WorkflowTemplate
    { get { return cmbWorkflowTemplate.SelectedItem.ToString(); } }

#endregion public properties
} //AlfaProfileDialog
