/*
 * Connects to a SQL Server on a background task, lists its databases and enables the actions for
 * the chosen one. Connect builds an AuthenticationInformation from the form, keeps it as pending
 * and fetches the database names off the UI thread. The result comes back through
 * AuthSessionRequestCompleted on the UI thread, and on success the handler makes the pending
 * information current and fills the list. Each action button builds a fresh DBInterface from the
 * current connection and the selected name, and the buttons are enabled only while both exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PeldaZo
{
	/// <summary>
	/// BrideTra's main window: connect to a SQL Server, choose one of its databases, then run a
	/// script in it or manage its instances and administrators.
	/// </summary>
	public class MainWindow : Form
	{
		#region Public Variables

		/// <summary>
		/// Raised on the UI thread when a connection attempt has finished.
		/// </summary>
		public event EventHandler<AuthSessionRequestEventArgs> AuthSessionRequestCompleted;

		#endregion

		#region Constructor

		public MainWindow()
		{
			InitializeComponent();

			AuthSessionRequestCompleted += MainWindow_AuthSessionRequestCompleted;
		}

		#endregion

		#region Connection

		/// <summary>
		/// The connection in effect; null before the first success and again after any failure.
		/// </summary>
		private AuthenticationInformation _authInfo;
		/// <summary>
		/// The attempt in flight, replaced by every click; the completion handler reads it.
		/// </summary>
		private AuthenticationInformation _pendingAuthInfo;
		/// <summary>
		/// Written by the background task and read on the UI thread only after a successful
		/// attempt.
		/// </summary>
		private List<string> _databaseNames;

		private void btnConnect_Click( object sender, EventArgs e )
		{
			if ( txtServer.Text.Trim() == "" )
			{
				MessageBox.Show( "Please enter the name of the SQL Server to connect to.", "No Server", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}

			// The combo box index is cast straight to the enum, so the order of the items must
			// match the enum values.
			AuthenticationInformation _auth = new AuthenticationInformation( (AuthenticationMode)cboAuthMode.SelectedIndex, txtServer.Text.Trim() );
			// A user name and password are set only in SQL Server mode; in any other mode they
			// stay unset.
			if ( _auth.Mode == AuthenticationMode.SqlServer )
			{
				_auth.Username = txtUsername.Text;
				_auth.Password = new SecureString();
				foreach ( char c in txtPassword.Text )
				{
					_auth.Password.AppendChar( c );
				}
				_auth.Password.MakeReadOnly();
			}

			_pendingAuthInfo = _auth;
			// Turning Connect off keeps to one attempt at a time; the completion handler turns it
			// back on.
			btnConnect.Enabled = false;
			lblStatus.Text = "Connecting to " + _auth.GetServerNamePretty() + "...";

			// The attempt runs off the UI thread; its outcome comes back through the event.
			Task.Run( () =>
			{
				AuthSessionRequestEventArgs _result;
				try
				{
					_databaseNames = DBInterface.GetDatabaseNames( _auth );
					_result = new AuthSessionRequestEventArgs( true, null, "Connected to " + _auth.GetServerNamePretty() + " (" + _auth.Mode + ")" );
				}
				catch ( Exception _ex )
				{
					_result = new AuthSessionRequestEventArgs( false, _ex, _ex.Message );
				}
				// Completed is set whether the attempt succeeded or failed.
				_auth.Completed = true;
				// BeginInvoke raises the event on the UI thread, so the handler may touch
				// controls.
				BeginInvoke( new Action( () => AuthSessionRequestCompleted( this, _result ) ) );
			} );
		}

		private void MainWindow_AuthSessionRequestCompleted( object sender, AuthSessionRequestEventArgs e )
		{
			btnConnect.Enabled = true;
			// The list is cleared in both cases, so a failed attempt leaves no databases from an
			// earlier server.
			lstDatabases.Items.Clear();

			if ( e.Success )
			{
				_authInfo = _pendingAuthInfo;
				foreach ( string _name in _databaseNames )
				{
					lstDatabases.Items.Add( _name );
				}
				lblStatus.Text = e.AuthResult;
			}
			else
			{
				// A failure also drops any earlier working connection.
				_authInfo = null;
				lblStatus.Text = "Not connected";
				// Some client errors carry a stack trace in their text; only what comes before it is shown.
				string _reason = e.AuthResult.Split( new[] { "\n  at " }, 2, StringSplitOptions.None )[0];
				MessageBox.Show( "Could not connect to " + _pendingAuthInfo.GetServerNamePretty() + ".\r\n\r\n" + _reason, "Connection Failed",
					MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			// Called directly to recompute the button states after the list and the connection
			// have changed.
			lstDatabases_SelectedIndexChanged( this, EventArgs.Empty );
		}

		#endregion

		#region Database Actions

		private void lstDatabases_SelectedIndexChanged( object sender, EventArgs e )
		{
			bool _chosen = ( _authInfo != null && lstDatabases.SelectedItem != null );
			btnRunScript.Enabled = _chosen;
			btnManageDatabase.Enabled = _chosen;
			btnManageGlobalAdmins.Enabled = _chosen;
		}

		private DBInterface SelectedDatabase()
		{
			// A new DBInterface is built for every action, so nothing is kept between actions.
			return new DBInterface( _authInfo, (string)lstDatabases.SelectedItem );
		}

		private void btnRunScript_Click( object sender, EventArgs e )
		{
			using ( OpenFileDialog _dialog = new OpenFileDialog() )
			{
				_dialog.Filter = "SQL scripts (*.sql)|*.sql|All files (*.*)|*.*";
				// The dialog opens in the Scripts folder beside the program.
				_dialog.InitialDirectory = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Scripts" );
				if ( _dialog.ShowDialog( this ) != DialogResult.OK )
				{
					return;
				}

				BrideTraScript _script = new BrideTraScript( File.ReadAllText( _dialog.FileName ) );
				DBInterface _db = SelectedDatabase();
				int _ran = 0;
				try
				{
					// _ran lives outside the loop so the catch can name the failing query; if the
					// third query throws, _ran is 2 and the message reads "Query 3 of N".
					for ( ; _ran < _script.QueryCount; _ran++ )
					{
						_db.ExecuteScript( _script[_ran] );
					}
					MessageBox.Show( string.Format( "The script ran its {0} queries in {1}.", _ran, _db.DatabaseName ), "Script Done",
						MessageBoxButtons.OK, MessageBoxIcon.Information );
				}
				catch ( Exception _ex )
				{
					MessageBox.Show( string.Format( "Query {0} of {1} failed; the queries before it ran.\r\n\r\n{2}", _ran + 1, _script.QueryCount, _ex.Message ),
						"Script Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			}
		}

		private void btnManageDatabase_Click( object sender, EventArgs e )
		{
			using ( ManageDatabaseDialog _dialog = new ManageDatabaseDialog() )
			{
				_dialog.DBInterface = SelectedDatabase();
				_dialog.ShowDialog( this );
			}
		}

		private void btnManageGlobalAdmins_Click( object sender, EventArgs e )
		{
			using ( ManageGlobalAdminsDialog _dialog = new ManageGlobalAdminsDialog() )
			{
				_dialog.DBInterface = SelectedDatabase();
				_dialog.ShowDialog( this );
			}
		}

		#endregion

		#region Layout

		private void InitializeComponent()
		{
			SuspendLayout();
			AddRow( "Server", txtServer, 0 );
			AddRow( "Authentication", cboAuthMode, 1 );
			AddRow( "User name", txtUsername, 2 );
			AddRow( "Password", txtPassword, 3 );
			cboAuthMode.DropDownStyle = ComboBoxStyle.DropDownList;
			cboAuthMode.Items.AddRange( new object[] { "Windows Authentication", "SQL Server Authentication" } );
			cboAuthMode.SelectedIndex = (int)AuthenticationMode.SqlServer;
			txtPassword.UseSystemPasswordChar = true;

			btnConnect.Text = "Connect";
			btnConnect.Location = new System.Drawing.Point( 300, 132 );
			btnConnect.Size = new System.Drawing.Size( 140, 28 );
			btnConnect.Click += btnConnect_Click;

			Controls.Add( new Label { Text = "Databases", Location = new System.Drawing.Point( 12, 172 ), AutoSize = true } );
			lstDatabases.Location = new System.Drawing.Point( 12, 192 );
			lstDatabases.Size = new System.Drawing.Size( 270, 160 );
			lstDatabases.SelectedIndexChanged += lstDatabases_SelectedIndexChanged;

			Button[] _actions = { btnRunScript, btnManageDatabase, btnManageGlobalAdmins };
			string[] _texts = { "Run Script...", "Manage Database...", "Manage Global Admins..." };
			EventHandler[] _handlers = { btnRunScript_Click, btnManageDatabase_Click, btnManageGlobalAdmins_Click };
			for ( int i = 0; i < _actions.Length; i++ )
			{
				_actions[i].Text = _texts[i];
				_actions[i].Location = new System.Drawing.Point( 300, 192 + i * 34 );
				_actions[i].Size = new System.Drawing.Size( 160, 28 );
				_actions[i].Enabled = false;
				_actions[i].Click += _handlers[i];
				Controls.Add( _actions[i] );
			}

			lblStatus.Text = "Not connected";
			lblStatus.Dock = DockStyle.Bottom;
			lblStatus.ForeColor = System.Drawing.SystemColors.GrayText;

			Controls.Add( btnConnect );
			Controls.Add( lstDatabases );
			Controls.Add( lblStatus );
			AcceptButton = btnConnect;
			ClientSize = new System.Drawing.Size( 474, 390 );
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "PeldaZo BrideTra Tool";
			ResumeLayout( false );
			PerformLayout();
		}

		/// <summary>
		/// Rows are 30 pixels apart and each label sits 3 pixels below its control; row 2 puts the
		/// label at y 75 and the control at y 72.
		/// </summary>
		private void AddRow( string label, Control control, int row )
		{
			Controls.Add( new Label { Text = label, Location = new System.Drawing.Point( 12, 15 + row * 30 ), AutoSize = true } );
			control.Location = new System.Drawing.Point( 120, 12 + row * 30 );
			control.Width = 320;
			Controls.Add( control );
		}

		private readonly TextBox txtServer = new TextBox();
		private readonly ComboBox cboAuthMode = new ComboBox();
		private readonly TextBox txtUsername = new TextBox();
		private readonly TextBox txtPassword = new TextBox();
		private readonly Button btnConnect = new Button();
		private readonly ListBox lstDatabases = new ListBox();
		private readonly Button btnRunScript = new Button();
		private readonly Button btnManageDatabase = new Button();
		private readonly Button btnManageGlobalAdmins = new Button();
		private readonly Label lblStatus = new Label();

		#endregion
	}
}
