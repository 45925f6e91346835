/*
 * Shows a modal form that lists the detail rows stored for one license reference. The constructor
 * builds the layout, applies the caller's title, then fills the grid panel through
 * GetLicInfoDetails. That method defines ten columns and queries the table of the model class
 * ALFA_LICENSE_DETAILS for rows matching the reference, turning each into a grid row. For each
 * row, GetUserCount picks the hidden last column's text: the stored checksum, or, for user login
 * policies, a live count from GetBalanceUserLicenseCount. The OK button closes the form with
 * DialogResult.OK.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing;
using AlfaCore.Licensing.V3;
using AlfaDesign;
using BellaTra;
using QuanoLix.Cryptography;

namespace ZalraNo
{
	/// <summary>
	/// All grid content is computed once, in the constructor; the form keeps no other state beyond
	/// its two controls.
	/// </summary>
	public class AlfaLicenseInfoDialog : System.Windows.Forms.Form
	{
        #region private members
        private AlfaDataSetPanel alfaLicInfoDataSetPanel;
        private AlfaButtonControl btnOK;
        private System.ComponentModel.IContainer components = null;
        #endregion private members

        #region protected methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if(disposing && ( components != null ))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.alfaLicInfoDataSetPanel = new AlfaDesign.AlfaDataSetPanel(false, false);
            this.btnOK = new BellaTra.AlfaButtonControl();
            this.SuspendLayout();
            // 
            // torlafenLicInfoDataSetPanel
            // 
            this.alfaLicInfoDataSetPanel.DataSet = null;
            this.alfaLicInfoDataSetPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.alfaLicInfoDataSetPanel.Location = new System.Drawing.Point(0, 0);
            this.alfaLicInfoDataSetPanel.Name = "torlafenLicInfoDataSetPanel";
            this.alfaLicInfoDataSetPanel.Size = new System.Drawing.Size(800, 385);
            this.alfaLicInfoDataSetPanel.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Active = false;
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.DrawPictureFrame = true;
            this.btnOK.DropDownList = null;
            this.btnOK.FlatAppearance.BorderSize = 0;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOK.Font = new System.Drawing.Font("Arial", 8.25F);
            this.btnOK.Location = new System.Drawing.Point(664, 405);
            this.btnOK.Margin = new System.Windows.Forms.Padding(4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Picture = null;
            this.btnOK.PopupAlignment = System.Windows.Forms.DockStyle.Right;
            this.btnOK.PushButton = false;
            this.btnOK.Size = new System.Drawing.Size(115, 33);
            this.btnOK.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnOK.UserData = null;
            this.btnOK.UseVisualStyleBackColor = false;
            // 
            // TorlafenLicenseInfoDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.alfaLicInfoDataSetPanel);
            this.Name = "AlfaLicenseInfoDialog";
            this.Text = "Briritor License Information Dialog";
            this.ResumeLayout(false);

		}
		#endregion

        #region private methods

        /// <summary>
        /// Constructor
        /// </summary>
        public AlfaLicenseInfoDialog(AlfaModelSource oAlfaModelSource, string sTitle, AlfaReference oLicReference)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Set after InitializeComponent so the caller's title replaces the designer's Text.
            this.Text = sTitle;
            // The database queries run synchronously here, so a slow consumption query delays the
            // dialog appearing.
            alfaLicInfoDataSetPanel.DataSet = GetLicInfoDetails(oAlfaModelSource, oLicReference);
        }

        /// <summary>
        /// Builds the grid data for the license details. If the model has no
        /// TORLAFEN_LICENSE_DETAILS class, it returns only the column layout with no rows.
        /// </summary>
        AlfaDataSet GetLicInfoDetails(AlfaModelSource oAlfaModelSource, AlfaReference oLicReference)
        {
            AlfaDataSet oDs = new AlfaDataSet();
            // The translated header texts are also the column names, and every index below is
            // looked up by these same strings.
            string sRowNo = Tr.Translate("Row Number");
            string sLicType = Tr.Translate("License Type");
            string sGName = Tr.Translate("Group Name");
            string sItemName = Tr.Translate("Item Name");
            string sIsActive = Tr.Translate("Is Active");
            string sValidFrom = Tr.Translate("Valid From");
            string sValidTo = Tr.Translate("Valid To");
            string sRenewalDays = Tr.Translate("Renewal Days");
            string sLCount = Tr.Translate("Licensed Count");
            string sECount = Tr.Translate("Exceeded Count");
            oDs.AddColumn(sRowNo, AlfaValueType.Integer, false);
            oDs.AddColumn(sLicType, AlfaValueType.String, true);
            oDs.AddColumn(sGName, AlfaValueType.String, false);
            oDs.AddColumn(sItemName, AlfaValueType.String, false);
            oDs.AddColumn(sIsActive, AlfaValueType.String, false);
            oDs.AddColumn(sValidFrom, AlfaValueType.String, false);
            oDs.AddColumn(sValidTo, AlfaValueType.String, false);
            oDs.AddColumn(sRenewalDays, AlfaValueType.String, false);
            oDs.AddColumn(sLCount, AlfaValueType.String, false);
            oDs.AddColumn(sECount, AlfaValueType.String, false);
            // Group Name is added as a column but never looked up or filled, so its cells keep
            // whatever AddEmptyRow gives them.
            int iRowNoIdx = oDs.GetColIndex(sRowNo);
            int iLicTypeIdx = oDs.GetColIndex(sLicType);
            int iItemIdx = oDs.GetColIndex(sItemName);
            int iIsActiveIdx = oDs.GetColIndex(sIsActive);
            int iValidFromIdx = oDs.GetColIndex(sValidFrom);
            int iValidToIdx = oDs.GetColIndex(sValidTo);
            int iLCountIdx = oDs.GetColIndex(sLCount);
            int iECountIdx = oDs.GetColIndex(sECount);
            int iRenewalDays = oDs.GetColIndex(sRenewalDays);

            oDs.Info = new AlfaDataSetInfo();
            oDs.Info.CreateColInfo(sRowNo, iRowNoIdx, 10, QuanoLix.HorizontalAlignment.Right);
            oDs.Info.CreateColInfo(sLicType, iLicTypeIdx, 15, true);
            oDs.Info.CreateColInfo(sItemName, iItemIdx, 150, true);
            oDs.Info.CreateColInfo(sIsActive, iIsActiveIdx,25, true);
            oDs.Info.CreateColInfo(sValidFrom, iValidFromIdx, 150, true);
            oDs.Info.CreateColInfo(sValidTo,  iValidToIdx, 150, true);
            oDs.Info.CreateColInfo(sRenewalDays, iRenewalDays, 5, true);
            oDs.Info.CreateColInfo(sLCount, iLCountIdx, 10, true);
            // Exceeded Count is filled for every row, but its column info is hidden by setting
            // IsVisible to false.
            oDs.Info.CreateColInfo(sECount, iECountIdx, 10, true).IsVisible = false;

            AlfaClass licenseDetailCls = oAlfaModelSource.FindClassByName("ALFA_LICENSE_DETAILS");
            // Without that model class the grid shows the column headers and no rows.
            if (licenseDetailCls == null) return oDs;
            string sqlString = "Select * from " + licenseDetailCls.DBTableName + " Where ALFA_LICENSE_REF in (" + oLicReference.ToSqlString() + ")";
            var oAlfaLicContDs = oAlfaModelSource.GetDataSetSql(sqlString);
            // Row numbers start at 1 and rise by one per detail row, so the third detail row shows
            // 3.
            int iRowNo = 1;
            for (int i = 0; i < oAlfaLicContDs.Rows.Count; i++)
            {
                var oNewRow = oDs.AddEmptyRow();
                AlfaLicensePolicyTypes anPolicyType;
                // The TryParse result is ignored. If POLICY_TYPE is not a member name,
                // anPolicyType keeps the enum's default value, and GetUserCount compares that
                // value against UserLoginPolicy.
                Enum.TryParse(oAlfaLicContDs.GetString(i, "POLICY_TYPE"), out anPolicyType);
                oNewRow.Values[iRowNoIdx].Set(iRowNo);
                // The raw POLICY_TYPE value is displayed, not the parsed enum.
                oNewRow.Values[iLicTypeIdx].Set(oAlfaLicContDs.GetValue(i, "POLICY_TYPE"));
                oNewRow.Values[iItemIdx].Set(oAlfaLicContDs.GetValue(i, "NAME_POLICYITEM"));
                oNewRow.Values[iValidFromIdx].Set(oAlfaLicContDs.GetValue(i, "VALID_FROM"));
                oNewRow.Values[iValidToIdx].Set(oAlfaLicContDs.GetValue(i, "VALID_TO"));
                string sActive = oAlfaLicContDs.GetString(i, "ACTIVERULE");
                // ACTIVERULE is decrypted only when non-blank; a blank value is shown as it is.
                if (!string.IsNullOrWhiteSpace(sActive))
                    sActive = AlfaSymmetricCryptographyManager.DecryptDataFromString(sActive, "");
                oNewRow.Values[iIsActiveIdx].Set(sActive);
                var oAlfaLicItm = AlfaRunTimeEnv.LicenseManager.ReadLicenseInfo(oAlfaLicContDs, i);
                // The null-conditional reads pass null to Set when ReadLicenseInfo returns null.
                oNewRow.Values[iLCountIdx].Set(oAlfaLicItm?.MaxCount);
                oNewRow.Values[iRenewalDays].Set(oAlfaLicItm?.RenewalDays);
                // The decrypted active value is passed on because GetUserCount uses it to decide
                // whether to decrypt the checksum.
                var sExceededCount = GetUserCount(oAlfaLicContDs, anPolicyType, i, sActive, oAlfaModelSource, oAlfaLicItm);
                oNewRow.Values[iECountIdx].Set(sExceededCount);
                iRowNo++;
            }
            return oDs;
        }

        /// <summary>
        /// Returns the text for the hidden Exceeded Count column. CHECKSUM is decrypted only when
        /// the row's ACTIVERULE was non-blank; otherwise the value is returned as stored. For user
        /// login policies that value is replaced by the live count, which is -1 when no count can
        /// be computed.
        /// </summary>
        string GetUserCount(AlfaDataSet oAlfaLicContDs, AlfaLicensePolicyTypes anPolicyType, int iRow, string sActive, AlfaModelSource oAlfaModelSource,
                                        AlfaLicenseItemContent oAlfaLicItm)
        {            
            string checkSum = oAlfaLicContDs.GetString(iRow, "CHECKSUM");
            if (!string.IsNullOrWhiteSpace(sActive))
                checkSum = AlfaSymmetricCryptographyManager.DecryptDataFromString(checkSum, "");
            if (anPolicyType == AlfaLicensePolicyTypes.UserLoginPolicy)
            {
                //get current user count
                var oLicRef= oAlfaLicContDs.GetReference(iRow, "REFSTR");
                checkSum = GetBalanceUserLicenseCount(oAlfaModelSource, oAlfaLicItm, oLicRef).ToString();
            }
            return checkSum;
        }

        /// <summary>
        /// Returns -1 when login auditing is off or the license item is null or has a blank
        /// consumption query. Otherwise it runs that query and reads the first row. For example, a
        /// query returning one row with a single column total = 7 yields 7.
        /// </summary>
        int GetBalanceUserLicenseCount(AlfaModelSource oAlfaModelSource, AlfaLicenseItemContent oAlfaLicItm, AlfaReference anLicRef)
        {
            int iResult = -1;
            AlfaLicenseValidations licenseValidations = new AlfaLicenseValidations(oAlfaModelSource);
            if (!licenseValidations.UserLoginAuditEnabled())
                return iResult;
            string sConsumptionQuery = string.Empty;
            if (oAlfaLicItm != null && !string.IsNullOrWhiteSpace(oAlfaLicItm.sConsumptionQuery))
                sConsumptionQuery = oAlfaLicItm.sConsumptionQuery;
            else
                return iResult;
            if (string.IsNullOrWhiteSpace(sConsumptionQuery))
                return iResult;
            // The query text is logged before it runs.
            LogHelper.WriteInfo(LogSubjects.General, "License calculation query '" + sConsumptionQuery + "'");
            AlfaDataSet oAlfaLicContDs = oAlfaModelSource.GetDataSetSql(sConsumptionQuery);
            string sColName = "icount";
            if (!oAlfaLicContDs.HasColumn(sColName))
            {
                // Falls back to the first column when the result has no column named icount.
                sColName = oAlfaLicContDs.Columns[0];
            }
            // Only row 0 is read; any further rows are ignored.
            iResult = oAlfaLicContDs.GetInt(0, sColName);
            return iResult;
        }
        #endregion
    }
}
