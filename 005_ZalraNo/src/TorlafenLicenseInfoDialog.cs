using System;
using QuanoLix;
using TorlafenCore;
using TorlafenCore.Licensing;
using TorlafenCore.Licensing.V3;
using TorlafenDesign;
using BellaTra;

namespace ZalraNo
{
	/// <summary>
	/// Read-only dialog listing the items of one license, one grid row per detail record.
	/// </summary>
	public class TorlafenLicenseInfoDialog : System.Windows.Forms.Form
	{
        #region private members
        private TorlafenDataSetPanel torlafenLicInfoDataSetPanel;
        private TorlafenButtonControl btnOK;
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
            this.torlafenLicInfoDataSetPanel = new TorlafenDesign.TorlafenDataSetPanel(false, false);
            this.btnOK = new BellaTra.TorlafenButtonControl();
            this.SuspendLayout();
            // 
            // torlafenLicInfoDataSetPanel
            // 
            this.torlafenLicInfoDataSetPanel.DataSet = null;
            this.torlafenLicInfoDataSetPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.torlafenLicInfoDataSetPanel.Location = new System.Drawing.Point(0, 0);
            this.torlafenLicInfoDataSetPanel.Name = "torlafenLicInfoDataSetPanel";
            this.torlafenLicInfoDataSetPanel.Size = new System.Drawing.Size(800, 385);
            this.torlafenLicInfoDataSetPanel.TabIndex = 0;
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
            this.btnOK.Type = BellaTra.TorlafenButtonControlType.Text;
            this.btnOK.UserData = null;
            this.btnOK.UseVisualStyleBackColor = false;
            // 
            // TorlafenLicenseInfoDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.torlafenLicInfoDataSetPanel);
            this.Name = "TorlafenLicenseInfoDialog";
            this.Text = "Briritor License Information Dialog";
            this.ResumeLayout(false);

		}
		#endregion

        #region private methods

        /// <summary>
        /// Constructor
        /// </summary>
        public TorlafenLicenseInfoDialog(TorlafenModelSource oTorlafenModelSource, string sTitle, TorlafenReference oLicReference)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.Text = sTitle;
            // The data set is built once here and is not refreshed while the dialog is open.
            torlafenLicInfoDataSetPanel.DataSet = GetLicInfoDetails(oTorlafenModelSource, oLicReference);
        }

        /// <summary>
        /// Builds the grid data for the license details. If the model has no
        /// TORLAFEN_LICENSE_DETAILS class, it returns only the column layout with no rows.
        /// </summary>
        TorlafenDataSet GetLicInfoDetails(TorlafenModelSource oTorlafenModelSource, TorlafenReference oLicReference)
        {
            TorlafenDataSet oDs = new TorlafenDataSet();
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
            oDs.AddColumn(sRowNo, TorlafenValueType.Int, false);
            oDs.AddColumn(sLicType, TorlafenValueType.String, true);
            oDs.AddColumn(sGName, TorlafenValueType.String, false);
            oDs.AddColumn(sItemName, TorlafenValueType.String, false);
            oDs.AddColumn(sIsActive, TorlafenValueType.String, false);
            oDs.AddColumn(sValidFrom, TorlafenValueType.String, false);
            oDs.AddColumn(sValidTo, TorlafenValueType.String, false);
            oDs.AddColumn(sRenewalDays, TorlafenValueType.String, false);
            oDs.AddColumn(sLCount, TorlafenValueType.String, false);
            oDs.AddColumn(sECount, TorlafenValueType.String, false);
            // Columns are addressed by their translated captions, so these lookups must use the
            // same strings passed to AddColumn.
            int iRowNoIdx = oDs.GetColIndex(sRowNo);
            int iLicTypeIdx = oDs.GetColIndex(sLicType);
            int iItemIdx = oDs.GetColIndex(sItemName);
            int iIsActiveIdx = oDs.GetColIndex(sIsActive);
            int iValidFromIdx = oDs.GetColIndex(sValidFrom);
            int iValidToIdx = oDs.GetColIndex(sValidTo);
            int iLCountIdx = oDs.GetColIndex(sLCount);
            int iECountIdx = oDs.GetColIndex(sECount);
            int iRenewalDays = oDs.GetColIndex(sRenewalDays);

            oDs.Info = new TorlafenDataSetInfo();
            oDs.Info.CreateColInfo(sRowNo, iRowNoIdx, 10, QuanoLix.HorizontalAlignment.Right);
            oDs.Info.CreateColInfo(sLicType, iLicTypeIdx, 15, true);
            oDs.Info.CreateColInfo(sItemName, iItemIdx, 150, true);
            oDs.Info.CreateColInfo(sIsActive, iIsActiveIdx,25, true);
            oDs.Info.CreateColInfo(sValidFrom, iValidFromIdx, 150, true);
            oDs.Info.CreateColInfo(sValidTo,  iValidToIdx, 150, true);
            oDs.Info.CreateColInfo(sRenewalDays, iRenewalDays, 5, true);
            oDs.Info.CreateColInfo(sLCount, iLCountIdx, 10, true);
            // Exceeded Count is filled for every row but kept hidden in the grid.
            oDs.Info.CreateColInfo(sECount, iECountIdx, 10, true).IsVisible = false;

            TorlafenClass licenseDetailCls = oTorlafenModelSource.FindClassByName("TORLAFEN_LICENSE_DETAILS");
            if (licenseDetailCls == null) return oDs;
            string sqlString = "Select * from " + licenseDetailCls.DBTableName + " Where TORLAFEN_LICENSE_REF in (" + oLicReference.ToSqlString() + ")";
            var oTorlafenLicContDs = oTorlafenModelSource.GetDataSetSql(sqlString);
            // Row numbers start at 1 and follow the order the query returns.
            int iRowNo = 1;
            for (int i = 0; i < oTorlafenLicContDs.Rows.Count; i++)
            {
                var oNewRow = oDs.AddEmptyRow();
                TorlafenLicensePolicyTypes anPolicyType;
                // If POLICY_TYPE does not parse, anPolicyType keeps the enum's zero value, and
                // that value is what GetUserCount sees.
                Enum.TryParse(oTorlafenLicContDs.GetString(i, "POLICY_TYPE"), out anPolicyType);
                oNewRow.Values[iRowNoIdx].Set(iRowNo);
                // The grid shows the raw POLICY_TYPE text, not the parsed enum.
                oNewRow.Values[iLicTypeIdx].Set(oTorlafenLicContDs.GetValue(i, "POLICY_TYPE"));
                oNewRow.Values[iItemIdx].Set(oTorlafenLicContDs.GetValue(i, "NAME_POLICYITEM"));
                oNewRow.Values[iValidFromIdx].Set(oTorlafenLicContDs.GetValue(i, "VALID_FROM"));
                oNewRow.Values[iValidToIdx].Set(oTorlafenLicContDs.GetValue(i, "VALID_TO"));
                // ACTIVERULE is decrypted only when non-blank; blank values are shown as they are.
                string sActive = oTorlafenLicContDs.GetString(i, "ACTIVERULE");
                if (!string.IsNullOrWhiteSpace(sActive))
                    sActive = TorlafenSymmetricCryptographyManager.DecryptDataFromString(sActive, "");
                oNewRow.Values[iIsActiveIdx].Set(sActive);
                var oTorlafenLicItm = TorlafenRunTimeEnv.LicenseManager.ReadLicenseInfo(oTorlafenLicContDs, i);
                // When no item content could be read, the count and renewal cells are set to null.
                oNewRow.Values[iLCountIdx].Set(oTorlafenLicItm?.MaxCount);
                oNewRow.Values[iRenewalDays].Set(oTorlafenLicItm?.RenewalDays);
                var sExceededCount = GetUserCount(oTorlafenLicContDs, anPolicyType, i, sActive, oTorlafenModelSource, oTorlafenLicItm);
                oNewRow.Values[iECountIdx].Set(sExceededCount);
                iRowNo++;
            }
            return oDs;
        }

        /// <summary>
        /// Returns the hidden Exceeded Count text. This is the CHECKSUM value, or the current user
        /// count for UserCount policies.
        /// </summary>
        string GetUserCount(TorlafenDataSet oTorlafenLicContDs, TorlafenLicensePolicyTypes anPolicyType, int iRow, string sActive, TorlafenModelSource oTorlafenModelSource,
                                        TorlafenLicenseItemContent oTorlafenLicItm)
        {            
            string checkSum = oTorlafenLicContDs.GetString(iRow, "CHECKSUM");
            // CHECKSUM is decrypted only when the row's ACTIVERULE text was non-blank. Otherwise
            // the stored value is returned unchanged.
            if (!string.IsNullOrWhiteSpace(sActive))
                checkSum = TorlafenSymmetricCryptographyManager.DecryptDataFromString(checkSum, "");
            if (anPolicyType == TorlafenLicensePolicyTypes.UserCount)
            {
                //get current user count
                var oLicRef= oTorlafenLicContDs.GetReference(iRow, "REFSTR");
                // For UserCount rows the checksum is replaced, so -1 appears when no count can be
                // computed.
                checkSum = GetBalanceUserLicenseCount(oTorlafenModelSource, oTorlafenLicItm, oLicRef).ToString();
            }
            return checkSum;
        }

        /// <summary>
        /// Runs the item's consumption query and returns the count from its first row. Returns -1
        /// when login auditing is off or the item has no query.
        /// </summary>
        int GetBalanceUserLicenseCount(TorlafenModelSource oTorlafenModelSource, TorlafenLicenseItemContent oTorlafenLicItm, TorlafenReference anLicRef)
        {
            int iResult = -1;
            TorlafenLicenseValidations licenseValidations = new TorlafenLicenseValidations(oTorlafenModelSource);
            if (!licenseValidations.UserLoginAuditEnabled())
                return iResult;
            string sConsumptionQuery = string.Empty;
            if (oTorlafenLicItm != null && !string.IsNullOrWhiteSpace(oTorlafenLicItm.sConsumptionQuery))
                sConsumptionQuery = oTorlafenLicItm.sConsumptionQuery;
            else
                return iResult;
            if (string.IsNullOrWhiteSpace(sConsumptionQuery))
                return iResult;
            LogHelper.WriteInfo(LogSubjects.Super, "License calculation query '" + sConsumptionQuery + "'");
            TorlafenDataSet oTorlafenLicContDs = oTorlafenModelSource.GetDataSetSql(sConsumptionQuery);
            string sColName = "icount";
            // Falls back to the first column when there is no "icount" column, so any single-value
            // query can be used.
            if (!oTorlafenLicContDs.HasColumn(sColName))
            {
                sColName = oTorlafenLicContDs.Columns[0];
            }
            // Only row 0 of the result is read.
            iResult = oTorlafenLicContDs.GetInt(0, sColName);
            return iResult;
        }
        #endregion
    }
}
