namespace PeldaZo
{
	partial class ManageDatabaseDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ManageDatabaseDialog ) );
			this.pnlInfo = new System.Windows.Forms.Panel();
			this.btnMakePrimary = new System.Windows.Forms.Button();
			this.lstInstanceUsers = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colEmail = new System.Windows.Forms.ColumnHeader();
			this.btnDeleteAdministrator = new System.Windows.Forms.Button();
			this.btnEditAdministrator = new System.Windows.Forms.Button();
			this.btnNewAdministrator = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.btnSave = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.lblInstanceID = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.txtFriendlyName = new System.Windows.Forms.TextBox();
			this.lblInfo = new System.Windows.Forms.Label();
			this.cboInstance = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lblDatabaseName = new System.Windows.Forms.Label();
			this.btnExit = new System.Windows.Forms.Button();
			this.btnNewInstance = new System.Windows.Forms.Button();
			this.pnlInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlInfo
			// 
			this.pnlInfo.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.pnlInfo.Controls.Add( this.btnMakePrimary );
			this.pnlInfo.Controls.Add( this.lstInstanceUsers );
			this.pnlInfo.Controls.Add( this.btnDeleteAdministrator );
			this.pnlInfo.Controls.Add( this.btnEditAdministrator );
			this.pnlInfo.Controls.Add( this.btnNewAdministrator );
			this.pnlInfo.Controls.Add( this.label2 );
			this.pnlInfo.Controls.Add( this.btnSave );
			this.pnlInfo.Controls.Add( this.label9 );
			this.pnlInfo.Controls.Add( this.lblInstanceID );
			this.pnlInfo.Controls.Add( this.label11 );
			this.pnlInfo.Controls.Add( this.txtFriendlyName );
			this.pnlInfo.Location = new System.Drawing.Point( 16, 98 );
			this.pnlInfo.Name = "pnlInfo";
			this.pnlInfo.Size = new System.Drawing.Size( 479, 314 );
			this.pnlInfo.TabIndex = 20;
			this.pnlInfo.Visible = false;
			// 
			// btnMakePrimary
			// 
			this.btnMakePrimary.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnMakePrimary.Enabled = false;
			this.btnMakePrimary.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnMakePrimary.ForeColor = System.Drawing.Color.Black;
			this.btnMakePrimary.Location = new System.Drawing.Point( 359, 210 );
			this.btnMakePrimary.Name = "btnMakePrimary";
			this.btnMakePrimary.Size = new System.Drawing.Size( 117, 26 );
			this.btnMakePrimary.TabIndex = 24;
			this.btnMakePrimary.Text = "Make Primary";
			this.btnMakePrimary.UseVisualStyleBackColor = false;
			this.btnMakePrimary.Click += new System.EventHandler( this.btnMakePrimary_Click );
			// 
			// lstInstanceUsers
			// 
			this.lstInstanceUsers.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
			this.colName,
			this.colEmail} );
			this.lstInstanceUsers.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lstInstanceUsers.FullRowSelect = true;
			this.lstInstanceUsers.HideSelection = false;
			this.lstInstanceUsers.Location = new System.Drawing.Point( 7, 123 );
			this.lstInstanceUsers.MultiSelect = false;
			this.lstInstanceUsers.Name = "lstInstanceUsers";
			this.lstInstanceUsers.Size = new System.Drawing.Size( 346, 188 );
			this.lstInstanceUsers.TabIndex = 23;
			this.lstInstanceUsers.UseCompatibleStateImageBehavior = false;
			this.lstInstanceUsers.View = System.Windows.Forms.View.Details;
			this.lstInstanceUsers.SelectedIndexChanged += new System.EventHandler( this.lstInstanceUsers_SelectedIndexChanged );
			// 
			// colName
			// 
			this.colName.Text = "Name";
			this.colName.Width = 140;
			// 
			// colEmail
			// 
			this.colEmail.Text = "Email";
			this.colEmail.Width = 200;
			// 
			// btnDeleteAdministrator
			// 
			this.btnDeleteAdministrator.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnDeleteAdministrator.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnDeleteAdministrator.ForeColor = System.Drawing.Color.Black;
			this.btnDeleteAdministrator.Location = new System.Drawing.Point( 359, 181 );
			this.btnDeleteAdministrator.Name = "btnDeleteAdministrator";
			this.btnDeleteAdministrator.Size = new System.Drawing.Size( 117, 26 );
			this.btnDeleteAdministrator.TabIndex = 22;
			this.btnDeleteAdministrator.Text = "Delete Account";
			this.btnDeleteAdministrator.UseVisualStyleBackColor = false;
			this.btnDeleteAdministrator.Click += new System.EventHandler( this.btnDeleteAdministrator_Click );
			// 
			// btnEditAdministrator
			// 
			this.btnEditAdministrator.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnEditAdministrator.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnEditAdministrator.ForeColor = System.Drawing.Color.Black;
			this.btnEditAdministrator.Location = new System.Drawing.Point( 359, 152 );
			this.btnEditAdministrator.Name = "btnEditAdministrator";
			this.btnEditAdministrator.Size = new System.Drawing.Size( 117, 26 );
			this.btnEditAdministrator.TabIndex = 21;
			this.btnEditAdministrator.Text = "Edit Account";
			this.btnEditAdministrator.UseVisualStyleBackColor = false;
			this.btnEditAdministrator.Click += new System.EventHandler( this.btnEditAdministrator_Click );
			// 
			// btnNewAdministrator
			// 
			this.btnNewAdministrator.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnNewAdministrator.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnNewAdministrator.ForeColor = System.Drawing.Color.Black;
			this.btnNewAdministrator.Location = new System.Drawing.Point( 359, 123 );
			this.btnNewAdministrator.Name = "btnNewAdministrator";
			this.btnNewAdministrator.Size = new System.Drawing.Size( 117, 26 );
			this.btnNewAdministrator.TabIndex = 20;
			this.btnNewAdministrator.Text = "New Account";
			this.btnNewAdministrator.UseVisualStyleBackColor = false;
			this.btnNewAdministrator.Click += new System.EventHandler( this.btnNewAdministrator_Click );
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font( "Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label2.Location = new System.Drawing.Point( 4, 104 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 178, 17 );
			this.label2.TabIndex = 18;
			this.label2.Text = "Instance Local Administrators";
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnSave.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnSave.ForeColor = System.Drawing.Color.Black;
			this.btnSave.Image = ( (System.Drawing.Image)( resources.GetObject( "btnSave.Image" ) ) );
			this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnSave.Location = new System.Drawing.Point( 359, 64 );
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size( 117, 26 );
			this.btnSave.TabIndex = 17;
			this.btnSave.Text = "Rename";
			this.btnSave.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.btnSave.UseVisualStyleBackColor = false;
			this.btnSave.Click += new System.EventHandler( this.btnSave_Click );
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Font = new System.Drawing.Font( "Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label9.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label9.Location = new System.Drawing.Point( 4, 4 );
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size( 71, 17 );
			this.label9.TabIndex = 0;
			this.label9.Text = "Instance ID";
			// 
			// lblInstanceID
			// 
			this.lblInstanceID.AutoSize = true;
			this.lblInstanceID.Font = new System.Drawing.Font( "Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblInstanceID.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lblInstanceID.Location = new System.Drawing.Point( 19, 20 );
			this.lblInstanceID.Name = "lblInstanceID";
			this.lblInstanceID.Size = new System.Drawing.Size( 52, 17 );
			this.lblInstanceID.TabIndex = 1;
			this.lblInstanceID.Text = "label10";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Font = new System.Drawing.Font( "Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label11.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label11.Location = new System.Drawing.Point( 4, 45 );
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size( 94, 17 );
			this.label11.TabIndex = 2;
			this.label11.Text = "Instance Name";
			// 
			// txtFriendlyName
			// 
			this.txtFriendlyName.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtFriendlyName.Font = new System.Drawing.Font( "Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.txtFriendlyName.Location = new System.Drawing.Point( 7, 64 );
			this.txtFriendlyName.Name = "txtFriendlyName";
			this.txtFriendlyName.Size = new System.Drawing.Size( 346, 26 );
			this.txtFriendlyName.TabIndex = 3;
			this.txtFriendlyName.TextChanged += new System.EventHandler( this.txtFriendlyName_TextChanged );
			// 
			// lblInfo
			// 
			this.lblInfo.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.lblInfo.Location = new System.Drawing.Point( 42, 213 );
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size( 424, 19 );
			this.lblInfo.TabIndex = 21;
			this.lblInfo.Text = "Information Message";
			this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cboInstance
			// 
			this.cboInstance.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.cboInstance.Font = new System.Drawing.Font( "Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.cboInstance.FormattingEnabled = true;
			this.cboInstance.Location = new System.Drawing.Point( 16, 64 );
			this.cboInstance.Name = "cboInstance";
			this.cboInstance.Size = new System.Drawing.Size( 351, 28 );
			this.cboInstance.TabIndex = 19;
			this.cboInstance.SelectedIndexChanged += new System.EventHandler( this.cboInstance_SelectedIndexChanged );
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font( "Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label1.ForeColor = System.Drawing.SystemColors.GrayText;
			this.label1.Location = new System.Drawing.Point( 12, 38 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 77, 21 );
			this.label1.TabIndex = 23;
			this.label1.Text = "Database:";
			// 
			// lblDatabaseName
			// 
			this.lblDatabaseName.AutoSize = true;
			this.lblDatabaseName.Font = new System.Drawing.Font( "Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblDatabaseName.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lblDatabaseName.Location = new System.Drawing.Point( 89, 38 );
			this.lblDatabaseName.Name = "lblDatabaseName";
			this.lblDatabaseName.Size = new System.Drawing.Size( 147, 21 );
			this.lblDatabaseName.TabIndex = 24;
			this.lblDatabaseName.Text = "lblDatabaseName";
			// 
			// btnExit
			// 
			this.btnExit.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnExit.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnExit.ForeColor = System.Drawing.Color.Black;
			this.btnExit.Image = global::PeldaZo.Properties.Resources.accept;
			this.btnExit.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnExit.Location = new System.Drawing.Point( 375, 418 );
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size( 120, 31 );
			this.btnExit.TabIndex = 22;
			this.btnExit.Text = "Close";
			this.btnExit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.btnExit.UseVisualStyleBackColor = false;
			this.btnExit.Click += new System.EventHandler( this.btnExit_Click );
			// 
			// btnNewInstance
			// 
			this.btnNewInstance.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnNewInstance.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnNewInstance.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnNewInstance.ForeColor = System.Drawing.Color.Black;
			this.btnNewInstance.Image = global::PeldaZo.Properties.Resources._16_em_plus;
			this.btnNewInstance.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnNewInstance.Location = new System.Drawing.Point( 373, 64 );
			this.btnNewInstance.Name = "btnNewInstance";
			this.btnNewInstance.Size = new System.Drawing.Size( 120, 28 );
			this.btnNewInstance.TabIndex = 0;
			this.btnNewInstance.Text = "New Instance";
			this.btnNewInstance.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnNewInstance.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.btnNewInstance.UseVisualStyleBackColor = false;
			this.btnNewInstance.Click += new System.EventHandler( this.btnNewInstance_Click );
			// 
			// ManageDatabaseDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size( 507, 461 );
			this.Controls.Add( this.lblDatabaseName );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.btnExit );
			this.Controls.Add( this.cboInstance );
			this.Controls.Add( this.btnNewInstance );
			this.Controls.Add( this.pnlInfo );
			this.Controls.Add( this.lblInfo );
			this.Font = new System.Drawing.Font( "Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.Name = "ManageDatabaseDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Manage Database";
			this.pnlInfo.ResumeLayout( false );
			this.pnlInfo.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Button btnNewInstance;
		private System.Windows.Forms.Panel pnlInfo;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label lblInstanceID;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox txtFriendlyName;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.ComboBox cboInstance;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblDatabaseName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListView lstInstanceUsers;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colEmail;
		private System.Windows.Forms.Button btnDeleteAdministrator;
		private System.Windows.Forms.Button btnEditAdministrator;
		private System.Windows.Forms.Button btnNewAdministrator;
		private System.Windows.Forms.Button btnMakePrimary;
	}
}
