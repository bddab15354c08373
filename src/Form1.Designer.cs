namespace Welnovel
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.lblClient = new System.Windows.Forms.Label();
            this.cmbClients = new System.Windows.Forms.ComboBox();
            this.lblYear = new System.Windows.Forms.Label();
            this.cmbYears = new System.Windows.Forms.ComboBox();
            this.btnSync = new System.Windows.Forms.Button();
            this.lblCompanyName = new System.Windows.Forms.Label();
            this.txtCompanyName = new System.Windows.Forms.TextBox();
            this.btnAddClient = new System.Windows.Forms.Button();
            this.lblLedgerName = new System.Windows.Forms.Label();
            this.txtLedgerName = new System.Windows.Forms.TextBox();
            this.btnLedgerPdf = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(12, 15);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Text = "User name";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(130, 12);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(200, 20);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 43);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(130, 40);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(200, 20);
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(340, 38);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(110, 24);
            this.btnLogin.Text = "Log in";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // lblClient
            // 
            this.lblClient.AutoSize = true;
            this.lblClient.Location = new System.Drawing.Point(12, 83);
            this.lblClient.Name = "lblClient";
            this.lblClient.Text = "Client";
            // 
            // cmbClients
            // 
            this.cmbClients.DisplayMember = "tallyname";
            this.cmbClients.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbClients.Location = new System.Drawing.Point(130, 80);
            this.cmbClients.Name = "cmbClients";
            this.cmbClients.Size = new System.Drawing.Size(200, 21);
            // 
            // lblYear
            // 
            this.lblYear.AutoSize = true;
            this.lblYear.Location = new System.Drawing.Point(12, 111);
            this.lblYear.Name = "lblYear";
            this.lblYear.Text = "Financial year";
            // 
            // cmbYears
            // 
            this.cmbYears.DisplayMember = "yearname";
            this.cmbYears.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbYears.Location = new System.Drawing.Point(130, 108);
            this.cmbYears.Name = "cmbYears";
            this.cmbYears.Size = new System.Drawing.Size(200, 21);
            // 
            // btnSync
            // 
            this.btnSync.Location = new System.Drawing.Point(340, 106);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(110, 24);
            this.btnSync.Text = "Sync";
            this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
            // 
            // lblCompanyName
            // 
            this.lblCompanyName.AutoSize = true;
            this.lblCompanyName.Location = new System.Drawing.Point(12, 151);
            this.lblCompanyName.Name = "lblCompanyName";
            this.lblCompanyName.Text = "Tally company name";
            // 
            // txtCompanyName
            // 
            this.txtCompanyName.Location = new System.Drawing.Point(130, 148);
            this.txtCompanyName.Name = "txtCompanyName";
            this.txtCompanyName.Size = new System.Drawing.Size(200, 20);
            // 
            // btnAddClient
            // 
            this.btnAddClient.Location = new System.Drawing.Point(340, 146);
            this.btnAddClient.Name = "btnAddClient";
            this.btnAddClient.Size = new System.Drawing.Size(110, 24);
            this.btnAddClient.Text = "Add client";
            this.btnAddClient.Click += new System.EventHandler(this.btnAddClient_Click);
            // 
            // lblLedgerName
            // 
            this.lblLedgerName.AutoSize = true;
            this.lblLedgerName.Location = new System.Drawing.Point(12, 191);
            this.lblLedgerName.Name = "lblLedgerName";
            this.lblLedgerName.Text = "Ledger name";
            // 
            // txtLedgerName
            // 
            this.txtLedgerName.Location = new System.Drawing.Point(130, 188);
            this.txtLedgerName.Name = "txtLedgerName";
            this.txtLedgerName.Size = new System.Drawing.Size(200, 20);
            // 
            // btnLedgerPdf
            // 
            this.btnLedgerPdf.Location = new System.Drawing.Point(340, 186);
            this.btnLedgerPdf.Name = "btnLedgerPdf";
            this.btnLedgerPdf.Size = new System.Drawing.Size(110, 24);
            this.btnLedgerPdf.Text = "Ledger PDF";
            this.btnLedgerPdf.Click += new System.EventHandler(this.btnLedgerPdf_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 228);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(440, 40);
            this.lblStatus.Text = "Log in to see the clients.";
            // 
            // Form1
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 275);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.lblClient);
            this.Controls.Add(this.cmbClients);
            this.Controls.Add(this.lblYear);
            this.Controls.Add(this.cmbYears);
            this.Controls.Add(this.btnSync);
            this.Controls.Add(this.lblCompanyName);
            this.Controls.Add(this.txtCompanyName);
            this.Controls.Add(this.btnAddClient);
            this.Controls.Add(this.lblLedgerName);
            this.Controls.Add(this.txtLedgerName);
            this.Controls.Add(this.btnLedgerPdf);
            this.Controls.Add(this.lblStatus);
            this.Name = "Form1";
            this.Text = "Welnovel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Label lblClient;
        private System.Windows.Forms.ComboBox cmbClients;
        private System.Windows.Forms.Label lblYear;
        private System.Windows.Forms.ComboBox cmbYears;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.Label lblCompanyName;
        private System.Windows.Forms.TextBox txtCompanyName;
        private System.Windows.Forms.Button btnAddClient;
        private System.Windows.Forms.Label lblLedgerName;
        private System.Windows.Forms.TextBox txtLedgerName;
        private System.Windows.Forms.Button btnLedgerPdf;
        private System.Windows.Forms.Label lblStatus;
    }
}
