using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading.Tasks;
using PeldaZo.DBO;
using PeldaZo.DBO.Users;
using PeldaZo.AutoTraq.DBO;
using DNQ.API.Mail;

namespace PeldaZo
{
	public partial class ManageDatabaseDialog : Form
	{
		#region Public Variables

		public DBInterface DBInterface
		{
			get;
			set;
		}

		public DBInstanceObject SelectedInstance
		{
			get;
			set;
		}

		public bool AutoShowCreateNewAccount
		{
			get;
			set;
		}

		#endregion

		#region Constructor

		public ManageDatabaseDialog()
		{
			InitializeComponent();

			Load += ManageDatabaseDialog_Load;
		}

		#endregion

		#region Window Functions

		void ManageDatabaseDialog_Load( object sender, EventArgs e )
		{
			if ( DBInterface != null )
			{
				this.lblDatabaseName.Text = DBInterface.DatabaseName;

				var _instances = DBInterface.GetInstances();

				cboInstance.Items.Clear();
				// The index is reset first so the placeholder text is shown when no instance
				// matches SelectedInstance.
				cboInstance.SelectedIndex = -1;
				cboInstance.Text = "Select An Instance";

				foreach ( var _instance in _instances )
				{
					int _idx = cboInstance.Items.Add( new DBInstanceObject( _instance.Item1, _instance.Item2 ) );

					if ( SelectedInstance != null )
					{
						if ( SelectedInstance.InstanceID.CompareTo( _instance.Item1 ) == 0 )
						{
							// Setting the index here fires cboInstance_SelectedIndexChanged. That
							// fills the panel and user list during Load, before the auto-show task
							// below reads SelectedInstance.
							cboInstance.SelectedIndex = _idx;
						}
					}
				}

				lblInfo.Text = "Select an instance to view and update details";
			}
			else
			{
				lblDatabaseName.Text = "N/A";
				// Without a database interface nothing can be listed or created, so the panel
				// stays hidden and New Instance is disabled.
				pnlInfo.Visible = false;
				cboInstance.Items.Clear();
				btnNewInstance.Enabled = false;
			}

			//if we have been instructed to automatically show the add account details then try to do so
			if ( AutoShowCreateNewAccount && DBInterface != null && SelectedInstance != null )
			{
				//create a task
				var _taskActionMethod = new Action( () =>
				{
					//allow the main module to update
					Application.DoEvents();

					//show the dialog on the UI thread
					Invoke( new Action( () =>
					{
						// The task runs off the UI thread, so Invoke moves the dialog onto it.
						// Starting the task lets Load return and the form appear first. The task
						// is blocked until the dialog closes.
						EditUserDialog _editUserDialog = new EditUserDialog();
						_editUserDialog.DBInterface = DBInterface;
						_editUserDialog.UserType = UserType.LocalAdmin;
						_editUserDialog.DatabaseInstance = SelectedInstance;
						_editUserDialog.ShowDialog( this );
						// The returned user is passed even on cancel. If it is the first admin,
						// RefreshUsers makes it primary.
						RefreshUsers( _editUserDialog.User );
					} ) );
				} );

				//create the task
				Task _task = new Task( _taskActionMethod );

				//start the task
				_task.Start();
			}
		}

		#endregion

		#region User Action Handlers

		private void cboInstance_SelectedIndexChanged( object sender, EventArgs e )
		{
			if ( cboInstance.SelectedIndex != -1 )
			{
				DBInstanceObject _selectedInstance = cboInstance.Items[cboInstance.SelectedIndex] as DBInstanceObject;

				if ( _selectedInstance != null )
				{
					// SelectedInstance must be set before the friendly name text is assigned. That
					// assignment fires txtFriendlyName_TextChanged, which reads
					// SelectedInstance.InstanceName.
					SelectedInstance = _selectedInstance;

					lblInstanceID.Text = SelectedInstance.InstanceID.ToString();
					txtFriendlyName.Text = SelectedInstance.InstanceName;

					pnlInfo.Visible = true;
					// Rename stays disabled until the text differs from the stored name. The
					// compare is case-sensitive, so changing only the case of a letter still
					// counts as a rename.
					btnSave.Enabled = string.Compare( txtFriendlyName.Text, SelectedInstance.InstanceName, false ) != 0;

					RefreshUsers( null );

					return;
				}
			}

			btnSave.Enabled = false;
			SelectedInstance = null;
			pnlInfo.Visible = false;
		}

		private ListViewItem MakeUserListItem( IUser user )
		{
			ListViewItem item = new ListViewItem();

			item.Tag = user;
			item.Text = user.GetFullName();
			// A user with no primary e-mail shows an empty cell instead of null.
			item.SubItems.Add( user.GetPrimaryEmailAddress() ?? "" );

			//check if the user is deleted or not
			if ( DBInterface.UserFactory.IsUserDeleted( user ) )
			{
				//format the font to show strikeout and gray color to show it is deleted
				item.ForeColor = SystemColors.GrayText;
				// Deleted users stay in the list, greyed out and struck through, so they remain
				// visible.
				item.Font = new Font( item.Font, FontStyle.Strikeout );
			}

			return item;
		}

		private void btnExit_Click( object sender, EventArgs e )
		{
			this.Close();
		}

		private void btnSave_Click( object sender, EventArgs e )
		{
			try
			{
				//make the call to rename the current instance
				DBInterface.UpdateInstance( SelectedInstance.InstanceID, txtFriendlyName.Text );

				//update the selected instance
				for ( int c = 0; c < cboInstance.Items.Count; c++ )
				{
					// This is a reference comparison. It finds the exact object held by the combo,
					// which is then swapped for a new one carrying the new name.
					if ( cboInstance.Items[c] == SelectedInstance )
					{
						// The rename happens in the database before the local object is replaced.
						// If UpdateInstance throws, the combo keeps the old name.
						SelectedInstance = new DBInstanceObject( SelectedInstance.InstanceID, txtFriendlyName.Text );

						cboInstance.Items[c] = SelectedInstance;
						cboInstance.SelectedItem = SelectedInstance;

						break;
					}
				}
			}
			catch ( Exception _ex )
			{
				MessageBox.Show( "An unexpected error occured while tryign to update the instance information!\r\n\r\n" + _ex.Message,
											 "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		private void btnNewInstance_Click( object sender, EventArgs e )
		{
			try
			{
				//insert a new blank instance
				Guid _instanceGuid = DBInterface.CreateInstance( "Unnamed Instance" );

				//check if the instance was created
				if ( _instanceGuid != Guid.Empty )
				{
					//add default settings
					DBInterface.AddDefaultFobSettings( _instanceGuid );
					// Default fob settings and categories are added only when the database
					// returned a real ID. An empty ID fails like any other error below.
					DBInterface.AddSystemFobCategories( _instanceGuid );
				}
				else
					throw new InvalidOperationException( "The instance was not created." );

				//add the instance item
				var _instance = new DBInstanceObject( _instanceGuid, "Unnamed Instance" );

				cboInstance.Items.Add( _instance );
				// Selecting the new item fires the selection handler, which replaces
				// SelectedInstance. Both the Save check and the admin dialog below therefore use
				// the new instance.
				cboInstance.SelectedItem = _instance;

				// After the handler loads the name into the text box, the text equals the stored
				// name, so this leaves Rename disabled.
				btnSave.Enabled = string.Compare( txtFriendlyName.Text, SelectedInstance.InstanceName, false ) != 0;

				if ( MessageBox.Show( "A new instance was successfully created in the database!\r\n\r\nIt is recommended that you create a Local Administrator account for the new instance.\r\n\r\nWould you like to create a Local Administrator now?",
															"Create Local Admin?", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
				{
					EditUserDialog _editUserDialog = new EditUserDialog();
					_editUserDialog.DBInterface = DBInterface;
					_editUserDialog.UserType = UserType.LocalAdmin;
					_editUserDialog.DatabaseInstance = SelectedInstance;
					_editUserDialog.ShowDialog( this );
					RefreshUsers( _editUserDialog.User );
				}
			}
			catch ( Exception )
			{
				MessageBox.Show( "An error occured while attempting to create a new instance.\r\n\r\nPlease try again, or contact PeldaZo support with this information!",
											"Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		private void lstInstanceUsers_SelectedIndexChanged( object sender, EventArgs e )
		{
			IUser _user = null;

			//check if we have a user or not
			if ( lstInstanceUsers.SelectedItems.Count > 0 )
			{
				// MultiSelect is off, so there is at most one selected item.
				_user = lstInstanceUsers.SelectedItems[0].Tag as IUser;
			}

			//update buttons based on if we selected a user or not
			btnEditAdministrator.Enabled = ( _user != null );
			btnDeleteAdministrator.Enabled = ( _user != null );
			btnMakePrimary.Enabled = ( _user != null );
		}

		private void btnNewAdministrator_Click( object sender, EventArgs e )
		{
			//initialize the dialog
			EditUserDialog _editUserDialog = new EditUserDialog();

			_editUserDialog.DBInterface = DBInterface;
			_editUserDialog.UserType = UserType.LocalAdmin;
			_editUserDialog.DatabaseInstance = SelectedInstance;
			_editUserDialog.User = null; //this is a new user so no current user to pass in

			//open the dialog
			if ( _editUserDialog.ShowDialog( this ) != DialogResult.Cancel )
			{
				RefreshUsers( _editUserDialog.User );
			}
		}

		private void btnEditAdministrator_Click( object sender, EventArgs e )
		{
			IUser _user = null;

			//check if a user is actually selected still
			if ( lstInstanceUsers.SelectedItems.Count > 0 )
			{
				_user = lstInstanceUsers.SelectedItems[0].Tag as IUser;
			}

			//now check if we got a user to edit or not
			if ( _user != null )
			{
				//initialize the dialog
				EditUserDialog _editUserDialog = new EditUserDialog();

				_editUserDialog.DBInterface = DBInterface;
				_editUserDialog.UserType = UserType.LocalAdmin;
				_editUserDialog.DatabaseInstance = SelectedInstance;
				_editUserDialog.User = _user;

				//open the dialog
				if ( _editUserDialog.ShowDialog( this ) != DialogResult.Cancel )
				{
					RefreshUsers( null );
				}
			}
		}

		private void btnMakePrimary_Click( object sender, EventArgs e )
		{
			IUser _user = null;

			//check if user is still selected
			if ( lstInstanceUsers.SelectedItems.Count > 0 )
			{
				_user = lstInstanceUsers.SelectedItems[0].Tag as IUser;
			}

			//get the current primary local admin
			Guid? _primaryLocalAdmin = DBInterface.GetPrimaryLocalAdmin( SelectedInstance.InstanceID );
			IUser _currentPrimaryLocalAdmin = null;

			if ( _primaryLocalAdmin.HasValue )
			{
				_currentPrimaryLocalAdmin = DBInterface.GetUser( SelectedInstance.InstanceID, _primaryLocalAdmin.Value );
			}

			//now check if we got values back
			if ( _user != null && ( !_primaryLocalAdmin.HasValue || _primaryLocalAdmin.Value.Equals( _user.UserID ) == false ) )
			{
				//call the function to mark the user as primary
				DBInterface.MarkUserPrimary( SelectedInstance.InstanceID, _user );

				// The primary is read back because success is judged only by what the database now
				// reports.
				_primaryLocalAdmin = DBInterface.GetPrimaryLocalAdmin( SelectedInstance.InstanceID );

				//see if it was successfull
				if ( _primaryLocalAdmin.HasValue && _primaryLocalAdmin.Value.Equals( _user.UserID ) == true )
				{
					RefreshUsers( null );

					//now record in history log
					if ( _currentPrimaryLocalAdmin != null )
					{
						// The old primary's demotion is logged before the new user's promotion, so
						// the history reads in the order the change happened.
						DBInterface.RecordUserHistory( SelectedInstance.InstanceID, _currentPrimaryLocalAdmin, false, false, false, "REMOVED PRIMARY LOCAL ADMIN STATUS" );
					}

					DBInterface.RecordUserHistory( SelectedInstance.InstanceID, _user, false, false, false, "PROMOTED TO PRIMARY LOCAL ADMIN" );

					//send out the emails if possible
					string _dbName = this.DBInterface.DatabaseName;
					string _dbInstName = SelectedInstance.InstanceName;
					Guid? _primaryGlobalAdmin = this.DBInterface.GetPrimaryGlobalAdmin();
					IUser _primaryGlobalAdminBasic = null;

					if ( _primaryGlobalAdmin.HasValue )
					{
						// Guid.Empty is passed as the instance, used here for the global admin
						// lookup.
						_primaryGlobalAdminBasic = this.DBInterface.GetUser( Guid.Empty, _primaryGlobalAdmin.Value );
					}

					// A failed notification does not undo the designation. It only changes the
					// message shown.
					bool _emailSent = this.SendUpdatedPrimaryAccountEmailNotification( _dbName, _dbInstName, _user, _primaryGlobalAdminBasic );

					if ( _emailSent )
					{
						MessageBox.Show( string.Format( "{0} was successfully designated as the primary local administrator for this database instance!\r\n\r\nThe user was notified of the designation at the following e-mail address: {1}",
														_user.GetFullName(), _user.GetPrimaryEmailAddress() ),
														"Primary Local Administrator Updated", MessageBoxButtons.OK, MessageBoxIcon.Information );
					}
					else
					{
						MessageBox.Show( string.Format( "{0} was successfully designated as the primary local administrator for this database instance!\r\n\r\nThe designation was successful but the user could not be notified at the following address: {1}",
														_user.GetFullName(), _user.GetPrimaryEmailAddress() ),
														"Primary Local Administrator Updated", MessageBoxButtons.OK, MessageBoxIcon.Warning );
					}
				}
				else
				{
					MessageBox.Show( string.Format( "{0} was not designated as the primary local administrator for this database instance!\r\n\r\nThe operation failed!",
													_user.GetFullName() ), "Operation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			}
		}

		private void btnDeleteAdministrator_Click( object sender, EventArgs e )
		{
			IUser _user = null;

			//check if a user was selected still
			if ( lstInstanceUsers.SelectedItems.Count > 0 )
			{
				_user = lstInstanceUsers.SelectedItems[0].Tag as IUser;
			}

			//check if it is the primary local admin for this instance
			Guid? _primaryLocalAdmin = DBInterface.GetPrimaryLocalAdmin( SelectedInstance.InstanceID );

			//check that we have a user
			if ( _user != null )
			{
				//check that the user is not the primary local admin
				if ( !_primaryLocalAdmin.HasValue || _primaryLocalAdmin.Value.Equals( _user.UserID ) == false )
				{
					try
					{
						// A user who is already marked deleted is skipped with no message.
						if ( !DBInterface.UserFactory.IsUserDeleted( _user ) )
						{
							//delete the selected user
							_user = DBInterface.MarkUserDeleted( SelectedInstance.InstanceID, _user, DateTimeOffset.Now );

							//check if the user was marked for deletion
							if ( DBInterface.UserFactory.IsUserDeleted( _user ) )
							{
								MessageBox.Show( "The selected user was successfully deleted!", "User Deleted", MessageBoxButtons.OK, MessageBoxIcon.Information );

								//refresh the user list
								RefreshUsers( null );
							}
							else
							{
								MessageBox.Show( "The selected user could not be deleted at this time!", "User NOT Deleted", MessageBoxButtons.OK, MessageBoxIcon.Error );
							}
						}
					}
					catch ( Exception _ex )
					{
						MessageBox.Show( "There was an error deleting the selected user.\r\n\r\n" + _ex.Message, "User NOT Deleted", MessageBoxButtons.OK, MessageBoxIcon.Error );
					}
				}
				else
				{
					//this is a primary local admin so don't allow deletion
					MessageBox.Show( "The primary local administrator cannot be deleted.\r\n\r\nIf you would like to delete this user, first create a new local administrator then make it primary. Then you will be able to delete this administrator account.",
												"Cannot Delete Primary Local Administrator", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				}
			}
		}

		private bool SendUpdatedPrimaryAccountEmailNotification( string dbName, string dbInstName, IUser userInfo, IUser primaryGlobalAdmin )
		{
			try
			{
				//create a mail service
				MailService _ms = new MailService();

				//create a message 
				DNQ.API.Mail.Message _message = new DNQ.API.Mail.Message();

				//set the project in the mail server that contains this template
				_message.Project = "autotraq";

				//set the message template id to use (which matches template id in mail server)
				_message.Template = "tt-at3-primary-local-admin-updated";

				//set some default tags that will help categorize the email message during reporting
				_message.SetTag( "autotraq" );
				_message.SetTag( "bridetra" );
				_message.SetTag( "primarylocaladmin" );

				//set some variables that will be substituted in the template
				//FULLNAME = the new primary local admin's full name
				//PRIMARYGLOBALADMIN = primary global admin
				//INSTANCE = instance name
				//DATABASE = database name
				_message.SetVariable( "FULLNAME", userInfo.GetFullName() );
				// When there is no primary global admin, the variable is an empty string rather
				// than being left unset.
				_message.SetVariable( "PRIMARYGLOBALADMIN", ( primaryGlobalAdmin != null ) ? string.Format( "{0} ({1})", primaryGlobalAdmin.GetFullName(), primaryGlobalAdmin.GetPrimaryEmailAddress() ) : "" );
				_message.SetVariable( "INSTANCE", dbInstName );
				_message.SetVariable( "DATABASE", dbName );

				//queue the message
				_ms.SendMessage( userInfo.GetPrimaryEmailAddress(), _message );

				// True means only that SendMessage returned without throwing.
				return true;
			}
			catch ( Exception )
			{
				// Any exception, including a missing e-mail address, is reported to the caller as
				// false.
				return false;
			}
		}

		private void RefreshUsers( IUser newUser )
		{
			// A precondition is that SelectedInstance is not null. Every caller runs only after an
			// instance has been chosen or created.
			Guid? _primaryLocalAdmin = DBInterface.GetPrimaryLocalAdmin( SelectedInstance.InstanceID );

			//check if there is a new user
			if ( _primaryLocalAdmin.HasValue == false && newUser != null )
			{
				//mark new user as primary local as there is no primary local set
				DBInterface.MarkUserPrimary( SelectedInstance.InstanceID, newUser );

				//record user history
				DBInterface.RecordUserHistory( SelectedInstance.InstanceID, newUser, false, false, false, "PROMOTED TO PRIMARY LOCAL ADMIN" );

				// The local copy is set from the new user's ID so the bold marking below shows the
				// promotion without reading the primary local admin back from the database.
				_primaryLocalAdmin = (Guid)newUser.UserID;
			}

			lstInstanceUsers.Items.Clear();

			//select Admin users
			var _instanceUsers = DBInterface.GetUsers( SelectedInstance.InstanceID );

			//add all the local admin users to the list
			foreach ( var _u in _instanceUsers )
			{
				// Only local admin users of the instance are listed. Other user types returned by
				// GetUsers are left out.
				if ( _u is ILocalAdminUser )
				{
					ListViewItem _item = MakeUserListItem( _u );
					lstInstanceUsers.Items.Add( _item );

					//check if primary admin
					if ( _primaryLocalAdmin.HasValue && _u.UserID.Equals( _primaryLocalAdmin.Value ) )
					{
						// Bold marks the primary local admin.
						_item.Font = new Font( _item.Font, FontStyle.Bold );
					}
				}
			}

			// The rebuilt list has no selection, so the buttons that need a selected user are
			// disabled to match.
			lstInstanceUsers.SelectedItems.Clear();

			//update buttons
			btnDeleteAdministrator.Enabled = false;
			btnEditAdministrator.Enabled = false;
			btnMakePrimary.Enabled = false;
		}

		private void txtFriendlyName_TextChanged( object sender, EventArgs e )
		{
			// This also fires when the selection handler loads the name. By then SelectedInstance
			// has already been set.
			btnSave.Enabled = string.Compare( txtFriendlyName.Text, SelectedInstance.InstanceName, false ) != 0;
		}

		#endregion
	}
}
