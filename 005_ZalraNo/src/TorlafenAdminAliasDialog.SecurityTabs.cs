/*
 * Lays out the authentication, actualization and authorization tabs and the server settings tabs,
 * setting each control's position, size and text, and wiring the mode-change and browse-button
 * handlers.
 */
using QuanoLix;
using AlfaDesign;
using ZendeLin;
using PrideRen;
using MibeNor;
using AlfaCore;
using BellaTra;
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using ZalraNo;

namespace ZalraNo
{   
    public partial class AlfaAdminAliasDialog : System.Windows.Forms.Form
    {
        # region Initialize Windows Form Components
        /// <summary>
        /// Only configures existing controls, so each field must already be constructed before this
        /// runs.
        /// </summary>
        private void InitializeComponentPart3()
        {
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.label19);
            this.tabPage3.Controls.Add(this.authenticationMethod);
            this.tabPage3.Controls.Add(this.authenticationSiteServer);
            this.tabPage3.Controls.Add(this.authenticationSiteClient);
            this.tabPage3.Location = new System.Drawing.Point(4, 34);
            this.tabPage3.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabPage3.Size = new System.Drawing.Size(1209, 697);
            this.tabPage3.TabIndex = 3;
            this.tabPage3.Text = "Authentication";
            this.tabPage3.UseVisualStyleBackColor = true;

            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(466, 28);
            this.label28.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(203, 25);
            this.label28.TabIndex = 126;
            this.label28.Text = "Request Credentials URL";
            // 
            // edtRequestCredentialsUrl
            // 
            this.edtRequestCredentialsUrl.Location = new System.Drawing.Point(470, 62);
            this.edtRequestCredentialsUrl.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.edtRequestCredentialsUrl.Name = "edtRequestCredentialsUrl";
            this.edtRequestCredentialsUrl.Size = new System.Drawing.Size(461, 31);
            this.edtRequestCredentialsUrl.TabIndex = 125;
            // 
            // certFormat
            // 
            this.certFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.certFormat.FormattingEnabled = true;
            this.certFormat.Location = new System.Drawing.Point(470, 225);
            this.certFormat.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.certFormat.Name = "certFormat";
            this.certFormat.Size = new System.Drawing.Size(198, 33);
            this.certFormat.TabIndex = 107;
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(466, 195);
            this.label26.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(199, 25);
            this.label26.TabIndex = 124;
            this.label26.Text = "Certificate Value Format";
            // 
            // authLogFile
            // 
            this.authLogFile.Location = new System.Drawing.Point(470, 382);
            this.authLogFile.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.authLogFile.Name = "authLogFile";
            this.authLogFile.Size = new System.Drawing.Size(461, 31);
            this.authLogFile.TabIndex = 123;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(466, 352);
            this.label5.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(323, 25);
            this.label5.TabIndex = 122;
            this.label5.Text = "Authentication Connection Test Log File";
            // 
            // certSuffix
            // 
            this.certSuffix.Location = new System.Drawing.Point(31, 382);
            this.certSuffix.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.certSuffix.Name = "certSuffix";
            this.certSuffix.Size = new System.Drawing.Size(410, 31);
            this.certSuffix.TabIndex = 110;
            // 
            // authenticationModes
            // 
            this.authenticationModes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.authenticationModes.FormattingEnabled = true;
            this.authenticationModes.Location = new System.Drawing.Point(31, 60);
            this.authenticationModes.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.authenticationModes.Name = "authenticationModes";
            this.authenticationModes.Size = new System.Drawing.Size(410, 33);
            this.authenticationModes.TabIndex = 121;
            this.authenticationModes.SelectedIndexChanged += new System.EventHandler(this.OnAuthenticationModeChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(31, 352);
            this.label12.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(148, 25);
            this.label12.TabIndex = 109;
            this.label12.Text = "User Name Suffix";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(27, 28);
            this.label24.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(59, 25);
            this.label24.TabIndex = 120;
            this.label24.Text = "Mode";
            // 
            // certPrefix
            // 
            this.certPrefix.Location = new System.Drawing.Point(33, 307);
            this.certPrefix.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.certPrefix.Name = "certPrefix";
            this.certPrefix.Size = new System.Drawing.Size(407, 31);
            this.certPrefix.TabIndex = 108;
            // 
            // httpVariable
            // 
            this.httpVariable.Location = new System.Drawing.Point(31, 143);
            this.httpVariable.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.httpVariable.Name = "httpVariable";
            this.httpVariable.Size = new System.Drawing.Size(410, 31);
            this.httpVariable.TabIndex = 119;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(29, 277);
            this.label13.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(147, 25);
            this.label13.TabIndex = 107;
            this.label13.Text = "User Name Prefix";
            // 
            // certAttr
            // 
            this.certAttr.Location = new System.Drawing.Point(31, 227);
            this.certAttr.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.certAttr.Name = "certAttr";
            this.certAttr.Size = new System.Drawing.Size(410, 31);
            this.certAttr.TabIndex = 106;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(31, 113);
            this.label23.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(344, 25);
            this.label23.TabIndex = 118;
            this.label23.Text = "HTTP Server Variable for Portal Integration";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(31, 195);
            this.label14.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(165, 25);
            this.label14.TabIndex = 105;
            this.label14.Text = "Certificate Attribute";
            // 
            // authenticationExtSrc
            // 
            this.authenticationExtSrc.Location = new System.Drawing.Point(31, 547);
            this.authenticationExtSrc.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.authenticationExtSrc.Name = "authenticationExtSrc";
            this.authenticationExtSrc.Size = new System.Drawing.Size(410, 31);
            this.authenticationExtSrc.TabIndex = 117;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(31, 608);
            this.label16.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(451, 25);
            this.label16.TabIndex = 101;
            this.label16.Text = "Custom Method (Assembly, Namespace.Class, Method)";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(31, 517);
            this.label17.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(132, 25);
            this.label17.TabIndex = 116;
            this.label17.Text = "External Source";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(27, 435);
            this.label19.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(121, 25);
            this.label19.TabIndex = 112;
            this.label19.Text = "Execution Site";
            this.label19.Visible = false;
            // 
            // authenticationMethod
            // 
            this.authenticationMethod.Location = new System.Drawing.Point(31, 638);
            this.authenticationMethod.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.authenticationMethod.Name = "authenticationMethod";
            this.authenticationMethod.Size = new System.Drawing.Size(898, 31);
            this.authenticationMethod.TabIndex = 96;
            // 
            // authenticationSiteServer
            // 
            this.authenticationSiteServer.AutoSize = true;
            this.authenticationSiteServer.Location = new System.Drawing.Point(194, 472);
            this.authenticationSiteServer.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.authenticationSiteServer.Name = "authenticationSiteServer";
            this.authenticationSiteServer.Size = new System.Drawing.Size(86, 29);
            this.authenticationSiteServer.TabIndex = 109;
            this.authenticationSiteServer.Text = "Server";
            this.authenticationSiteServer.UseVisualStyleBackColor = true;
            this.authenticationSiteServer.Visible = false;
            // 
            // authenticationSiteClient
            // 
            this.authenticationSiteClient.AutoSize = true;
            this.authenticationSiteClient.Checked = true;
            this.authenticationSiteClient.Location = new System.Drawing.Point(31, 472);
            this.authenticationSiteClient.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.authenticationSiteClient.Name = "authenticationSiteClient";
            this.authenticationSiteClient.Size = new System.Drawing.Size(81, 29);
            this.authenticationSiteClient.TabIndex = 108;
            this.authenticationSiteClient.TabStop = true;
            this.authenticationSiteClient.Text = "Client";
            this.authenticationSiteClient.UseVisualStyleBackColor = true;
            this.authenticationSiteClient.Visible = false;
            // 
            // tabPage2
            // 
            this.tabPage2.AutoScroll = true;
            this.tabPage2.Controls.Add(this.actualizationModes);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.label22);
            this.tabPage2.Controls.Add(this.actualizationExtSrc);
            this.tabPage2.Controls.Add(this.label20);
            this.tabPage2.Controls.Add(this.actualizationSiteServer);
            this.tabPage2.Controls.Add(this.actualizationSiteClient);
            this.tabPage2.Controls.Add(this.label18);
            this.tabPage2.Controls.Add(this.compoundIDProp);
            this.tabPage2.Controls.Add(this.label15);
            this.tabPage2.Controls.Add(this.actualizationMethod);
            this.tabPage2.Location = new System.Drawing.Point(4, 34);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabPage2.Size = new System.Drawing.Size(1209, 697);
            this.tabPage2.TabIndex = 4;
            this.tabPage2.Text = "Actualization";
            this.tabPage2.UseVisualStyleBackColor = true;

            // 
            // actualizationModes
            // 
            this.actualizationModes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.actualizationModes.FormattingEnabled = true;
            this.actualizationModes.Location = new System.Drawing.Point(31, 60);
            this.actualizationModes.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.actualizationModes.Name = "actualizationModes";
            this.actualizationModes.Size = new System.Drawing.Size(410, 33);
            this.actualizationModes.TabIndex = 125;
            this.actualizationModes.SelectedIndexChanged += new System.EventHandler(this.OnActualizationModeChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(27, 28);
            this.label3.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 25);
            this.label3.TabIndex = 124;
            this.label3.Text = "Mode";
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(29, 428);
            this.label22.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(121, 25);
            this.label22.TabIndex = 123;
            this.label22.Text = "Execution Site";
            this.label22.Visible = false;
            // 
            // actualizationExtSrc
            // 
            this.actualizationExtSrc.Location = new System.Drawing.Point(33, 540);
            this.actualizationExtSrc.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.actualizationExtSrc.Name = "actualizationExtSrc";
            this.actualizationExtSrc.Size = new System.Drawing.Size(407, 31);
            this.actualizationExtSrc.TabIndex = 122;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(29, 510);
            this.label20.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(132, 25);
            this.label20.TabIndex = 121;
            this.label20.Text = "External Source";
            // 
            // actualizationSiteServer
            // 
            this.actualizationSiteServer.AutoSize = true;
            this.actualizationSiteServer.Location = new System.Drawing.Point(193, 458);
            this.actualizationSiteServer.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.actualizationSiteServer.Name = "actualizationSiteServer";
            this.actualizationSiteServer.Size = new System.Drawing.Size(86, 29);
            this.actualizationSiteServer.TabIndex = 119;
            this.actualizationSiteServer.Text = "Server";
            this.actualizationSiteServer.UseVisualStyleBackColor = true;
            this.actualizationSiteServer.Visible = false;
            // 
            // actualizationSiteClient
            // 
            this.actualizationSiteClient.AutoSize = true;
            this.actualizationSiteClient.Checked = true;
            this.actualizationSiteClient.Location = new System.Drawing.Point(33, 458);
            this.actualizationSiteClient.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.actualizationSiteClient.Name = "actualizationSiteClient";
            this.actualizationSiteClient.Size = new System.Drawing.Size(81, 29);
            this.actualizationSiteClient.TabIndex = 118;
            this.actualizationSiteClient.TabStop = true;
            this.actualizationSiteClient.Text = "Client";
            this.actualizationSiteClient.UseVisualStyleBackColor = true;
            this.actualizationSiteClient.Visible = false;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(29, 137);
            this.label18.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(247, 25);
            this.label18.TabIndex = 117;
            this.label18.Text = "Compound User ID (optional)";
            // 
            // compoundIDProp
            // 
            this.compoundIDProp.Location = new System.Drawing.Point(33, 172);
            this.compoundIDProp.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.compoundIDProp.Name = "compoundIDProp";
            this.compoundIDProp.Size = new System.Drawing.Size(407, 31);
            this.compoundIDProp.TabIndex = 116;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(29, 608);
            this.label15.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(441, 25);
            this.label15.TabIndex = 104;
            this.label15.Text = "Custom Method (Assembly,Namespace.Class,Method)";
            // 
            // actualizationMethod
            // 
            this.actualizationMethod.Location = new System.Drawing.Point(31, 640);
            this.actualizationMethod.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.actualizationMethod.Name = "actualizationMethod";
            this.actualizationMethod.Size = new System.Drawing.Size(898, 31);
            this.actualizationMethod.TabIndex = 103;
            // 
            // tabPage4
            // 
            this.tabPage4.AutoScroll = true;
            this.tabPage4.Controls.Add(this.label4);
            this.tabPage4.Controls.Add(this.authorizationMethod);
            this.tabPage4.Controls.Add(this.authorizationXmlObject);
            this.tabPage4.Controls.Add(this.label21);
            this.tabPage4.Location = new System.Drawing.Point(4, 34);
            this.tabPage4.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabPage4.Size = new System.Drawing.Size(1209, 697);
            this.tabPage4.TabIndex = 5;
            this.tabPage4.Text = "Authorization";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(27, 123);
            this.label4.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(441, 25);
            this.label4.TabIndex = 106;
            this.label4.Text = "Custom Method (Assembly,Namespace.Class,Method)";
            // 
            // authorizationMethod
            // 
            this.authorizationMethod.Location = new System.Drawing.Point(31, 155);
            this.authorizationMethod.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.authorizationMethod.Name = "authorizationMethod";
            this.authorizationMethod.Size = new System.Drawing.Size(898, 31);
            this.authorizationMethod.TabIndex = 105;
            // 
            // authorizationXmlObject
            // 
            this.authorizationXmlObject.Location = new System.Drawing.Point(31, 60);
            this.authorizationXmlObject.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.authorizationXmlObject.Name = "authorizationXmlObject";
            this.authorizationXmlObject.Size = new System.Drawing.Size(427, 31);
            this.authorizationXmlObject.TabIndex = 7;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(27, 28);
            this.label21.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(104, 25);
            this.label21.TabIndex = 6;
            this.label21.Text = "XML Object";
            // 
            // tabServerSettings
            // 
            this.tabServerSettings.Controls.Add(this.tabControl1);
            this.tabServerSettings.Location = new System.Drawing.Point(4, 34);
            this.tabServerSettings.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabServerSettings.Name = "tabServerSettings";
            this.tabServerSettings.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabServerSettings.Size = new System.Drawing.Size(1221, 744);
            this.tabServerSettings.TabIndex = 72;
            this.tabServerSettings.Text = "Server Settings";
            this.tabServerSettings.UseVisualStyleBackColor = true;

            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabGeneral);
            this.tabControl1.Controls.Add(this.tabSecurity);
            this.tabControl1.Controls.Add(this.tabLogging);
            this.tabControl1.Controls.Add(this.tabLoggingDetails);
            this.tabControl1.Controls.Add(this.tabTracking);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Controls.Add(this.tabEmailSettings);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(6, 5);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1209, 734);
            this.tabControl1.TabIndex = 0;

            // 
            // tabGeneral
            // 
            this.tabGeneral.AutoScroll = true;
            this.tabGeneral.Controls.Add(this.label43);
            this.tabGeneral.Controls.Add(this.txtEventServerTime);
            this.tabGeneral.Controls.Add(this.txtAdifServerTime);
            this.tabGeneral.Controls.Add(this.label42);
            this.tabGeneral.Controls.Add(this.cbxTeamsWebhookNoAuth);
            this.tabGeneral.Controls.Add(this.edtDocStoragePath);
            this.tabGeneral.Controls.Add(this.cbxAllowRuntimeFonts);
            this.tabGeneral.Controls.Add(this.cbxUseReadOnlyUserForReport);
            this.tabGeneral.Controls.Add(this.cbxCollaboration);
            this.tabGeneral.Controls.Add(this.cbxTrackUserLogin);
            this.tabGeneral.Controls.Add(this.cbxBroadcasting);
            this.tabGeneral.Controls.Add(this.cbxControlClientAliases);
            this.tabGeneral.Controls.Add(this.cbxStackedWizards);
            this.tabGeneral.Controls.Add(this.cbxServerSettingsAllowEditObjectColors);
            this.tabGeneral.Controls.Add(this.cbxAudit);
            this.tabGeneral.Controls.Add(this.cbxServerSettingsRecpProfileExpressViews);
            this.tabGeneral.Controls.Add(this.btnBrowseDocStoragePath);
            this.tabGeneral.Controls.Add(this.labDocStorageType);
            this.tabGeneral.Controls.Add(this.labDocStoragePath);
            this.tabGeneral.Controls.Add(this.cmbDocStorageType);
            this.tabGeneral.Controls.Add(this.lblHistoryUserName);
            this.tabGeneral.Controls.Add(this.cmbHistoryUserName);
            this.tabGeneral.Controls.Add(this.cbxServerSettingsSendWebMessageDirect);
            this.tabGeneral.Location = new System.Drawing.Point(4, 34);
            this.tabGeneral.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabGeneral.Size = new System.Drawing.Size(1201, 696);
            this.tabGeneral.TabIndex = 0;
            this.tabGeneral.Text = "General";
            this.tabGeneral.UseVisualStyleBackColor = true;

            // 
            // label43
            // 
            this.label43.AutoSize = true;
            this.label43.Location = new System.Drawing.Point(620, 247);
            this.label43.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(312, 25);
            this.label43.TabIndex = 136;
            this.label43.Text = "Event Server Sleep Time (milliseconds)";
            // 
            // txtEventServerTime
            // 
            this.txtEventServerTime.BackColor = System.Drawing.SystemColors.Window;
            this.txtEventServerTime.Location = new System.Drawing.Point(626, 293);
            this.txtEventServerTime.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.txtEventServerTime.Name = "txtEventServerTime";
            this.txtEventServerTime.Size = new System.Drawing.Size(154, 31);
            this.txtEventServerTime.TabIndex = 135;
            // 
            // txtAdifServerTime
            // 
            this.txtAdifServerTime.BackColor = System.Drawing.SystemColors.Window;
            this.txtAdifServerTime.Location = new System.Drawing.Point(626, 205);
            this.txtAdifServerTime.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.txtAdifServerTime.Name = "txtAdifServerTime";
            this.txtAdifServerTime.Size = new System.Drawing.Size(154, 31);
            this.txtAdifServerTime.TabIndex = 133;
            // 
            // label42
            // 
            this.label42.AutoSize = true;
            this.label42.Location = new System.Drawing.Point(620, 162);
            this.label42.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size(341, 25);
            this.label42.TabIndex = 134;
            this.label42.Text = "ADIF Job Server Sleep Time (milliseconds)";
            // 
            // cbxTeamsWebhookNoAuth
            // 
            this.cbxTeamsWebhookNoAuth.AutoSize = true;
            this.cbxTeamsWebhookNoAuth.Location = new System.Drawing.Point(30, 555);
            this.cbxTeamsWebhookNoAuth.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxTeamsWebhookNoAuth.Name = "cbxTeamsWebhookNoAuth";
            this.cbxTeamsWebhookNoAuth.Size = new System.Drawing.Size(528, 29);
            this.cbxTeamsWebhookNoAuth.TabIndex = 131;
            this.cbxTeamsWebhookNoAuth.Text = "Enable MS Teams Outgoing Webhook Without Authentication";
            this.cbxTeamsWebhookNoAuth.UseVisualStyleBackColor = true;
            // 
            // edtDocStoragePath
            // 
            this.edtDocStoragePath.Location = new System.Drawing.Point(327, 632);
            this.edtDocStoragePath.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.edtDocStoragePath.Name = "edtDocStoragePath";
            this.edtDocStoragePath.Size = new System.Drawing.Size(581, 31);
            this.edtDocStoragePath.TabIndex = 103;
            // 
            // cbxAllowRuntimeFonts
            // 
            this.cbxAllowRuntimeFonts.AutoSize = true;
            this.cbxAllowRuntimeFonts.Location = new System.Drawing.Point(30, 205);
            this.cbxAllowRuntimeFonts.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxAllowRuntimeFonts.Name = "cbxAllowRuntimeFonts";
            this.cbxAllowRuntimeFonts.Size = new System.Drawing.Size(288, 29);
            this.cbxAllowRuntimeFonts.TabIndex = 126;
            this.cbxAllowRuntimeFonts.Text = "Allow Usage of Run-Time Fonts";
            this.cbxAllowRuntimeFonts.UseVisualStyleBackColor = true;
            // 
            // cbxUseReadOnlyUserForReport
            // 
            this.cbxUseReadOnlyUserForReport.AutoSize = true;
            this.cbxUseReadOnlyUserForReport.Location = new System.Drawing.Point(30, 247);
            this.cbxUseReadOnlyUserForReport.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxUseReadOnlyUserForReport.Name = "cbxUseReadOnlyUserForReport";
            this.cbxUseReadOnlyUserForReport.Size = new System.Drawing.Size(359, 29);
            this.cbxUseReadOnlyUserForReport.TabIndex = 125;
            this.cbxUseReadOnlyUserForReport.Text = "Use ReadOnly User for Report Execution ";
            this.cbxUseReadOnlyUserForReport.UseVisualStyleBackColor = true;
            // 
            // cbxCollaboration
            // 
            this.cbxCollaboration.AutoSize = true;
            this.cbxCollaboration.Location = new System.Drawing.Point(30, 512);
            this.cbxCollaboration.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxCollaboration.Name = "cbxCollaboration";
            this.cbxCollaboration.Size = new System.Drawing.Size(202, 29);
            this.cbxCollaboration.TabIndex = 124;
            this.cbxCollaboration.Text = "Enable Collaboration";
            this.cbxCollaboration.UseVisualStyleBackColor = true;
            // 
            // cbxTrackUserLogin
            // 
            this.cbxTrackUserLogin.AutoSize = true;
            this.cbxTrackUserLogin.Location = new System.Drawing.Point(30, 468);
            this.cbxTrackUserLogin.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxTrackUserLogin.Name = "cbxTrackUserLogin";
            this.cbxTrackUserLogin.Size = new System.Drawing.Size(166, 29);
            this.cbxTrackUserLogin.TabIndex = 123;
            this.cbxTrackUserLogin.Text = "Track User Login";
            this.cbxTrackUserLogin.UseVisualStyleBackColor = true;
            // 
            // cbxBroadcasting
            // 
            this.cbxBroadcasting.AutoSize = true;
            this.cbxBroadcasting.Location = new System.Drawing.Point(30, 293);
            this.cbxBroadcasting.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxBroadcasting.Name = "cbxBroadcasting";
            this.cbxBroadcasting.Size = new System.Drawing.Size(199, 29);
            this.cbxBroadcasting.TabIndex = 122;
            this.cbxBroadcasting.Text = "Broadcast Messages";
            this.cbxBroadcasting.UseVisualStyleBackColor = true;
            // 
            // cbxControlClientAliases
            // 
            this.cbxControlClientAliases.AutoSize = true;
            this.cbxControlClientAliases.Location = new System.Drawing.Point(30, 337);
            this.cbxControlClientAliases.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxControlClientAliases.Name = "cbxControlClientAliases";
            this.cbxControlClientAliases.Size = new System.Drawing.Size(205, 29);
            this.cbxControlClientAliases.TabIndex = 121;
            this.cbxControlClientAliases.Text = "Control Client Aliases";
            this.cbxControlClientAliases.UseVisualStyleBackColor = true;
            // 
            // cbxStackedWizards
            // 
            this.cbxStackedWizards.AutoSize = true;
            this.cbxStackedWizards.Location = new System.Drawing.Point(30, 380);
            this.cbxStackedWizards.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxStackedWizards.Name = "cbxStackedWizards";
            this.cbxStackedWizards.Size = new System.Drawing.Size(167, 29);
            this.cbxStackedWizards.TabIndex = 118;
            this.cbxStackedWizards.Text = "Stacked Wizards";
            this.cbxStackedWizards.UseVisualStyleBackColor = true;
            // 
            // cbxServerSettingsAllowEditObjectColors
            // 
            this.cbxServerSettingsAllowEditObjectColors.AutoSize = true;
            this.cbxServerSettingsAllowEditObjectColors.Location = new System.Drawing.Point(30, 72);
            this.cbxServerSettingsAllowEditObjectColors.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxServerSettingsAllowEditObjectColors.Name = "cbxServerSettingsAllowEditObjectColors";
            this.cbxServerSettingsAllowEditObjectColors.Size = new System.Drawing.Size(230, 29);
            this.cbxServerSettingsAllowEditObjectColors.TabIndex = 117;
            this.cbxServerSettingsAllowEditObjectColors.Text = "Allow Edit Object Colors";
            this.cbxServerSettingsAllowEditObjectColors.UseVisualStyleBackColor = true;
            // 
            // cbxAudit
            // 
            this.cbxAudit.AutoSize = true;
            this.cbxAudit.Location = new System.Drawing.Point(30, 423);
            this.cbxAudit.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxAudit.Name = "cbxAudit";
            this.cbxAudit.Size = new System.Drawing.Size(138, 29);
            this.cbxAudit.TabIndex = 114;
            this.cbxAudit.Text = "Enable Audit";
            this.cbxAudit.UseVisualStyleBackColor = true;
            // 
            // cbxServerSettingsRecpProfileExpressViews
            // 
            this.cbxServerSettingsRecpProfileExpressViews.AutoSize = true;
            this.cbxServerSettingsRecpProfileExpressViews.Location = new System.Drawing.Point(30, 115);
            this.cbxServerSettingsRecpProfileExpressViews.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxServerSettingsRecpProfileExpressViews.Name = "cbxServerSettingsRecpProfileExpressViews";
            this.cbxServerSettingsRecpProfileExpressViews.Size = new System.Drawing.Size(388, 29);
            this.cbxServerSettingsRecpProfileExpressViews.TabIndex = 108;
            this.cbxServerSettingsRecpProfileExpressViews.Text = "Use Recipient\'s User Profile for External Links";
            this.cbxServerSettingsRecpProfileExpressViews.UseVisualStyleBackColor = true;
            // 
            // btnBrowseDocStoragePath
            // 
            this.btnBrowseDocStoragePath.Location = new System.Drawing.Point(923, 635);
            this.btnBrowseDocStoragePath.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.btnBrowseDocStoragePath.Name = "btnBrowseDocStoragePath";
            this.btnBrowseDocStoragePath.Size = new System.Drawing.Size(69, 38);
            this.btnBrowseDocStoragePath.TabIndex = 106;
            this.btnBrowseDocStoragePath.Text = "...";
            this.btnBrowseDocStoragePath.UseVisualStyleBackColor = true;
            this.btnBrowseDocStoragePath.Click += new System.EventHandler(this.OnBrowseDocStoragePathClicked);
            // 
            // labDocStorageType
            // 
            this.labDocStorageType.AutoSize = true;
            this.labDocStorageType.Location = new System.Drawing.Point(27, 602);
            this.labDocStorageType.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labDocStorageType.Name = "labDocStorageType";
            this.labDocStorageType.Size = new System.Drawing.Size(203, 25);
            this.labDocStorageType.TabIndex = 105;
            this.labDocStorageType.Text = "Document Storage Type";
            // 
            // labDocStoragePath
            // 
            this.labDocStoragePath.AutoSize = true;
            this.labDocStoragePath.Location = new System.Drawing.Point(323, 602);
            this.labDocStoragePath.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labDocStoragePath.Name = "labDocStoragePath";
            this.labDocStoragePath.Size = new System.Drawing.Size(233, 25);
            this.labDocStoragePath.TabIndex = 104;
            this.labDocStoragePath.Text = "Document Storage Location";
            // 
            // cmbDocStorageType
            // 
            this.cmbDocStorageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDocStorageType.FormattingEnabled = true;
            this.cmbDocStorageType.Location = new System.Drawing.Point(30, 632);
            this.cmbDocStorageType.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cmbDocStorageType.Name = "cmbDocStorageType";
            this.cmbDocStorageType.Size = new System.Drawing.Size(198, 33);
            this.cmbDocStorageType.TabIndex = 102;
            this.cmbDocStorageType.SelectedIndexChanged += new System.EventHandler(this.OnDocStorageTypeChanged);
            // 
            // lblHistoryUserName
            // 
            this.lblHistoryUserName.AutoSize = true;
            this.lblHistoryUserName.Location = new System.Drawing.Point(620, 72);
            this.lblHistoryUserName.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblHistoryUserName.Name = "lblHistoryUserName";
            this.lblHistoryUserName.Size = new System.Drawing.Size(224, 25);
            this.lblHistoryUserName.TabIndex = 101;
            this.lblHistoryUserName.Text = "Update History User Name";
            // 
            // cmbHistoryUserName
            // 
            this.cmbHistoryUserName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbHistoryUserName.FormattingEnabled = true;
            this.cmbHistoryUserName.Items.AddRange(new object[] {
            "USER_NAME",
            "TECH_NAME"});
            this.cmbHistoryUserName.Location = new System.Drawing.Point(626, 115);
            this.cmbHistoryUserName.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cmbHistoryUserName.Name = "cmbHistoryUserName";
            this.cmbHistoryUserName.Size = new System.Drawing.Size(347, 33);
            this.cmbHistoryUserName.TabIndex = 100;
            // 
            // cbxServerSettingsSendWebMessageDirect
            // 
            this.cbxServerSettingsSendWebMessageDirect.AutoSize = true;
            this.cbxServerSettingsSendWebMessageDirect.Location = new System.Drawing.Point(30, 162);
            this.cbxServerSettingsSendWebMessageDirect.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxServerSettingsSendWebMessageDirect.Name = "cbxServerSettingsSendWebMessageDirect";
            this.cbxServerSettingsSendWebMessageDirect.Size = new System.Drawing.Size(245, 29);
            this.cbxServerSettingsSendWebMessageDirect.TabIndex = 89;
            this.cbxServerSettingsSendWebMessageDirect.Text = "Send Web Message Direct";
            this.cbxServerSettingsSendWebMessageDirect.UseVisualStyleBackColor = true;

            // 
            // tabSecurity
            // 
            this.tabSecurity.AutoScroll = true;
            this.tabSecurity.Controls.Add(this.cbxEnableToOwn);
            this.tabSecurity.Controls.Add(this.cbxValidateSqlInjection);
            this.tabSecurity.Controls.Add(this.btnSolCertPathFolderSelector);
            this.tabSecurity.Controls.Add(this.label35);
            this.tabSecurity.Controls.Add(this.edtSolutionCertPath);
            this.tabSecurity.Controls.Add(this.edtMaxFailedLogins);
            this.tabSecurity.Controls.Add(this.label30);
            this.tabSecurity.Controls.Add(this.label8);
            this.tabSecurity.Controls.Add(this.cmbExternalAccess);
            this.tabSecurity.Controls.Add(this.cbxServerSettingsAllowRelogin);
            this.tabSecurity.Controls.Add(this.cbxServerSettingsIgnoreUserDomain);
            this.tabSecurity.Controls.Add(this.cbxServerSettingsAllowAnonymousUsers);
            this.tabSecurity.Location = new System.Drawing.Point(4, 34);
            this.tabSecurity.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabSecurity.Name = "tabSecurity";
            this.tabSecurity.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabSecurity.Size = new System.Drawing.Size(1198, 687);
            this.tabSecurity.TabIndex = 1;
            this.tabSecurity.Text = "Security";
            this.tabSecurity.UseVisualStyleBackColor = true;
            // 
            // cbxEnableToOwn
            // 
            this.cbxEnableToOwn.AutoSize = true;
            this.cbxEnableToOwn.Location = new System.Drawing.Point(690, 100);
            this.cbxEnableToOwn.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxEnableToOwn.Name = "cbxEnableToOwn";
            this.cbxEnableToOwn.Size = new System.Drawing.Size(339, 29);
            this.cbxEnableToOwn.TabIndex = 107;
            this.cbxEnableToOwn.Text = "Enable Changes to Own Authorization";
            this.cbxEnableToOwn.UseVisualStyleBackColor = true;
            // 
            // cbxValidateSqlInjection
            // 
            this.cbxValidateSqlInjection.AutoSize = true;
            this.cbxValidateSqlInjection.Location = new System.Drawing.Point(690, 55);
            this.cbxValidateSqlInjection.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxValidateSqlInjection.Name = "cbxValidateSqlInjection";
            this.cbxValidateSqlInjection.Size = new System.Drawing.Size(373, 29);
            this.cbxValidateSqlInjection.TabIndex = 106;
            this.cbxValidateSqlInjection.Text = "Validate ADIF Parameters for SQL Injection";
            this.cbxValidateSqlInjection.UseVisualStyleBackColor = true;
            // 
            // btnSolCertPathFolderSelector
            // 
            this.btnSolCertPathFolderSelector.Location = new System.Drawing.Point(427, 585);
            this.btnSolCertPathFolderSelector.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.btnSolCertPathFolderSelector.Name = "btnSolCertPathFolderSelector";
            this.btnSolCertPathFolderSelector.Size = new System.Drawing.Size(49, 45);
            this.btnSolCertPathFolderSelector.TabIndex = 109;
            this.btnSolCertPathFolderSelector.Text = "...";
            this.btnSolCertPathFolderSelector.UseVisualStyleBackColor = true;
            this.btnSolCertPathFolderSelector.Click += new System.EventHandler(this.btnSolCertPathFolderSelector_Click);
            // 
            // label35
            // 
            this.label35.AutoSize = true;
            this.label35.Location = new System.Drawing.Point(57, 558);
            this.label35.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size(344, 25);
            this.label35.TabIndex = 108;
            this.label35.Text = "Path for Self-Signed Public Certificate Files";
            // 
            // edtSolutionCertPath
            // 
            this.edtSolutionCertPath.BackColor = System.Drawing.SystemColors.Window;
            this.edtSolutionCertPath.Location = new System.Drawing.Point(63, 588);
            this.edtSolutionCertPath.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.edtSolutionCertPath.Name = "edtSolutionCertPath";
            this.edtSolutionCertPath.Size = new System.Drawing.Size(361, 31);
            this.edtSolutionCertPath.TabIndex = 105;
            // 
            // edtMaxFailedLogins
            // 
            this.edtMaxFailedLogins.BackColor = System.Drawing.SystemColors.Window;
            this.edtMaxFailedLogins.Location = new System.Drawing.Point(63, 390);
            this.edtMaxFailedLogins.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.edtMaxFailedLogins.Name = "edtMaxFailedLogins";
            this.edtMaxFailedLogins.Size = new System.Drawing.Size(164, 31);
            this.edtMaxFailedLogins.TabIndex = 103;
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(57, 360);
            this.label30.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(290, 25);
            this.label30.TabIndex = 104;
            this.label30.Text = "Maximum Number of Failed Logins";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(57, 253);
            this.label8.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(131, 25);
            this.label8.TabIndex = 102;
            this.label8.Text = "External Access";
            // 
            // cmbExternalAccess
            // 
            this.cmbExternalAccess.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExternalAccess.FormattingEnabled = true;
            this.cmbExternalAccess.Location = new System.Drawing.Point(63, 283);
            this.cmbExternalAccess.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cmbExternalAccess.Name = "cmbExternalAccess";
            this.cmbExternalAccess.Size = new System.Drawing.Size(361, 33);
            this.cmbExternalAccess.TabIndex = 101;
            // 
            // cbxServerSettingsAllowRelogin
            // 
            this.cbxServerSettingsAllowRelogin.AutoSize = true;
            this.cbxServerSettingsAllowRelogin.Location = new System.Drawing.Point(63, 145);
            this.cbxServerSettingsAllowRelogin.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxServerSettingsAllowRelogin.Name = "cbxServerSettingsAllowRelogin";
            this.cbxServerSettingsAllowRelogin.Size = new System.Drawing.Size(157, 29);
            this.cbxServerSettingsAllowRelogin.TabIndex = 100;
            this.cbxServerSettingsAllowRelogin.Text = "Allow Re-Login";
            this.cbxServerSettingsAllowRelogin.UseVisualStyleBackColor = true;
            // 
            // cbxServerSettingsIgnoreUserDomain
            // 
            this.cbxServerSettingsIgnoreUserDomain.AutoSize = true;
            this.cbxServerSettingsIgnoreUserDomain.Location = new System.Drawing.Point(63, 55);
            this.cbxServerSettingsIgnoreUserDomain.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxServerSettingsIgnoreUserDomain.Name = "cbxServerSettingsIgnoreUserDomain";
            this.cbxServerSettingsIgnoreUserDomain.Size = new System.Drawing.Size(198, 29);
            this.cbxServerSettingsIgnoreUserDomain.TabIndex = 97;
            this.cbxServerSettingsIgnoreUserDomain.Text = "Ignore User Domain";
            this.cbxServerSettingsIgnoreUserDomain.UseVisualStyleBackColor = true;
            // 
            // cbxServerSettingsAllowAnonymousUsers
            // 
            this.cbxServerSettingsAllowAnonymousUsers.AutoSize = true;
            this.cbxServerSettingsAllowAnonymousUsers.Location = new System.Drawing.Point(63, 100);
            this.cbxServerSettingsAllowAnonymousUsers.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.cbxServerSettingsAllowAnonymousUsers.Name = "cbxServerSettingsAllowAnonymousUsers";
            this.cbxServerSettingsAllowAnonymousUsers.Size = new System.Drawing.Size(224, 29);
            this.cbxServerSettingsAllowAnonymousUsers.TabIndex = 99;
            this.cbxServerSettingsAllowAnonymousUsers.Text = "Allow Anonymous User";
            this.cbxServerSettingsAllowAnonymousUsers.UseVisualStyleBackColor = true;

            // 
            // tabLogging
            // 
            this.tabLogging.AutoScroll = true;
            this.tabLogging.Controls.Add(this.grpWindowsEvents);
            this.tabLogging.Controls.Add(this.grpBoxFileLogging);
            this.tabLogging.Controls.Add(this.grpBoxSeqLogging);
            this.tabLogging.Controls.Add(this.cbxActivateLogging);
            this.tabLogging.Location = new System.Drawing.Point(4, 34);
            this.tabLogging.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.tabLogging.Name = "tabLogging";
            this.tabLogging.Padding = new System.Windows.Forms.Padding(7, 8, 7, 8);
            this.tabLogging.Size = new System.Drawing.Size(1198, 687);
            this.tabLogging.TabIndex = 2;
            this.tabLogging.Text = "Logging";
        }
        # endregion
    }
}
