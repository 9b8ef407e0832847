/*
 * Shows the global administrator users of the database reached through the DBInterface property
 * and lets the operator add, edit, soft-delete and promote one of them to primary. The Load
 * handler fills the list through RefreshUsers, or shows "N/A" and disables the controls when no
 * DBInterface was supplied. RefreshUsers is the one place that rebuilds the list items and records
 * primaryGlobalAdmin, which the delete and make-primary handlers compare against by UserID. Each
 * list item carries its user in Tag, and the handlers read the selected user back from it. A
 * selection change enables the per-user buttons, and every refresh disables them again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PeldaZo.AutoTraq.DBO;

namespace PeldaZo
{
    public class ManageGlobalAdminsDialog : Form
    {
        #region ManageGlobalAdminsDialog METHODS
        /// <summary>
        /// Load is subscribed here, so a DBInterface assigned after construction but before the
        /// form is shown is already in place when Load runs.
        /// </summary>
        public ManageGlobalAdminsDialog()
        {
            InitializeComponent();

            this.Load += new EventHandler(ManageGlobalAdminsDialog_Load);
        }

        /// <summary>
        /// Passing null to RefreshUsers means loading never assigns a primary; it only shows the
        /// one already stored.
        /// </summary>
        void ManageGlobalAdminsDialog_Load(object sender, EventArgs e)
        {
            if (DBInterface != null)
            {
                this.lblDatabase.Text = DBInterface.DatabaseName;

                this.RefreshUsers(null);
            }
            else
            {
                this.lblDatabase.Text = "N/A";

                this.lstInstanceUsers.Enabled = false;
                this.btnNewAdministrator.Enabled = false;
                this.btnEditAdministrator.Enabled = false;
                this.btnDeleteAdministrator.Enabled = false;
            }
        }

        /// <summary>
        /// Deleted users stay in the list but are drawn gray and struck out, which is why the
        /// delete handler checks IsUserDeleted again before acting. A null e-mail address becomes
        /// an empty column rather than a null subitem.
        /// </summary>
        ListViewItem MakeUserListItem(DBO.Users.IUser user)
        {
            ListViewItem lvi = new ListViewItem();

            lvi.Tag = user;
            lvi.Text = user.GetFullName();
            lvi.SubItems.Add(user.GetPrimaryEmailAddress() ?? "");

            if ( DBInterface.UserFactory.IsUserDeleted(user) )
            {
                lvi.ForeColor = System.Drawing.SystemColors.GrayText;
                lvi.Font = new System.Drawing.Font(lvi.Font, System.Drawing.FontStyle.Strikeout);
            }

            return lvi;
        }
        #endregion

        #region ManageGlobalAdminsDialog PROPERTIES
        /// <summary>
        /// Must be set before the form loads; every handler and each EditUserDialog opened here use
        /// it.
        /// </summary>
        public DBInterface DBInterface { get; set; }
        #endregion

        #region ManageGlobalAdminsDialog EVENT HANDLERS
        void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Any result other than Cancel refreshes with dlg.User, so if no primary exists yet
        /// RefreshUsers makes the newly created admin the primary.
        /// </summary>
        void btnNewAdministrator_Click(object sender, EventArgs e)
        {
            EditUserDialog dlg = new EditUserDialog();
            dlg.DBInterface = DBInterface;
            dlg.UserType = AutoTraq.DBO.UserType.GlobalAdmin;
            dlg.DatabaseInstance = new DBInstanceObject(Guid.Empty, "");
            dlg.User = null;

            if (dlg.ShowDialog(this) != DialogResult.Cancel)
            {
                this.RefreshUsers(dlg.User);
            }
        }

        /// <summary>
        /// MultiSelect is off, so only the first selected item matters; a Tag that is not an IUser
        /// yields null and keeps the buttons disabled.
        /// </summary>
        void lstInstanceUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            DBO.Users.IUser user = null;

            if (lstInstanceUsers.SelectedItems.Count > 0)
                user = lstInstanceUsers.SelectedItems[0].Tag as DBO.Users.IUser;

            this.btnEditAdministrator.Enabled = (user != null);
            this.btnDeleteAdministrator.Enabled = (user != null);
            this.btnMakePrimary.Enabled = (user != null);
        }

        /// <summary>
        /// Refreshes with null, so editing an admin never assigns the primary role, even when none
        /// exists.
        /// </summary>
        void btnEditAdministrator_Click(object sender, EventArgs e)
        {
            DBO.Users.IUser user = null;

            if (lstInstanceUsers.SelectedItems.Count > 0)
                user = lstInstanceUsers.SelectedItems[0].Tag as DBO.Users.IUser;

            if (user != null)
            {
                EditUserDialog dlg = new EditUserDialog();
                dlg.DBInterface = DBInterface;
                dlg.UserType = AutoTraq.DBO.UserType.GlobalAdmin;
                dlg.DatabaseInstance = new DBInstanceObject(Guid.Empty, "");
                dlg.User = user;

                if (dlg.ShowDialog(this) != DialogResult.Cancel)
                {
                    this.RefreshUsers(null);
                }
            }
        }

        /// <summary>
        /// An admin who is already deleted is silently ignored. If any database call throws, only
        /// the error message is shown and the list is not refreshed.
        /// </summary>
        void btnDeleteAdministrator_Click(object sender, EventArgs e)
        {
            DBO.Users.IUser admin = null;

            if (lstInstanceUsers.SelectedItems.Count > 0)
                admin = lstInstanceUsers.SelectedItems[0].Tag as DBO.Users.IUser;

            if (admin != null)
            {
                // The primary is identified by UserID. That field is set only by RefreshUsers, so
                // it reflects the primary as of the last refresh; with none, any admin may go.
                if ( this.primaryGlobalAdmin == null || !this.primaryGlobalAdmin.UserID.Equals(admin.UserID) )
                {
                    try
                    {
                        // Only mark as deleted if the user has not already been deleted!
                        if (!this.DBInterface.UserFactory.IsUserDeleted(admin))
                        {
                            // The returned user is checked again rather than trusting the call. If
                            // it still reads as not deleted, the failure message is shown and the
                            // list is left as it was.
                            admin = DBInterface.MarkUserDeleted(Guid.Empty, admin, DateTimeOffset.Now);

                            if (DBInterface.UserFactory.IsUserDeleted(admin))
                            {
                                MessageBox.Show("The selected administrator was successfully deleted!", "Admin Deleted", MessageBoxButtons.OK, MessageBoxIcon.Information);

                                this.RefreshUsers(null);
                            }
                            else
                                MessageBox.Show("The selected administrator could not be deleted at this time!", "Admin NOT Deleted", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("There was an error deleting the selected administrator.\r\n\r\n" + ex.Message, "Admin NOT Deleted", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("The primary global administrator cannot be deleted.\r\n\r\n" +
                        "If you would like to delete this user, first create a new global administrator " +
                        "then make it primary. Then you will be able to delete this administrator account.",
                        "Cannot Delete Primary Global Administrator",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        void btnMakePrimary_Click(object sender, EventArgs e)
        {
            DBO.Users.IUser admin = null;

            if (lstInstanceUsers.SelectedItems.Count > 0)
                admin = lstInstanceUsers.SelectedItems[0].Tag as DBO.Users.IUser;

            if (admin != null)
            {
                // Comparison is by UserID rather than by reference, because the list items are
                // rebuilt on every refresh and the selected object is a different instance from
                // primaryGlobalAdmin. Choosing the current primary does nothing and shows no
                // message; with no primary yet, any admin may be chosen.
                if (this.primaryGlobalAdmin == null || !this.primaryGlobalAdmin.UserID.Equals(admin.UserID))
                {
                    // Exceptions from these database calls are not caught here. The new primary is
                    // then read back from the database and compared with the chosen UserID to
                    // confirm the change.
                    this.DBInterface.MarkUserPrimary(Guid.Empty, admin);

                    // Captured before RefreshUsers runs, because the refresh overwrites
                    // primaryGlobalAdmin with the newly promoted user.
                    var oldAdmin = this.primaryGlobalAdmin;
                    var newPrimaryGlobalAdminGUID = this.DBInterface.GetPrimaryGlobalAdmin();
                    string dbName = this.DBInterface.DatabaseName;

                    // Confirm the primary global admin was set!
                    if (newPrimaryGlobalAdminGUID != null && newPrimaryGlobalAdminGUID.Value.Equals(admin.UserID))
                    {
                        // Must run before the history entries, since the promotion entry below
                        // uses primaryGlobalAdmin as RefreshUsers set it.
                        this.RefreshUsers(null);

                        if (oldAdmin != null)
                            this.DBInterface.RecordUserHistory(Guid.Empty, oldAdmin, false, false, false, "REMOVED PRIMARY GLOBAL ADMIN STATUS");

                        this.DBInterface.RecordUserHistory(Guid.Empty, this.primaryGlobalAdmin, false, false, false, "PROMOTED TO PRIMARY GLOBAL ADMIN");

                        // send e-mail confirmation?
                        if (SendUpdatedPrimaryAccountEmailNotification(dbName, admin))
                        {
                            MessageBox.Show(admin.GetFullName() + " was successfully designated as the primary global administrator for the database: " + dbName + "!\r\n\r\n" +
                                "The user was notified of the designation at the following e-mail address: " + admin.GetPrimaryEmailAddress(),
                                "Primary Global Administrator Updated",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            // The designation has already succeeded at this point; the e-mail
                            // result only changes the icon and wording of the message.
                            MessageBox.Show(admin.GetFullName() + " was successfully designated as the primary global administrator for the database: " + dbName + "!\r\n\r\n" +
                                "The designation was successful but the user could not be notified at the following address: " + admin.GetPrimaryEmailAddress(),
                                "Primary Global Administrator Updated",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    else
                    {
                        MessageBox.Show(admin.GetFullName() + " was not designated as the primary global administrator for the database: " + dbName + ".\r\n\r\n" +
                            "The operation failed!",
                            "Operation Failed",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the templated message to the user's primary address, filling in the FULLNAME and
        /// DATABASE variables. Any exception is swallowed and turned into false, so callers learn
        /// only whether sending succeeded.
        /// </summary>
        bool SendUpdatedPrimaryAccountEmailNotification(string dbName, DBO.Users.IUser userInfo)
        {
            try
            {
                DNQ.API.Mail.MailService ms = new DNQ.API.Mail.MailService();
                DNQ.API.Mail.Message msg = new DNQ.API.Mail.Message();

                msg.Project = "autotraq";
                msg.Template = "tt-at3-primary-global-admin-updated";
                msg.SetTag("autotraq");
                msg.SetTag("bridetra");
                msg.SetTag("primaryglobaladmin");

                msg.SetVariable("FULLNAME", userInfo.GetFullName());
                msg.SetVariable("DATABASE", dbName);

                ms.SendMessage(userInfo.GetPrimaryEmailAddress(), msg);

                return true; // success!
            }
            catch (Exception)
            {
            }
            return false; // failure...
        }
        #endregion

        #region ManageGlobalAdminsDialog CLASS METHODS

        /// <summary>
        /// When no primary is stored and a new user is given, that user is marked primary first.
        /// For example, the first admin created on an empty database is promoted and shown in bold.
        /// The list is then rebuilt from all users, keeping only IGlobalAdminUser instances.
        /// primaryGlobalAdmin is assigned only when a listed admin matches the GUID; otherwise it
        /// keeps its earlier value.
        /// </summary>
        void RefreshUsers(DBO.Users.IUser newUser)
        {
            Guid? primaryGlobalAdminGUID = this.DBInterface.GetPrimaryGlobalAdmin();

            if (!primaryGlobalAdminGUID.HasValue && newUser != null)
            {
                // set the new user as global admin as there are currently no global admins for this instance yet...
                this.DBInterface.MarkUserPrimary(Guid.Empty, newUser);

                primaryGlobalAdminGUID = (Guid)newUser.UserID;
            }

            lstInstanceUsers.Items.Clear();

            var users = this.DBInterface.GetUsers(Guid.Empty);

            foreach (DBO.Users.IUser user in users)
            {
                if (user is AutoTraq.DBO.IGlobalAdminUser)
                {
                    ListViewItem lvi = this.MakeUserListItem(user);
                    lstInstanceUsers.Items.Add(lvi);

                    if (primaryGlobalAdminGUID.HasValue && user.UserID.Equals(primaryGlobalAdminGUID.Value))
                    {
                        this.primaryGlobalAdmin = user;

                        // The Font(Font, FontStyle) constructor replaces the style rather than
                        // adding to it, so a deleted primary is shown bold without the strikeout.
                        lvi.Font = new System.Drawing.Font(lvi.Font, System.Drawing.FontStyle.Bold);
                    }
                }
            }

            // With nothing selected, the buttons are disabled explicitly to match the empty
            // selection.
            lstInstanceUsers.SelectedItems.Clear();

            // remove/reset user ops...
            this.btnDeleteAdministrator.Enabled = false;
            this.btnEditAdministrator.Enabled = false;
            this.btnMakePrimary.Enabled = false;
        }
        #endregion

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

        /// <summary>
        /// The list uses details view with single, full-row selection, which fits the handlers
        /// reading SelectedItems[0]. HideSelection is off, so the chosen row stays highlighted
        /// while a button has focus.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManageGlobalAdminsDialog));
            this.lstInstanceUsers = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colEmail = new System.Windows.Forms.ColumnHeader();
            this.btnDeleteAdministrator = new System.Windows.Forms.Button();
            this.btnEditAdministrator = new System.Windows.Forms.Button();
            this.btnNewAdministrator = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblDatabase = new System.Windows.Forms.Label();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnMakePrimary = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstInstanceUsers
            // 
            this.lstInstanceUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colEmail});
            this.lstInstanceUsers.FullRowSelect = true;
            this.lstInstanceUsers.HideSelection = false;
            this.lstInstanceUsers.Location = new System.Drawing.Point(12, 73);
            this.lstInstanceUsers.MultiSelect = false;
            this.lstInstanceUsers.Name = "lstInstanceUsers";
            this.lstInstanceUsers.Size = new System.Drawing.Size(363, 188);
            this.lstInstanceUsers.TabIndex = 29;
            this.lstInstanceUsers.UseCompatibleStateImageBehavior = false;
            this.lstInstanceUsers.View = System.Windows.Forms.View.Details;
            this.lstInstanceUsers.SelectedIndexChanged += new System.EventHandler(this.lstInstanceUsers_SelectedIndexChanged);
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
            this.btnDeleteAdministrator.Location = new System.Drawing.Point(381, 131);
            this.btnDeleteAdministrator.Name = "btnDeleteAdministrator";
            this.btnDeleteAdministrator.Size = new System.Drawing.Size(117, 26);
            this.btnDeleteAdministrator.TabIndex = 27;
            this.btnDeleteAdministrator.Text = "Delete Account";
            this.btnDeleteAdministrator.UseVisualStyleBackColor = false;
            this.btnDeleteAdministrator.Click += new System.EventHandler(this.btnDeleteAdministrator_Click);
            // 
            // btnEditAdministrator
            // 
            this.btnEditAdministrator.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnEditAdministrator.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnEditAdministrator.ForeColor = System.Drawing.Color.Black;
            this.btnEditAdministrator.Location = new System.Drawing.Point(381, 102);
            this.btnEditAdministrator.Name = "btnEditAdministrator";
            this.btnEditAdministrator.Size = new System.Drawing.Size(117, 26);
            this.btnEditAdministrator.TabIndex = 26;
            this.btnEditAdministrator.Text = "Edit Account";
            this.btnEditAdministrator.UseVisualStyleBackColor = false;
            this.btnEditAdministrator.Click += new System.EventHandler(this.btnEditAdministrator_Click);
            // 
            // btnNewAdministrator
            // 
            this.btnNewAdministrator.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnNewAdministrator.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnNewAdministrator.ForeColor = System.Drawing.Color.Black;
            this.btnNewAdministrator.Location = new System.Drawing.Point(381, 73);
            this.btnNewAdministrator.Name = "btnNewAdministrator";
            this.btnNewAdministrator.Size = new System.Drawing.Size(117, 26);
            this.btnNewAdministrator.TabIndex = 25;
            this.btnNewAdministrator.Text = "New Account";
            this.btnNewAdministrator.UseVisualStyleBackColor = false;
            this.btnNewAdministrator.Click += new System.EventHandler(this.btnNewAdministrator_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.label2.Location = new System.Drawing.Point(12, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(194, 17);
            this.label2.TabIndex = 24;
            this.label2.Text = "Database Global Administrators";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label1.Location = new System.Drawing.Point(12, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 17);
            this.label1.TabIndex = 30;
            this.label1.Text = "Database:";
            // 
            // lblDatabase
            // 
            this.lblDatabase.AutoSize = true;
            this.lblDatabase.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDatabase.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblDatabase.Location = new System.Drawing.Point(81, 19);
            this.lblDatabase.Name = "lblDatabase";
            this.lblDatabase.Size = new System.Drawing.Size(69, 17);
            this.lblDatabase.TabIndex = 31;
            this.lblDatabase.Text = "Database:";
            // 
            // btnExit
            // 
            this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.btnExit.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnExit.ForeColor = System.Drawing.Color.Black;
            this.btnExit.Image = global::PeldaZo.Properties.Resources.accept;
            this.btnExit.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnExit.Location = new System.Drawing.Point(381, 230);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(117, 31);
            this.btnExit.TabIndex = 28;
            this.btnExit.Text = "Close";
            this.btnExit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnMakePrimary
            // 
            this.btnMakePrimary.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btnMakePrimary.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnMakePrimary.ForeColor = System.Drawing.Color.Black;
            this.btnMakePrimary.Location = new System.Drawing.Point(381, 160);
            this.btnMakePrimary.Name = "btnMakePrimary";
            this.btnMakePrimary.Size = new System.Drawing.Size(117, 26);
            this.btnMakePrimary.TabIndex = 32;
            this.btnMakePrimary.Text = "Make Primary";
            this.btnMakePrimary.UseVisualStyleBackColor = false;
            this.btnMakePrimary.Click += new System.EventHandler(this.btnMakePrimary_Click);
            // 
            // ManageGlobalAdminsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(514, 287);
            this.Controls.Add(this.btnMakePrimary);
            this.Controls.Add(this.lblDatabase);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lstInstanceUsers);
            this.Controls.Add(this.btnDeleteAdministrator);
            this.Controls.Add(this.btnEditAdministrator);
            this.Controls.Add(this.btnNewAdministrator);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnExit);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ManageGlobalAdminsDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage Global Administrators";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #region ManageGlobalAdminsDialog FIELDS
        /// <summary>
        /// Null until a refresh finds the stored primary among the listed global admins; the delete
        /// and make-primary handlers compare against it by UserID.
        /// </summary>
        private DBO.Users.IUser primaryGlobalAdmin;
        #endregion

        private System.ComponentModel.IContainer components;
        private ListView lstInstanceUsers;
        private ColumnHeader colName;
        private ColumnHeader colEmail;
        private Button btnDeleteAdministrator;
        private Button btnEditAdministrator;
        private Button btnNewAdministrator;
        private Label label2;
        private Button btnExit;
        private Label label1;
        private Label lblDatabase;
        private Button btnMakePrimary;
    }
}
