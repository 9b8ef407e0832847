/*
 * Collects an administrator's names, e-mail, user name and password, then either creates a user or
 * updates the one held in User through DBInterface for DatabaseInstance. The caller sets
 * DBInterface, DatabaseInstance and UserType, and sets User only when editing. Load fills the
 * fields from User when it is an AdminUser. Save checks the input and turns a non-empty password
 * into a hash and auth options. It then stores the returned user in User and closes with OK, and a
 * database error keeps the dialog open.
 */
using System;
using System.Security;
using System.Windows.Forms;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO.Users;

namespace PeldaZo
{
	/// <summary>
	/// Creates a new administrator, or edits one (User set before showing). After Save, User holds
	/// the stored user; a cancelled new user stays null.
	/// </summary>
	public class EditUserDialog : Form
	{
		#region Public Variables

		public DBInterface DBInterface { get; set; }

		public UserType UserType { get; set; }

		public DBInstanceObject DatabaseInstance { get; set; }

		public IUser User { get; set; }

		#endregion

		#region Constructor

		public EditUserDialog()
		{
			InitializeComponent();

			Load += EditUserDialog_Load;
		}

		#endregion

		#region Window Functions

		void EditUserDialog_Load( object sender, EventArgs e )
		{
			// Only GlobalAdmin gets the global title; every other UserType value is titled Local
			// Administrator.
			string kind = ( UserType == UserType.GlobalAdmin ) ? "Global Administrator" : "Local Administrator";
			// The fields are filled only when User is an AdminUser; any other value, including
			// null, leaves them blank.
			AdminUser _user = User as AdminUser;

			if ( _user != null )
			{
				Text = "Edit " + kind;
				txtFirstName.Text = _user.FirstName;
				txtLastName.Text = _user.LastName;
				txtEmail.Text = _user.Email;
				txtUsername.Text = _user.Username;
				lblPasswordNote.Text = "Leave the password empty to keep the current one.";
			}
			else
			{
				Text = "New " + kind;
			}
		}

		#endregion

		#region User Action Handlers

		private void btnSave_Click( object sender, EventArgs e )
		{
			// Whether this is a new user or an edit is decided by User at the moment Save is
			// clicked.
			bool _isNew = ( User == null );

			// Names, e-mail and user name are trimmed first, so whitespace alone counts as empty;
			// the password is required only for a new user and is never trimmed.
			if ( txtFirstName.Text.Trim() == "" || txtLastName.Text.Trim() == "" || txtEmail.Text.Trim() == "" || txtUsername.Text.Trim() == ""
				|| ( _isNew && txtPassword.Text == "" ) )
			{
				MessageBox.Show( "Please fill in every field.", "Missing Information", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			// Two empty boxes match, which lets an edit go through without a new password.
			if ( txtPassword.Text != txtConfirmPassword.Text )
			{
				MessageBox.Show( "The password and its confirmation differ.", "Passwords Differ", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			// Both stay null when the password box is empty and are passed on to the database call
			// as null.
			byte[] _passwordHash = null;
			AuthOptions _authOptions = null;

			if ( txtPassword.Text != "" )
			{
				// The password is copied character by character into a read-only SecureString for
				// GenerateCredentials, together with the trimmed user name.
				SecureString _password = new SecureString();
				foreach ( char c in txtPassword.Text )
				{
					_password.AppendChar( c );
				}
				_password.MakeReadOnly();
				new SimpleAuthenticationProvider().GenerateCredentials( txtUsername.Text.Trim(), _password, false, out _passwordHash, out _authOptions );
			}

			try
			{
				if ( _isNew )
				{
					User = DBInterface.CreateUser( DatabaseInstance.InstanceID, UserType, txtFirstName.Text.Trim(), txtLastName.Text.Trim(),
						txtEmail.Text.Trim(), txtUsername.Text.Trim(), _passwordHash, _authOptions );
				}
				else
				{
					User = DBInterface.UpdateUser( DatabaseInstance.InstanceID, User, txtFirstName.Text.Trim(), txtLastName.Text.Trim(),
						txtEmail.Text.Trim(), txtUsername.Text.Trim(), _passwordHash, _authOptions );
				}

				// OK is set only after the database call has returned; an exception skips this,
				// leaves User unchanged and keeps the form open so the user can try again.
				DialogResult = DialogResult.OK;
				Close();
			}
			catch ( Exception _ex )
			{
				MessageBox.Show( "The administrator could not be saved.\r\n\r\n" + _ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		#endregion

		#region Layout

		/// <summary>
		/// The name of each box comes from its label with spaces and hyphens removed, e.g. "E-mail"
		/// gives "txtEmail" and "First name" gives "txtFirstname".
		/// </summary>
		private void InitializeComponent()
		{
			string[] _labels = { "First name", "Last name", "E-mail", "User name", "Password", "Confirm password" };
			TextBox[] _boxes = { txtFirstName, txtLastName, txtEmail, txtUsername, txtPassword, txtConfirmPassword };

			SuspendLayout();
			for ( int i = 0; i < _boxes.Length; i++ )
			{
				Controls.Add( new Label { Text = _labels[i], Location = new System.Drawing.Point( 12, 15 + i * 30 ), AutoSize = true } );
				_boxes[i].Location = new System.Drawing.Point( 140, 12 + i * 30 );
				_boxes[i].Width = 220;
				_boxes[i].Name = "txt" + _labels[i].Replace( " ", "" ).Replace( "-", "" );
				Controls.Add( _boxes[i] );
			}
			txtPassword.UseSystemPasswordChar = true;
			txtConfirmPassword.UseSystemPasswordChar = true;

			lblPasswordNote.Location = new System.Drawing.Point( 12, 195 );
			lblPasswordNote.AutoSize = true;
			lblPasswordNote.ForeColor = System.Drawing.SystemColors.GrayText;

			btnSave.Text = "Save";
			btnSave.Location = new System.Drawing.Point( 184, 222 );
			btnSave.Click += btnSave_Click;
			btnCancel.Text = "Cancel";
			btnCancel.Location = new System.Drawing.Point( 274, 222 );
			btnCancel.DialogResult = DialogResult.Cancel;

			Controls.Add( lblPasswordNote );
			Controls.Add( btnSave );
			Controls.Add( btnCancel );
			AcceptButton = btnSave;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size( 374, 260 );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ResumeLayout( false );
			PerformLayout();
		}

		/// <summary>
		/// Field initializers run before the constructor body, so these controls already exist when
		/// InitializeComponent puts them into its arrays.
		/// </summary>
		private readonly TextBox txtFirstName = new TextBox();
		private readonly TextBox txtLastName = new TextBox();
		private readonly TextBox txtEmail = new TextBox();
		private readonly TextBox txtUsername = new TextBox();
		private readonly TextBox txtPassword = new TextBox();
		private readonly TextBox txtConfirmPassword = new TextBox();
		private readonly Label lblPasswordNote = new Label();
		private readonly Button btnSave = new Button();
		private readonly Button btnCancel = new Button();

		#endregion
	}
}
