/*
 * The main window and entry point. It loads the saved configuration and the last-used account,
 * shows the login panel, and on Login builds a UserPackage and asks an OscarSocket to connect.
 * Socket status changes are marshalled onto the form's thread and shown in the status bar. They
 * drive the rest of the flow: unlocking the panel on disconnect, saving the account once
 * authorized, and replacing the login panel with the buddy list once connected.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Connection;

namespace Graphical_Interface
{
	public class MainForm : System.Windows.Forms.Form
	{
		#region Main
		// The main entry point for the application.
		[STAThread()]
		public static void Main()
		{
			Application.Run (new MainForm ());
		}
    #endregion
    
    #region Objects
    OscarSocket MainSocket
    {
      get { return _MainSocket; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        // The old socket is unhooked before the new one is hooked, so only the current socket
        // updates this form.
        if (_MainSocket != null)
        {
          _MainSocket.ConnectionStatusChange -= ConnectionStatusChange;
        }
        _MainSocket = value;
        if (_MainSocket != null)
        {
          _MainSocket.ConnectionStatusChange += ConnectionStatusChange;
        }
      }
    }
    #endregion
    
    #region Variables
    /// <summary>
    /// A relative file name, resolved against the working directory like the configuration file.
    /// </summary>
    const string LastUserData = "userdata.dat";

    //Information
    UserPackage LastUser;
    ConfigurationClass Configuration;
    #endregion
    
    internal virtual System.Windows.Forms.MainMenu MainMenu1
    {
      get
      {
        return _MainMenu1;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _MainMenu1 = value;
      }
    }
    internal virtual ConnectPanel LoginPanel
    {
      get
      {
        return _LoginPanel;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        if (_LoginPanel != null)
        {
          _LoginPanel.Login -= Login;
        }
        _LoginPanel = value;
        if (_LoginPanel != null)
        {
          _LoginPanel.Login += Login;
        }
      }
    }
    internal virtual System.Windows.Forms.StatusBar Status
    {
      get
      {
        return _Status;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _Status = value;
      }
    }
    internal virtual System.Windows.Forms.StatusBarPanel ConnectionStatus
    {
      get
      {
        return _ConnectionStatus;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _ConnectionStatus = value;
      }
    }
    internal virtual BuddyList BuddyList1
    {
      get
      {
        return _BuddyList1;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _BuddyList1 = value;
      }
    }

    private OscarSocket _MainSocket;
    private System.Windows.Forms.StatusBarPanel _ConnectionStatus;
    private BuddyList _BuddyList1;
    private System.Windows.Forms.MainMenu _MainMenu1;
    private System.Windows.Forms.StatusBar _Status;
    private ConnectPanel _LoginPanel;

    #region " Windows Form Designer generated code "
    public MainForm()
    {
      // The handlers are wired before InitializeComponent; by the time Load fires, LoginPanel
      // exists for FormLoad to fill.
      Load += FormLoad;
      Closing += FormClosing;

      MainSocket = new OscarSocket ();

      //This call is required by the Windows Form Designer.
      InitializeComponent();
    }

    //Form overrides dispose to clean up the component list.
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
          components.Dispose();
      }
      base.Dispose(disposing);
    }

    //Required by the Windows Form designer
    private System.ComponentModel.IContainer components;

    //NOTE: The following procedure is required by the Windows Form Designer
    //It can be modified using the Windows Form Designer.
    //Do not modify it using the code editor.
    [System.Diagnostics.DebuggerStepThrough()]
    private void InitializeComponent()
    {
      this.MainMenu1 = new System.Windows.Forms.MainMenu();
      this.Status = new System.Windows.Forms.StatusBar();
      this.ConnectionStatus = new System.Windows.Forms.StatusBarPanel();
      this.LoginPanel = new Graphical_Interface.ConnectPanel();
      this.BuddyList1 = new Graphical_Interface.BuddyList();
      ((System.ComponentModel.ISupportInitialize)(this.ConnectionStatus)).BeginInit();
      this.SuspendLayout();
      // 
      // Status
      // 
      this.Status.Location = new System.Drawing.Point(0, 428);
      this.Status.Name = "Status";
      this.Status.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                                                                               this.ConnectionStatus});
      this.Status.Size = new System.Drawing.Size(232, 22);
      this.Status.ShowPanels = true;
      this.Status.TabIndex = 0;
      // 
      // ConnectionStatus
      // 
      this.ConnectionStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
      // 
      // LoginPanel
      // 
      this.LoginPanel.AutoLogin = false;
      this.LoginPanel.Location = new System.Drawing.Point(0, 0);
      this.LoginPanel.Name = "LoginPanel";
      this.LoginPanel.PasswordSet = false;
      this.LoginPanel.SavePassword = false;
      this.LoginPanel.Size = new System.Drawing.Size(232, 432);
      this.LoginPanel.TabIndex = 1;
      this.LoginPanel.UserName = "";
      // 
      // BuddyList1
      // 
      this.BuddyList1.Buddies = null;
      this.BuddyList1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.BuddyList1.ImageIndex = -1;
      this.BuddyList1.Location = new System.Drawing.Point(0, 0);
      this.BuddyList1.Name = "BuddyList1";
      this.BuddyList1.SelectedImageIndex = -1;
      this.BuddyList1.Size = new System.Drawing.Size(232, 450);
      this.BuddyList1.TabIndex = 2;
      // 
      // MainForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(232, 450);
      this.Controls.Add(this.Status);
      this.Controls.Add(this.LoginPanel);
      this.Controls.Add(this.BuddyList1);
      this.Menu = this.MainMenu1;
      this.Name = "MainForm";
      ((System.ComponentModel.ISupportInitialize)(this.ConnectionStatus)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    void FormLoad (object sender, System.EventArgs e)
    {
      // Load configuration file:
      Configuration = ConfigurationClass.LoadFromFile ();

      // Load last user settings:
      LastUser = GetLastUser ();

      // Set Last User data:
      LoginPanel.UserName = LastUser.SignInScreenName;
      // One flag drives both the stored-password notice and the save check box, so a saved
      // password stays saved unless the user unticks it.
      LoginPanel.PasswordSet = LastUser.HasPassword;
      LoginPanel.SavePassword = LastUser.HasPassword;
    }

    private void Login ()
    {
      // Lock Controls
      LoginPanel.Locked = true;

      // A matching name reuses the last package. While PasswordSet is still true, Password would
      // be null, so the stored password is kept. Focusing the box clears PasswordSet, and the
      // typed text then replaces the stored password.
      if (LoginPanel.UserName == LastUser.SignInScreenName)
      {
        MainSocket.User = LastUser;
        if (LoginPanel.PasswordSet != true)
          MainSocket.User.Password = LoginPanel.Password;
      }
      else
      {
        // A different name gets a fresh package built from the typed text.
        MainSocket.User = new UserPackage
          (LoginPanel.UserName,
           LoginPanel.Password);
      }

      MainSocket.Connect
        (Configuration.Server, Configuration.Port);
    }

    void ConnectionStatusChange (ConnectionStatusEventArgs e)
    {
      // Control.Invoke runs UpdateStatus synchronously on the form's thread, so the status bar and
      // panels are only touched there.
      this.Invoke (new ConnectionStatusHandler (UpdateStatus), e);
    }

    void FormClosing (object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Disconnect runs before the save, and the configuration is written on every close.
      MainSocket.Disconnect ();
      Configuration.SaveToFile ();
    }

    private void UpdateStatus (ConnectionStatusEventArgs e)
    {
      // Codes without a case leave the status text as it was.
      switch (e.StatusCode)
      {
        // Here, disconnect is the only status that unlocks the login panel.
        case 0:
          Status.Panels[0].Text = "Disconnected.";
          LoginPanel.Locked = false;
          break;
        case 1:
          Status.Panels[0].Text = "Connecting...";
          break;
        case 2:
          Status.Panels[0].Text = "Authorizing...";
          break;
        // Once authorized, the password is dropped unless Save Password is ticked, and the package
        // is then written to LastUserData for the next FormLoad.
        case 3:
          Status.Panels[0].Text = "Authorized, loading...";

          // Remove Password information
          if (LoginPanel.SavePassword == false)
            MainSocket.User.Password = null;

          // Save this user information the last user:
          MainSocket.User.SaveToFile (LastUserData);
          break;
        case 5:
          Status.Panels[0].Text = "Setting up services...";
          break;
        case 6:
          Status.Panels[0].Text = "Connected.";
          Connected ();
          break;
      }
    }

    private void Connected ()
    {
      LoginPanel.Hide ();
      BuddyList1.Show ();
      // Passed by ref so BuddyList can write the group records back into the user's stored data.
      BuddyList1.LoadBuddyList (ref MainSocket.User.ServerStoredInfo);
    }

    public static UserPackage GetLastUser ()
    {
      try
      {
        BinaryFormatter formatter = new BinaryFormatter ();
        Stream stream = new FileStream
          (LastUserData,
           FileMode.Open);
        try
        {
          return (UserPackage)formatter.Deserialize (stream);
        }
        finally
        {
          stream.Close ();
        }
      }
      catch
      {
        // Any failure to open or deserialize, including a missing file, yields an empty
        // UserPackage instead of an exception.
        return new UserPackage ();
      }
    }
  }
}
