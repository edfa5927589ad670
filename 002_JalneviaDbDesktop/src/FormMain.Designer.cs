namespace Jalnevia.Db.Desktop
{
    partial class FormMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ctrDb = new System.Windows.Forms.ComboBox();
            this.ctrTable = new System.Windows.Forms.ComboBox();
            this.btnCopy = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.ctrCode = new System.Windows.Forms.TextBox();
            this.btnWebSite = new System.Windows.Forms.LinkLabel();
            this.ctrType = new System.Windows.Forms.ComboBox();
            this.txtProcedureName = new System.Windows.Forms.TextBox();
            this.btnSearchProcedure = new System.Windows.Forms.Button();
            this.ctrReturnType = new System.Windows.Forms.ComboBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // ctrDb
            // 
            this.ctrDb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrDb.FormattingEnabled = true;
            this.ctrDb.Items.AddRange(new object[] {
            "Select Database Type",
            "MS Access",
            "SQL Server 2000",
            "SQL Server 2005"});
            this.ctrDb.Location = new System.Drawing.Point(7, 3);
            this.ctrDb.Name = "ctrDb";
            this.ctrDb.Size = new System.Drawing.Size(170, 20);
            this.ctrDb.TabIndex = 15;
            this.ctrDb.SelectedIndexChanged += new System.EventHandler(this.ctrDb_SelectedIndexChanged);
            // 
            // ctrTable
            // 
            this.ctrTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrTable.FormattingEnabled = true;
            this.ctrTable.Location = new System.Drawing.Point(183, 3);
            this.ctrTable.Name = "ctrTable";
            this.ctrTable.Size = new System.Drawing.Size(231, 20);
            this.ctrTable.TabIndex = 16;
            this.ctrTable.SelectedIndexChanged += new System.EventHandler(this.ctrTable_SelectedIndexChanged);
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new System.Drawing.Point(501, 3);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(72, 23);
            this.btnCopy.TabIndex = 14;
            this.btnCopy.Text = "COPY CODE";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(579, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(72, 23);
            this.btnSave.TabIndex = 20;
            this.btnSave.Text = "SAVE AS";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // ctrCode
            // 
            this.ctrCode.Location = new System.Drawing.Point(7, 62);
            this.ctrCode.Multiline = true;
            this.ctrCode.Name = "ctrCode";
            this.ctrCode.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ctrCode.Size = new System.Drawing.Size(644, 413);
            this.ctrCode.TabIndex = 21;
            // 
            // btnWebSite
            // 
            this.btnWebSite.AutoSize = true;
            this.btnWebSite.Location = new System.Drawing.Point(7, 478);
            this.btnWebSite.Name = "btnWebSite";
            this.btnWebSite.Size = new System.Drawing.Size(155, 12);
            this.btnWebSite.TabIndex = 22;
            this.btnWebSite.TabStop = true;
            this.btnWebSite.Text = "Syronor DataObject WebSite";
            this.btnWebSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.btnWebSite_LinkClicked);
            // 
            // ctrType
            // 
            this.ctrType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrType.FormattingEnabled = true;
            this.ctrType.Location = new System.Drawing.Point(420, 3);
            this.ctrType.Name = "ctrType";
            this.ctrType.Size = new System.Drawing.Size(75, 20);
            this.ctrType.TabIndex = 16;
            this.ctrType.SelectedIndexChanged += new System.EventHandler(this.ctrType_SelectedIndexChanged);
            // 
            // txtProcedureName
            // 
            this.txtProcedureName.Enabled = false;
            this.txtProcedureName.Location = new System.Drawing.Point(8, 33);
            this.txtProcedureName.Name = "txtProcedureName";
            this.txtProcedureName.Size = new System.Drawing.Size(406, 21);
            this.txtProcedureName.TabIndex = 23;
            this.txtProcedureName.Text = "Enter Procedure Name Start Search";
            this.txtProcedureName.Enter += new System.EventHandler(this.txtProcedureName_Enter);
            // 
            // btnSearchProcedure
            // 
            this.btnSearchProcedure.Enabled = false;
            this.btnSearchProcedure.Location = new System.Drawing.Point(501, 33);
            this.btnSearchProcedure.Name = "btnSearchProcedure";
            this.btnSearchProcedure.Size = new System.Drawing.Size(150, 23);
            this.btnSearchProcedure.TabIndex = 14;
            this.btnSearchProcedure.Text = "Search Procedure";
            this.btnSearchProcedure.UseVisualStyleBackColor = true;
            this.btnSearchProcedure.Click += new System.EventHandler(this.btnSearchProcedure_Click);
            // 
            // ctrReturnType
            // 
            this.ctrReturnType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctrReturnType.Enabled = false;
            this.ctrReturnType.FormattingEnabled = true;
            this.ctrReturnType.Location = new System.Drawing.Point(420, 34);
            this.ctrReturnType.Name = "ctrReturnType";
            this.ctrReturnType.Size = new System.Drawing.Size(75, 20);
            this.ctrReturnType.TabIndex = 16;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(651, 479);
            this.Controls.Add(this.txtProcedureName);
            this.Controls.Add(this.btnWebSite);
            this.Controls.Add(this.ctrCode);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.ctrDb);
            this.Controls.Add(this.ctrReturnType);
            this.Controls.Add(this.ctrType);
            this.Controls.Add(this.ctrTable);
            this.Controls.Add(this.btnSearchProcedure);
            this.Controls.Add(this.btnCopy);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(667, 517);
            this.MinimumSize = new System.Drawing.Size(667, 114);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Syronor DataObject Desktop";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox ctrDb;
        private System.Windows.Forms.ComboBox ctrTable;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TextBox ctrCode;
        private System.Windows.Forms.LinkLabel btnWebSite;
        private System.Windows.Forms.ComboBox ctrType;
        private System.Windows.Forms.TextBox txtProcedureName;
        private System.Windows.Forms.Button btnSearchProcedure;
        private System.Windows.Forms.ComboBox ctrReturnType;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
