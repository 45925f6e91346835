/*
 * Sets layout, defaults and event handlers for the dialog's logging, tracking, REST API and email
 * settings controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalraNo
{
  public partial class AlfaAdminAliasDialog : Form
  {
    private void InitializeComponentPart4()
    {
      //
      // tabLogging
      // 
      tabLogging.UseVisualStyleBackColor = true;      
      //
      // grpWindowsEvents
      // 
      grpWindowsEvents.Controls.Add(label34);
      grpWindowsEvents.Controls.Add(edtLoggingEventId);
      grpWindowsEvents.Controls.Add(label31);
      grpWindowsEvents.Controls.Add(edtLoggingSourceName);
      grpWindowsEvents.Location = new Point(23, 67);
      grpWindowsEvents.Margin = new Padding(6, 5, 6, 5);
      grpWindowsEvents.Name = "grpWindowsEvents";
      grpWindowsEvents.Padding = new Padding(6, 5, 6, 5);
      grpWindowsEvents.Size = new Size(1131, 122);
      grpWindowsEvents.TabIndex = 141;
      grpWindowsEvents.TabStop = false;
      grpWindowsEvents.Text = "Windows Event Logging (Log-in/-out)";
      // 
      // label34
      // 
      label34.AutoSize = true;
      label34.Location = new Point(533, 28);
      label34.Margin = new Padding(6, 0, 6, 0);
      label34.Name = "label34";
      label34.Size = new Size(119, 25);
      label34.TabIndex = 106;
      label34.Text = "Event Base ID";
      // 
      // edtLoggingEventId
      // 
      edtLoggingEventId.BackColor = SystemColors.Window;
      edtLoggingEventId.Location = new Point(537, 60);
      edtLoggingEventId.Margin = new Padding(6, 5, 6, 5);
      edtLoggingEventId.Maximum = new decimal(new int[] { 65500, 0, 0, 0 });
      edtLoggingEventId.Name = "edtLoggingEventId";
      edtLoggingEventId.Size = new Size(491, 31);
      edtLoggingEventId.TabIndex = 105;
      // 
      // label31
      // 
      label31.AutoSize = true;
      label31.Location = new Point(10, 30);
      label31.Margin = new Padding(6, 0, 6, 0);
      label31.Name = "label31";
      label31.Size = new Size(166, 25);
      label31.TabIndex = 104;
      label31.Text = "Event Source Name";
      // 
      // edtLoggingSourceName
      // 
      edtLoggingSourceName.BackColor = SystemColors.Window;
      edtLoggingSourceName.Location = new Point(14, 62);
      edtLoggingSourceName.Margin = new Padding(6, 5, 6, 5);
      edtLoggingSourceName.Name = "edtLoggingSourceName";
      edtLoggingSourceName.Size = new Size(490, 31);
      edtLoggingSourceName.TabIndex = 103;
      // 
      // grpBoxFileLogging
      // 
      grpBoxFileLogging.Controls.Add(cmbLogSuffix);
      grpBoxFileLogging.Controls.Add(edtLogMaxTime);
      grpBoxFileLogging.Controls.Add(label47);
      grpBoxFileLogging.Controls.Add(label46);
      grpBoxFileLogging.Controls.Add(edtLogMaxSize);
      grpBoxFileLogging.Controls.Add(label45);
      grpBoxFileLogging.Controls.Add(lblLogFilePath);
      grpBoxFileLogging.Controls.Add(edtLogFile);
      grpBoxFileLogging.Controls.Add(btnTraceFileName);
      grpBoxFileLogging.Location = new Point(23, 203);
      grpBoxFileLogging.Margin = new Padding(6, 5, 6, 5);
      grpBoxFileLogging.Name = "grpBoxFileLogging";
      grpBoxFileLogging.Padding = new Padding(6, 5, 6, 5);
      grpBoxFileLogging.Size = new Size(1130, 222);
      grpBoxFileLogging.TabIndex = 140;
      grpBoxFileLogging.TabStop = false;
      grpBoxFileLogging.Text = "File Logging";
      // 
      // cmbLogSuffix
      // 
      cmbLogSuffix.DropDownStyle = ComboBoxStyle.DropDownList;
      cmbLogSuffix.FormattingEnabled = true;
      cmbLogSuffix.Items.AddRange(new object[] { "", "GUID", "Timestamp" });
      cmbLogSuffix.Location = new Point(357, 155);
      cmbLogSuffix.Margin = new Padding(6, 5, 6, 5);
      cmbLogSuffix.Name = "cmbLogSuffix";
      cmbLogSuffix.Size = new Size(318, 33);
      cmbLogSuffix.TabIndex = 142;
      // 
      // edtLogMaxTime
      // 
      edtLogMaxTime.AcceptsTab = true;
      edtLogMaxTime.BackColor = SystemColors.Window;
      edtLogMaxTime.Location = new Point(770, 155);
      edtLogMaxTime.Margin = new Padding(6, 5, 6, 5);
      edtLogMaxTime.Name = "edtLogMaxTime";
      edtLogMaxTime.Size = new Size(251, 31);
      edtLogMaxTime.TabIndex = 141;
      edtLogMaxTime.Text = "24";
      edtLogMaxTime.TextChanged += LogMaxTime_TextChanged;
      // 
      // label47
      // 
      label47.AutoSize = true;
      label47.Location = new Point(767, 117);
      label47.Margin = new Padding(6, 0, 6, 0);
      label47.Name = "label47";
      label47.Size = new Size(258, 25);
      label47.TabIndex = 140;
      label47.Text = "Log Rotation Max Time (Hours)";
      // 
      // label46
      // 
      label46.AutoSize = true;
      label46.Location = new Point(351, 117);
      label46.Margin = new Padding(6, 0, 6, 0);
      label46.Name = "label46";
      label46.Size = new Size(246, 25);
      label46.TabIndex = 139;
      label46.Text = "Log Rotation File Name Suffix";
      // 
      // edtLogMaxSize
      // 
      edtLogMaxSize.BackColor = SystemColors.Window;
      edtLogMaxSize.Location = new Point(13, 155);
      edtLogMaxSize.Margin = new Padding(6, 5, 6, 5);
      edtLogMaxSize.Name = "edtLogMaxSize";
      edtLogMaxSize.Size = new Size(238, 31);
      edtLogMaxSize.TabIndex = 138;
      edtLogMaxSize.Text = "50";
      edtLogMaxSize.TextChanged += LogMaxSize_TextChanged;
      // 
      // label45
      // 
      label45.AutoSize = true;
      label45.Location = new Point(9, 117);
      label45.Margin = new Padding(6, 0, 6, 0);
      label45.Name = "label45";
      label45.Size = new Size(237, 25);
      label45.TabIndex = 137;
      label45.Text = "Log File Max Part Size MByte";
      // 
      // lblLogFilePath
      // 
      lblLogFilePath.AutoSize = true;
      lblLogFilePath.Location = new Point(10, 30);
      lblLogFilePath.Margin = new Padding(6, 0, 6, 0);
      lblLogFilePath.Name = "lblLogFilePath";
      lblLogFilePath.Size = new Size(150, 25);
      lblLogFilePath.TabIndex = 136;
      lblLogFilePath.Text = "Log File Directory";
      // 
      // edtLogFile
      // 
      edtLogFile.BackColor = SystemColors.Window;
      edtLogFile.Location = new Point(14, 62);
      edtLogFile.Margin = new Padding(6, 5, 6, 5);
      edtLogFile.Name = "edtLogFile";
      edtLogFile.Size = new Size(1007, 31);
      edtLogFile.TabIndex = 133;
      // 
      // btnTraceFileName
      // 
      btnTraceFileName.Location = new Point(1054, 55);
      btnTraceFileName.Margin = new Padding(6, 5, 6, 5);
      btnTraceFileName.Name = "btnTraceFileName";
      btnTraceFileName.Size = new Size(66, 45);
      btnTraceFileName.TabIndex = 135;
      btnTraceFileName.Text = "...";
      btnTraceFileName.UseVisualStyleBackColor = true;
      btnTraceFileName.Click += OnSelectLogFile;
      //
      // grpBoxSeqLogging
      // 
      grpBoxSeqLogging.Controls.Add(lblExternalLogSelector);
      grpBoxSeqLogging.Controls.Add(cmbExternalLogType);
      grpBoxSeqLogging.Controls.Add(label40);
      grpBoxSeqLogging.Controls.Add(cmbRunningEnv);
      grpBoxSeqLogging.Controls.Add(lblSeqServerUrl);
      grpBoxSeqLogging.Controls.Add(edtSeqServerUrl);
      grpBoxSeqLogging.Controls.Add(label41);
      grpBoxSeqLogging.Controls.Add(edtSeqAccessKey);
      grpBoxSeqLogging.Location = new Point(23, 437);
      grpBoxSeqLogging.Margin = new Padding(6, 5, 6, 5);
      grpBoxSeqLogging.Name = "grpBoxSeqLogging";
      grpBoxSeqLogging.Padding = new Padding(6, 5, 6, 5);
      grpBoxSeqLogging.Size = new Size(1130, 242);
      grpBoxSeqLogging.TabIndex = 139;
      grpBoxSeqLogging.TabStop = false;
      grpBoxSeqLogging.Text = "External Logging";
      //
      // lblExternalLogSelector
      // 
      lblExternalLogSelector.AutoSize = true;
      lblExternalLogSelector.Location = new Point(11, 40);
      lblExternalLogSelector.Margin = new Padding(6, 0, 6, 0);
      lblExternalLogSelector.Name = "lblExternalLogSelector";
      lblExternalLogSelector.Size = new Size(103, 25);
      lblExternalLogSelector.TabIndex = 7;
      lblExternalLogSelector.Text = "Server Type";
      // 
      // cmbExternalLogType
      // 
      cmbExternalLogType.DropDownStyle = ComboBoxStyle.DropDownList;
      cmbExternalLogType.FormattingEnabled = true;
      cmbExternalLogType.Items.AddRange(new object[] { "", "Seq" });
      cmbExternalLogType.Location = new Point(17, 72);
      cmbExternalLogType.Margin = new Padding(6, 5, 6, 5);
      cmbExternalLogType.Name = "cmbExternalLogType";
      cmbExternalLogType.Size = new Size(367, 33);
      cmbExternalLogType.TabIndex = 6;
      cmbExternalLogType.SelectedIndexChanged += cmbExternalLogType_SelectedIndexChanged;
      // 
      // label40
      // 
      label40.AutoSize = true;
      label40.ForeColor = SystemColors.WindowText;
      label40.Location = new Point(10, 150);
      label40.Margin = new Padding(6, 0, 6, 0);
      label40.Name = "label40";
      label40.Size = new Size(98, 25);
      label40.TabIndex = 2;
      label40.Text = "Access Key";
      // 
      // cmbRunningEnv
      // 
      cmbRunningEnv.FormattingEnabled = true;
      cmbRunningEnv.Items.AddRange(new object[] { "", "Development", "Validation", "Production" });
      cmbRunningEnv.Location = new Point(617, 180);
      cmbRunningEnv.Margin = new Padding(6, 5, 6, 5);
      cmbRunningEnv.Name = "cmbRunningEnv";
      cmbRunningEnv.Size = new Size(491, 33);
      cmbRunningEnv.TabIndex = 5;
      cmbRunningEnv.Text = "Development";
      // 
      // lblSeqServerUrl
      // 
      lblSeqServerUrl.AutoSize = true;
      lblSeqServerUrl.ForeColor = SystemColors.WindowText;
      lblSeqServerUrl.Location = new Point(613, 42);
      lblSeqServerUrl.Margin = new Padding(6, 0, 6, 0);
      lblSeqServerUrl.Name = "lblSeqServerUrl";
      lblSeqServerUrl.Size = new Size(88, 25);
      lblSeqServerUrl.TabIndex = 0;
      lblSeqServerUrl.Text = "Server Url";
      // 
      // edtSeqServerUrl
      // 
      edtSeqServerUrl.Location = new Point(617, 72);
      edtSeqServerUrl.Margin = new Padding(6, 5, 6, 5);
      edtSeqServerUrl.Name = "edtSeqServerUrl";
      edtSeqServerUrl.Size = new Size(490, 31);
      edtSeqServerUrl.TabIndex = 1;
      // 
      // label41
      // 
      label41.AutoSize = true;
      label41.ForeColor = SystemColors.WindowText;
      label41.Location = new Point(614, 150);
      label41.Margin = new Padding(6, 0, 6, 0);
      label41.Name = "label41";
      label41.Size = new Size(112, 25);
      label41.TabIndex = 4;
      label41.Text = "Environment";
      // 
      // edtSeqAccessKey
      // 
      edtSeqAccessKey.Location = new Point(13, 180);
      edtSeqAccessKey.Margin = new Padding(6, 5, 6, 5);
      edtSeqAccessKey.Name = "edtSeqAccessKey";
      edtSeqAccessKey.Size = new Size(491, 31);
      edtSeqAccessKey.TabIndex = 3;
      // 
      // cbxActivateLogging
      // 
      cbxActivateLogging.AutoSize = true;
      cbxActivateLogging.Location = new Point(50, 20);
      cbxActivateLogging.Margin = new Padding(6, 5, 6, 5);
      cbxActivateLogging.Name = "cbxActivateLogging";
      cbxActivateLogging.Size = new Size(172, 29);
      cbxActivateLogging.TabIndex = 105;
      cbxActivateLogging.Text = "Activate Logging";
      cbxActivateLogging.UseVisualStyleBackColor = true;
      cbxActivateLogging.CheckedChanged += OneActivateLoggingChanged;
      
      // 
      // tabLoggingDetails
      // 
      tabLoggingDetails.Location = new Point(4, 34);
      tabLoggingDetails.Margin = new Padding(6, 5, 6, 5);
      tabLoggingDetails.Name = "tabLoggingDetails";
      tabLoggingDetails.Padding = new Padding(6, 5, 6, 5);
      tabLoggingDetails.Size = new Size(1198, 687);
      tabLoggingDetails.TabIndex = 5;
      tabLoggingDetails.Text = "Logging Details";
      tabLoggingDetails.UseVisualStyleBackColor = true;
      // 
      // tabTracking
      // 
      tabTracking.AutoScroll = true;
      tabTracking.Controls.Add(cbxPresTrackUserID);
      tabTracking.Controls.Add(cbxArchiveRestorePresUsage);
      tabTracking.Controls.Add(cmbPresUsageTrack);
      tabTracking.Controls.Add(label38);
      tabTracking.Controls.Add(txtTrackPresUsageConn);
      tabTracking.Controls.Add(edtTrackUsageDir);
      tabTracking.Controls.Add(label37);
      tabTracking.Controls.Add(btnTrackUsageDir);
      tabTracking.Controls.Add(label1);
      tabTracking.Controls.Add(cbxTrackUsage);
      tabTracking.Location = new Point(4, 34);
      tabTracking.Margin = new Padding(6, 5, 6, 5);
      tabTracking.Name = "tabTracking";
      tabTracking.Padding = new Padding(6, 5, 6, 5);
      tabTracking.Size = new Size(1198, 687);
      tabTracking.TabIndex = 3;
      tabTracking.Text = "Tracking";
      tabTracking.UseVisualStyleBackColor = true;
      // 
      // cbxPresTrackUserID
      // 
      cbxPresTrackUserID.AutoSize = true;
      cbxPresTrackUserID.Location = new Point(433, 312);
      cbxPresTrackUserID.Margin = new Padding(6, 5, 6, 5);
      cbxPresTrackUserID.Name = "cbxPresTrackUserID";
      cbxPresTrackUserID.Size = new Size(140, 29);
      cbxPresTrackUserID.TabIndex = 136;
      cbxPresTrackUserID.Text = "Track User ID";
      cbxPresTrackUserID.UseVisualStyleBackColor = true;
      // 
      // cbxArchiveRestorePresUsage
      // 
      cbxArchiveRestorePresUsage.AutoSize = true;
      cbxArchiveRestorePresUsage.Location = new Point(37, 470);
      cbxArchiveRestorePresUsage.Margin = new Padding(6, 5, 6, 5);
      cbxArchiveRestorePresUsage.Name = "cbxArchiveRestorePresUsage";
      cbxArchiveRestorePresUsage.Size = new Size(388, 29);
      cbxArchiveRestorePresUsage.TabIndex = 134;
      cbxArchiveRestorePresUsage.Text = "Archive/Restore Presentation Usage Tracking";
      cbxArchiveRestorePresUsage.UseVisualStyleBackColor = true;
      // 
      // cmbPresUsageTrack
      // 
      cmbPresUsageTrack.DropDownStyle = ComboBoxStyle.DropDownList;
      cmbPresUsageTrack.FormattingEnabled = true;
      cmbPresUsageTrack.Location = new Point(37, 303);
      cmbPresUsageTrack.Margin = new Padding(6, 5, 6, 5);
      cmbPresUsageTrack.Name = "cmbPresUsageTrack";
      cmbPresUsageTrack.Size = new Size(367, 33);
      cmbPresUsageTrack.TabIndex = 133;
      cmbPresUsageTrack.SelectedIndexChanged += OnChangeTrackPresUsage;
      // 
      // label38
      // 
      label38.AutoSize = true;
      label38.Location = new Point(33, 372);
      label38.Margin = new Padding(6, 0, 6, 0);
      label38.Name = "label38";
      label38.Size = new Size(320, 25);
      label38.TabIndex = 132;
      label38.Text = "Briritor REST Service Connection Name";
      // 
      // txtTrackPresUsageConn
      // 
      txtTrackPresUsageConn.Location = new Point(37, 403);
      txtTrackPresUsageConn.Margin = new Padding(6, 5, 6, 5);
      txtTrackPresUsageConn.Name = "txtTrackPresUsageConn";
      txtTrackPresUsageConn.Size = new Size(781, 31);
      txtTrackPresUsageConn.TabIndex = 131;
      // 
      // edtTrackUsageDir
      // 
      edtTrackUsageDir.Location = new Point(37, 150);
      edtTrackUsageDir.Margin = new Padding(6, 5, 6, 5);
      edtTrackUsageDir.Name = "edtTrackUsageDir";
      edtTrackUsageDir.Size = new Size(781, 31);
      edtTrackUsageDir.TabIndex = 101;
      // 
      // label37
      // 
      label37.AutoSize = true;
      label37.Location = new Point(31, 272);
      label37.Margin = new Padding(6, 0, 6, 0);
      label37.Name = "label37";
      label37.Size = new Size(208, 25);
      label37.TabIndex = 130;
      label37.Text = "Track Presentation Usage";
      // 
      // btnTrackUsageDir
      // 
      btnTrackUsageDir.Location = new Point(831, 147);
      btnTrackUsageDir.Margin = new Padding(6, 5, 6, 5);
      btnTrackUsageDir.Name = "btnTrackUsageDir";
      btnTrackUsageDir.Size = new Size(69, 40);
      btnTrackUsageDir.TabIndex = 103;
      btnTrackUsageDir.Text = "...";
      btnTrackUsageDir.UseVisualStyleBackColor = true;
      btnTrackUsageDir.Click += btnTrackUsageDir_Click;
      // 
      // label1
      // 
      label1.AutoSize = true;
      label1.Location = new Point(33, 120);
      label1.Margin = new Padding(6, 0, 6, 0);
      label1.Name = "label1";
      label1.Size = new Size(182, 25);
      label1.TabIndex = 102;
      label1.Text = "Track Usage Directory";
      // 
      // cbxTrackUsage
      // 
      cbxTrackUsage.AutoSize = true;
      cbxTrackUsage.Location = new Point(37, 58);
      cbxTrackUsage.Margin = new Padding(6, 5, 6, 5);
      cbxTrackUsage.Name = "cbxTrackUsage";
      cbxTrackUsage.Size = new Size(131, 29);
      cbxTrackUsage.TabIndex = 100;
      cbxTrackUsage.Text = "Track Usage";
      cbxTrackUsage.UseVisualStyleBackColor = true;
      // 
      // tabPage5
      // 
      tabPage5.AutoScroll = true;
      tabPage5.Controls.Add(label36);
      tabPage5.Controls.Add(labAPIAccess);
      tabPage5.Controls.Add(chkRestApiV2Enabled);
      tabPage5.Location = new Point(4, 34);
      tabPage5.Margin = new Padding(6, 5, 6, 5);
      tabPage5.Name = "tabPage5";
      tabPage5.Padding = new Padding(6, 5, 6, 5);
      tabPage5.Size = new Size(1198, 687);
      tabPage5.TabIndex = 4;
      tabPage5.Text = "REST API";
      tabPage5.UseVisualStyleBackColor = true;
      // 
      // label36
      // 
      label36.AutoSize = true;
      label36.Location = new Point(37, 70);
      label36.Margin = new Padding(6, 0, 6, 0);
      label36.Name = "label36";
      label36.Size = new Size(166, 25);
      label36.TabIndex = 110;
      label36.Text = "API Access Options";
      // 
      // labAPIAccess
      // 
      labAPIAccess.CheckOnClick = true;
      labAPIAccess.FormattingEnabled = true;
      labAPIAccess.Location = new Point(43, 113);
      labAPIAccess.Margin = new Padding(6, 5, 6, 5);
      labAPIAccess.Name = "labAPIAccess";
      labAPIAccess.Size = new Size(611, 368);
      labAPIAccess.TabIndex = 109;
      // 
      // chkRestApiV2Enabled
      // 
      chkRestApiV2Enabled.AutoSize = true;
      chkRestApiV2Enabled.Location = new Point(743, 113);
      chkRestApiV2Enabled.Margin = new Padding(6, 5, 6, 5);
      chkRestApiV2Enabled.Name = "chkRestApiV2Enabled";
      chkRestApiV2Enabled.Size = new Size(190, 29);
      chkRestApiV2Enabled.TabIndex = 108;
      chkRestApiV2Enabled.Text = "Enable REST API v2";
      chkRestApiV2Enabled.UseVisualStyleBackColor = true;
      // 
      // tabEmailSettings
      // 
      tabEmailSettings.AutoScroll = true;
      tabEmailSettings.Controls.Add(tabControl3);
      tabEmailSettings.Controls.Add(cmbEmailMode);
      tabEmailSettings.Controls.Add(labelEmailMode);
      tabEmailSettings.Controls.Add(edtServerSettingsFailoverMailAccount);
      tabEmailSettings.Controls.Add(edtServerSettingsTestMailAccount);
      tabEmailSettings.Controls.Add(edtServerSettingsSystemMailAccount);
      tabEmailSettings.Controls.Add(label11);
      tabEmailSettings.Controls.Add(label2);
      tabEmailSettings.Controls.Add(labSystemMailAccount);
      tabEmailSettings.Controls.Add(txtEmailServerTime);
      tabEmailSettings.Controls.Add(label53);
      tabEmailSettings.Controls.Add(txtMailsPerMinute);
      tabEmailSettings.Controls.Add(edtOverviewSendEMailTimeout);
      tabEmailSettings.Controls.Add(label33);
      tabEmailSettings.Controls.Add(label10);
      tabEmailSettings.Location = new Point(4, 34);
      tabEmailSettings.Name = "tabEmailSettings";
      tabEmailSettings.Padding = new Padding(3);
      tabEmailSettings.Size = new Size(1198, 687);
      tabEmailSettings.TabIndex = 6;
      tabEmailSettings.Text = "Email Settings";
      tabEmailSettings.UseVisualStyleBackColor = true;
      // 
      // tabControl3
      // 
      tabControl3.Controls.Add(tabPageSMTP);
      tabControl3.Controls.Add(tabPageAzure);
      tabControl3.Location = new Point(587, 5);
      tabControl3.Margin = new Padding(6, 5, 6, 5);
      tabControl3.Name = "tabControl3";
      tabControl3.SelectedIndex = 0;
      tabControl3.Size = new Size(560, 662);
      tabControl3.TabIndex = 181;
      // 
      // tabPageSMTP
      // 
      tabPageSMTP.Controls.Add(lblSMTPHost);
      tabPageSMTP.Controls.Add(chkEnableSMTPAuthentication);
      tabPageSMTP.Controls.Add(labelSMTPPassword);
      tabPageSMTP.Controls.Add(edtSMTPPassword);
      tabPageSMTP.Controls.Add(labelSMTPUser);
      tabPageSMTP.Controls.Add(edtSMTPUser);
      tabPageSMTP.Controls.Add(cmbSSLMode);
      tabPageSMTP.Controls.Add(labelSSLMode);
      tabPageSMTP.Controls.Add(labelSMTPPort);
      tabPageSMTP.Controls.Add(edtSMTPPort);
      tabPageSMTP.Controls.Add(edtOverviewSMTPServer);
      tabPageSMTP.Location = new Point(4, 34);
      tabPageSMTP.Margin = new Padding(6, 5, 6, 5);
      tabPageSMTP.Name = "tabPageSMTP";
      tabPageSMTP.Padding = new Padding(6, 5, 6, 5);
      tabPageSMTP.Size = new Size(552, 624);
      tabPageSMTP.TabIndex = 0;
      tabPageSMTP.Text = "SMTP Settings";
      tabPageSMTP.UseVisualStyleBackColor = true;
      // 
      // lblSMTPHost
      // 
      lblSMTPHost.AutoSize = true;
      lblSMTPHost.Location = new Point(34, 55);
      lblSMTPHost.Margin = new Padding(10, 0, 10, 0);
      lblSMTPHost.Name = "lblSMTPHost";
      lblSMTPHost.Size = new Size(50, 25);
      lblSMTPHost.TabIndex = 174;
      lblSMTPHost.Text = "Host";
      // 
      // chkEnableSMTPAuthentication
      // 
      chkEnableSMTPAuthentication.AutoSize = true;
      chkEnableSMTPAuthentication.Location = new Point(37, 313);
      chkEnableSMTPAuthentication.Margin = new Padding(10, 15, 10, 15);
      chkEnableSMTPAuthentication.Name = "chkEnableSMTPAuthentication";
      chkEnableSMTPAuthentication.Size = new Size(210, 29);
      chkEnableSMTPAuthentication.TabIndex = 173;
      chkEnableSMTPAuthentication.Text = "Enable Authentication";
      chkEnableSMTPAuthentication.UseVisualStyleBackColor = true;
      chkEnableSMTPAuthentication.Click += OnChangeEnableSMTPAuthentication;
      // 
      // labelSMTPPassword
      // 
      labelSMTPPassword.AutoSize = true;
      labelSMTPPassword.Location = new Point(34, 455);
      labelSMTPPassword.Margin = new Padding(10, 0, 10, 0);
      labelSMTPPassword.Name = "labelSMTPPassword";
      labelSMTPPassword.Size = new Size(87, 25);
      labelSMTPPassword.TabIndex = 172;
      labelSMTPPassword.Text = "Password";
      // 
      // edtSMTPPassword
      // 
      edtSMTPPassword.Location = new Point(34, 492);
      edtSMTPPassword.Margin = new Padding(10, 15, 10, 15);
      edtSMTPPassword.Name = "edtSMTPPassword";
      edtSMTPPassword.PasswordChar = '*';
      edtSMTPPassword.Size = new Size(458, 31);
      edtSMTPPassword.TabIndex = 171;
      // 
      // labelSMTPUser
      // 
      labelSMTPUser.AutoSize = true;
      labelSMTPUser.Location = new Point(34, 375);
      labelSMTPUser.Margin = new Padding(10, 0, 10, 0);
      labelSMTPUser.Name = "labelSMTPUser";
      labelSMTPUser.Size = new Size(47, 25);
      labelSMTPUser.TabIndex = 170;
      labelSMTPUser.Text = "User";
      // 
      // edtSMTPUser
      // 
      edtSMTPUser.Location = new Point(34, 412);
      edtSMTPUser.Margin = new Padding(10, 15, 10, 15);
      edtSMTPUser.Name = "edtSMTPUser";
      edtSMTPUser.Size = new Size(458, 31);
      edtSMTPUser.TabIndex = 169;
      // 
      // cmbSSLMode
      // 
      cmbSSLMode.DropDownStyle = ComboBoxStyle.DropDownList;
      cmbSSLMode.FormattingEnabled = true;
      cmbSSLMode.Location = new Point(37, 258);
      cmbSSLMode.Margin = new Padding(10, 15, 10, 15);
      cmbSSLMode.Name = "cmbSSLMode";
      cmbSSLMode.Size = new Size(93, 33);
      cmbSSLMode.TabIndex = 168;
      // 
      // labelSSLMode
      // 
      labelSSLMode.AutoSize = true;
      labelSSLMode.Location = new Point(37, 230);
      labelSSLMode.Margin = new Padding(10, 0, 10, 0);
      labelSSLMode.Name = "labelSSLMode";
      labelSSLMode.Size = new Size(173, 25);
      labelSSLMode.TabIndex = 175;
      labelSSLMode.Text = "Encryption (SSL/TLS)";
      // 
      // labelSMTPPort
      // 
      labelSMTPPort.AutoSize = true;
      labelSMTPPort.Location = new Point(37, 145);
      labelSMTPPort.Margin = new Padding(10, 0, 10, 0);
      labelSMTPPort.Name = "labelSMTPPort";
      labelSMTPPort.Size = new Size(44, 25);
      labelSMTPPort.TabIndex = 167;
      labelSMTPPort.Text = "Port";
      // 
      // edtSMTPPort
      // 
      edtSMTPPort.Location = new Point(37, 180);
      edtSMTPPort.Margin = new Padding(10, 15, 10, 15);
      edtSMTPPort.Name = "edtSMTPPort";
      edtSMTPPort.Size = new Size(141, 31);
      edtSMTPPort.TabIndex = 166;
      // 
      // edtOverviewSMTPServer
      // 
      edtOverviewSMTPServer.Location = new Point(34, 92);
      edtOverviewSMTPServer.Margin = new Padding(10, 15, 10, 15);
      edtOverviewSMTPServer.Name = "edtOverviewSMTPServer";
      edtOverviewSMTPServer.Size = new Size(461, 31);
      edtOverviewSMTPServer.TabIndex = 165;
      // 
      // tabPageAzure
      // 
      tabPageAzure.AutoScroll = true;
      tabPageAzure.Controls.Add(groupBoxAzureApp);
      tabPageAzure.Controls.Add(groupBoxProxy);
      tabPageAzure.Location = new Point(4, 34);
      tabPageAzure.Margin = new Padding(6, 5, 6, 5);
      tabPageAzure.Name = "tabPageAzure";
      tabPageAzure.Padding = new Padding(6, 5, 6, 5);
      tabPageAzure.Size = new Size(552, 624);
      tabPageAzure.TabIndex = 1;
      tabPageAzure.Text = "Azure Settings";
      tabPageAzure.UseVisualStyleBackColor = true;
      //
      // groupBoxAzureApp
      // 
      groupBoxAzureApp.Controls.Add(lblAzureClientSecret);
      groupBoxAzureApp.Controls.Add(edtAzureClientSecret);
      groupBoxAzureApp.Controls.Add(lblAzureClientID);
      groupBoxAzureApp.Controls.Add(edtAzureClientID);
      groupBoxAzureApp.Controls.Add(lblAzureTenantID);
      groupBoxAzureApp.Controls.Add(edtAzureTenantID);
      groupBoxAzureApp.Location = new Point(14, 15);
      groupBoxAzureApp.Margin = new Padding(10, 15, 10, 15);
      groupBoxAzureApp.Name = "groupBoxAzureApp";
      groupBoxAzureApp.Padding = new Padding(10, 15, 10, 15);
      groupBoxAzureApp.Size = new Size(520, 290);
      groupBoxAzureApp.TabIndex = 181;
      groupBoxAzureApp.TabStop = false;
      groupBoxAzureApp.Text = "Azure Application";
      // 
      // lblAzureClientSecret
      // 
      lblAzureClientSecret.AutoSize = true;
      lblAzureClientSecret.Location = new Point(34, 203);
      lblAzureClientSecret.Margin = new Padding(10, 0, 10, 0);
      lblAzureClientSecret.Name = "lblAzureClientSecret";
      lblAzureClientSecret.Size = new Size(109, 25);
      lblAzureClientSecret.TabIndex = 155;
      lblAzureClientSecret.Text = "Client Secret";
      // 
      // edtAzureClientSecret
      // 
      edtAzureClientSecret.Location = new Point(34, 238);
      edtAzureClientSecret.Margin = new Padding(10, 15, 10, 15);
      edtAzureClientSecret.Name = "edtAzureClientSecret";
      edtAzureClientSecret.PasswordChar = '*';
      edtAzureClientSecret.Size = new Size(438, 31);
      edtAzureClientSecret.TabIndex = 4;
      // 
      // lblAzureClientID
      // 
      lblAzureClientID.AutoSize = true;
      lblAzureClientID.Location = new Point(33, 122);
      lblAzureClientID.Margin = new Padding(10, 0, 10, 0);
      lblAzureClientID.Name = "lblAzureClientID";
      lblAzureClientID.Size = new Size(79, 25);
      lblAzureClientID.TabIndex = 153;
      lblAzureClientID.Text = "Client ID";
      // 
      // edtAzureClientID
      // 
      edtAzureClientID.Location = new Point(34, 155);
      edtAzureClientID.Margin = new Padding(10, 15, 10, 15);
      edtAzureClientID.Name = "edtAzureClientID";
      edtAzureClientID.Size = new Size(438, 31);
      edtAzureClientID.TabIndex = 3;
      // 
      // lblAzureTenantID
      // 
      lblAzureTenantID.AutoSize = true;
      lblAzureTenantID.Location = new Point(34, 40);
      lblAzureTenantID.Margin = new Padding(10, 0, 10, 0);
      lblAzureTenantID.Name = "lblAzureTenantID";
      lblAzureTenantID.Size = new Size(86, 25);
      lblAzureTenantID.TabIndex = 151;
      lblAzureTenantID.Text = "Tenant ID";
      // 
      // edtAzureTenantID
      // 
      edtAzureTenantID.Location = new Point(34, 78);
      edtAzureTenantID.Margin = new Padding(10, 15, 10, 15);
      edtAzureTenantID.Name = "edtAzureTenantID";
      edtAzureTenantID.Size = new Size(438, 31);
      edtAzureTenantID.TabIndex = 2;
      // 
      // groupBoxProxy
      // 
      groupBoxProxy.Controls.Add(lblProxyUrl);
      groupBoxProxy.Controls.Add(edtProxyUrl);
      groupBoxProxy.Controls.Add(lblProxyDomain);
      groupBoxProxy.Controls.Add(edtProxyDomain);
      groupBoxProxy.Controls.Add(lblProxyPassword);
      groupBoxProxy.Controls.Add(edtProxyPassword);
      groupBoxProxy.Controls.Add(chkBypassOnLocal);
      groupBoxProxy.Controls.Add(lblProxyUser);
      groupBoxProxy.Controls.Add(edtProxyUser);
      groupBoxProxy.Location = new Point(14, 313);
      groupBoxProxy.Margin = new Padding(10, 15, 10, 15);
      groupBoxProxy.Name = "groupBoxProxy";
      groupBoxProxy.Padding = new Padding(10, 15, 10, 15);
      groupBoxProxy.Size = new Size(520, 413);
      groupBoxProxy.TabIndex = 182;
      groupBoxProxy.TabStop = false;
      groupBoxProxy.Text = "Proxy";
      //
      // lblProxyUrl
      // 
      lblProxyUrl.AutoSize = true;
      lblProxyUrl.Location = new Point(34, 278);
      lblProxyUrl.Margin = new Padding(10, 0, 10, 0);
      lblProxyUrl.Name = "lblProxyUrl";
      lblProxyUrl.Size = new Size(43, 25);
      lblProxyUrl.TabIndex = 158;
      lblProxyUrl.Text = "URL";
      // 
      // edtProxyUrl
      // 
      edtProxyUrl.Location = new Point(34, 312);
      edtProxyUrl.Margin = new Padding(10, 15, 10, 15);
      edtProxyUrl.Name = "edtProxyUrl";
      edtProxyUrl.Size = new Size(438, 31);
      edtProxyUrl.TabIndex = 8;
      // 
      // lblProxyDomain
      // 
      lblProxyDomain.AutoSize = true;
      lblProxyDomain.Location = new Point(34, 190);
      lblProxyDomain.Margin = new Padding(10, 0, 10, 0);
      lblProxyDomain.Name = "lblProxyDomain";
      lblProxyDomain.Size = new Size(75, 25);
      lblProxyDomain.TabIndex = 156;
      lblProxyDomain.Text = "Domain";
      // 
      // edtProxyDomain
      // 
      edtProxyDomain.Location = new Point(34, 228);
      edtProxyDomain.Margin = new Padding(10, 15, 10, 15);
      edtProxyDomain.Name = "edtProxyDomain";
      edtProxyDomain.Size = new Size(438, 31);
      edtProxyDomain.TabIndex = 7;
      // 
      // lblProxyPassword
      // 
      lblProxyPassword.AutoSize = true;
      lblProxyPassword.Location = new Point(31, 112);
      lblProxyPassword.Margin = new Padding(10, 0, 10, 0);
      lblProxyPassword.Name = "lblProxyPassword";
      lblProxyPassword.Size = new Size(87, 25);
      lblProxyPassword.TabIndex = 154;
      lblProxyPassword.Text = "Password";
      // 
      // edtProxyPassword
      // 
      edtProxyPassword.Location = new Point(34, 147);
      edtProxyPassword.Margin = new Padding(10, 15, 10, 15);
      edtProxyPassword.Name = "edtProxyPassword";
      edtProxyPassword.PasswordChar = '*';
      edtProxyPassword.Size = new Size(438, 31);
      edtProxyPassword.TabIndex = 6;
      // 
      // chkBypassOnLocal
      // 
      chkBypassOnLocal.AutoSize = true;
      chkBypassOnLocal.Location = new Point(39, 363);
      chkBypassOnLocal.Margin = new Padding(10, 15, 10, 15);
      chkBypassOnLocal.Name = "chkBypassOnLocal";
      chkBypassOnLocal.Size = new Size(164, 29);
      chkBypassOnLocal.TabIndex = 9;
      chkBypassOnLocal.Text = "Bypass on Local";
      chkBypassOnLocal.UseVisualStyleBackColor = true;
      // 
      // lblProxyUser
      // 
      lblProxyUser.AutoSize = true;
      lblProxyUser.Location = new Point(34, 28);
      lblProxyUser.Margin = new Padding(10, 0, 10, 0);
      lblProxyUser.Name = "lblProxyUser";
      lblProxyUser.Size = new Size(47, 25);
      lblProxyUser.TabIndex = 151;
      lblProxyUser.Text = "User";
      // 
      // edtProxyUser
      // 
      edtProxyUser.Location = new Point(34, 65);
      edtProxyUser.Margin = new Padding(10, 15, 10, 15);
      edtProxyUser.Name = "edtProxyUser";
      edtProxyUser.Size = new Size(438, 31);
      edtProxyUser.TabIndex = 5;
      // 
      // cmbEmailMode
      // 
      cmbEmailMode.DropDownStyle = ComboBoxStyle.DropDownList;
      cmbEmailMode.FormattingEnabled = true;
      cmbEmailMode.Location = new Point(47, 55);
      cmbEmailMode.Margin = new Padding(10, 15, 10, 15);
      cmbEmailMode.Name = "cmbEmailMode";
      cmbEmailMode.Size = new Size(518, 33);
      cmbEmailMode.TabIndex = 164;
      cmbEmailMode.SelectedIndexChanged += OnChangeEmailMode;
      // 
      // labelEmailMode
      // 
      labelEmailMode.AutoSize = true;
      labelEmailMode.Location = new Point(43, 23);
      labelEmailMode.Margin = new Padding(10, 0, 10, 0);
      labelEmailMode.Name = "labelEmailMode";
      labelEmailMode.Size = new Size(106, 25);
      labelEmailMode.TabIndex = 177;
      labelEmailMode.Text = "EMail Mode";
      // 
      // edtServerSettingsFailoverMailAccount
      // 
      edtServerSettingsFailoverMailAccount.Location = new Point(47, 145);
      edtServerSettingsFailoverMailAccount.Margin = new Padding(10, 15, 10, 15);
      edtServerSettingsFailoverMailAccount.Name = "edtServerSettingsFailoverMailAccount";
      edtServerSettingsFailoverMailAccount.Size = new Size(478, 31);
      edtServerSettingsFailoverMailAccount.TabIndex = 165;
      // 
      // edtServerSettingsTestMailAccount
      // 
      edtServerSettingsTestMailAccount.Location = new Point(47, 318);
      edtServerSettingsTestMailAccount.Margin = new Padding(10, 15, 10, 15);
      edtServerSettingsTestMailAccount.Name = "edtServerSettingsTestMailAccount";
      edtServerSettingsTestMailAccount.Size = new Size(478, 31);
      edtServerSettingsTestMailAccount.TabIndex = 167;
      // 
      // edtServerSettingsSystemMailAccount
      // 
      edtServerSettingsSystemMailAccount.Location = new Point(47, 235);
      edtServerSettingsSystemMailAccount.Margin = new Padding(10, 15, 10, 15);
      edtServerSettingsSystemMailAccount.Name = "edtServerSettingsSystemMailAccount";
      edtServerSettingsSystemMailAccount.Size = new Size(478, 31);
      edtServerSettingsSystemMailAccount.TabIndex = 166;
      // 
      // label11
      // 
      label11.AutoSize = true;
      label11.Location = new Point(43, 118);
      label11.Margin = new Padding(10, 0, 10, 0);
      label11.Name = "label11";
      label11.Size = new Size(249, 25);
      label11.TabIndex = 176;
      label11.Text = "Failover Sender Email Account";
      // 
      // label2
      // 
      label2.AutoSize = true;
      label2.Location = new Point(43, 282);
      label2.Margin = new Padding(10, 0, 10, 0);
      label2.Name = "label2";
      label2.Size = new Size(228, 25);
      label2.TabIndex = 175;
      label2.Text = "Test Receiver Email Account";
      // 
      // labSystemMailAccount
      // 
      labSystemMailAccount.AutoSize = true;
      labSystemMailAccount.Location = new Point(44, 193);
      labSystemMailAccount.Margin = new Padding(10, 0, 10, 0);
      labSystemMailAccount.Name = "labSystemMailAccount";
      labSystemMailAccount.Size = new Size(246, 25);
      labSystemMailAccount.TabIndex = 174;
      labSystemMailAccount.Text = "System Sender Email Account";
      // 
      // txtEmailServerTime
      // 
      txtEmailServerTime.BackColor = SystemColors.Window;
      txtEmailServerTime.Location = new Point(47, 602);
      txtEmailServerTime.Margin = new Padding(10, 15, 10, 15);
      txtEmailServerTime.Name = "txtEmailServerTime";
      txtEmailServerTime.Size = new Size(273, 31);
      txtEmailServerTime.TabIndex = 170;
    }
  }
}
