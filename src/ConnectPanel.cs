/*
 * A reusable login control with screen name and password boxes, save-password and auto-login check
 * boxes, and a login button. Clicking the button or pressing Enter in either text box raises the
 * parameterless Login event, and the host then reads UserName, Password and the check boxes.
 * PasswordSet turns the password box into a plain-text notice that a stored password will be used,
 * and focusing the box returns it to normal masked entry. Locked disables every input while a
 * connection attempt runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Graphical_Interface
{
	public class ConnectPanel : System.Windows.Forms.UserControl
	{
		#region Events
    /// <summary>
    /// Carries no arguments; handlers pull the entered values from the panel's properties.
    /// </summary>
    public delegate void LoginEventHandler ();
    public event LoginEventHandler Login;
    #endregion
    

		private System.Windows.Forms.TextBox txtSN
    {
			get
      {
        return _txtSN;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        // The setter moves the KeyDown handler from the old box to the new one, so a replaced
        // control no longer fires into this panel.
        if (_txtSN != null)
        {
          _txtSN.KeyDown -= ConnectPanel_KeyDown;
        }
        _txtSN = value;
        if (_txtSN != null)
        {
          _txtSN.KeyDown += ConnectPanel_KeyDown;
        }
      }
		}
		private System.Windows.Forms.PictureBox PictureBox1
    {
			get
      {
        return _PictureBox1;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _PictureBox1 = value;
      }
		}
		private System.Windows.Forms.Label lblSN
    {
			get
      {
        return _lblSN;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _lblSN = value;
      }
		}
		private System.Windows.Forms.Label lblPassword
    {
			get
      {
        return _lblPassword;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _lblPassword = value;
      }
		}
		private System.Windows.Forms.TextBox txtPassword
    {
			get
      {
        return _txtPassword;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        // KeyDown and GotFocus both move with the control, so the stored-password notice is always
        // cleared on focus of whichever box is current.
        if (_txtPassword != null)
        {
          _txtPassword.KeyDown -= ConnectPanel_KeyDown;
          _txtPassword.GotFocus -= txtPassword_GotFocus;
        }
        _txtPassword = value;
        if (_txtPassword != null)
        {
          _txtPassword.KeyDown += ConnectPanel_KeyDown;
          _txtPassword.GotFocus += txtPassword_GotFocus;
        }
      }
		}
		private System.Windows.Forms.CheckBox chkSavePassword
    {
			get
      {
        return _chkSavePassword;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _chkSavePassword = value;
      }
		}
		private System.Windows.Forms.CheckBox chkAutoLogin
    {
			get
      {
        return _chkAutoLogin;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        _chkAutoLogin = value;
      }
		}
		private System.Windows.Forms.Button btnLogin
    {
			get
      {
        return _btnLogin;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      set
      {
        if (_btnLogin != null)
        {
          _btnLogin.Click -= LoginClick;
        }
        _btnLogin = value;
        if (_btnLogin != null)
        {
          _btnLogin.Click += LoginClick;
        }
      }
		}

		#region Properties
    public string UserName
    {
      get { return txtSN.Text; }
      set { txtSN.Text = value; }
    }
    public bool PasswordSet
    {
      get { return _PasswordIsSet; }
      set 
      { 
        if (value == true)
        {
          // '\0' turns masking off so the notice can be read; the notice is not a password, and
          // Password returns null while this state holds.
          txtPassword.PasswordChar = '\0';
          txtPassword.Text = "Password stored, click to change.";
          _PasswordIsSet = true;
        }
        else
        {
          _PasswordIsSet = false;
          txtPassword.Clear ();
          txtPassword.PasswordChar = '*';
        }
      }
    }
    public string Password
    {
      get 
      { 
        // Null means the box holds only the notice, so the caller has to take the password from
        // elsewhere.
        if (_PasswordIsSet == false)
          return txtPassword.Text;
        else
          return null;
      }
    }
    public bool SavePassword
    {
      get { return chkSavePassword.Checked; }
      set { chkSavePassword.Checked = value; }
    }
    public bool AutoLogin
    {
      get { return chkAutoLogin.Checked; }
      set { chkAutoLogin.Checked = value; }
    }
    public bool Locked
    {
      get { return _Locked; }
      set 
      { 
        _Locked = value;
        // The picture and labels stay enabled; only the inputs that could start or change a login
        // are turned off.
        txtSN.Enabled = !value;
        txtPassword.Enabled = !value;
        chkAutoLogin.Enabled = !value;
        chkSavePassword.Enabled = !value;
        btnLogin.Enabled = !value;
      }
    }
    #endregion
		
		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		private System.Windows.Forms.TextBox _txtSN;
		private System.Windows.Forms.PictureBox _PictureBox1;
		private System.Windows.Forms.Label _lblSN;
		private System.Windows.Forms.Label _lblPassword;
		private System.Windows.Forms.TextBox _txtPassword;
		private System.Windows.Forms.Button _btnLogin;
		private System.Windows.Forms.CheckBox _chkSavePassword;
		private System.Windows.Forms.CheckBox _chkAutoLogin;
    private bool _PasswordIsSet;
    private bool _Locked;
		
		#region " Windows Form Designer generated code "
		public ConnectPanel ()
		{
			InitializeComponent();
		}
		
		private System.ComponentModel.IContainer components;
		
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ConnectPanel));
      this.txtSN = new System.Windows.Forms.TextBox();
      this.PictureBox1 = new System.Windows.Forms.PictureBox();
      this.lblSN = new System.Windows.Forms.Label();
      this.lblPassword = new System.Windows.Forms.Label();
      this.txtPassword = new System.Windows.Forms.TextBox();
      this.btnLogin = new System.Windows.Forms.Button();
      this.chkSavePassword = new System.Windows.Forms.CheckBox();
      this.chkAutoLogin = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // txtSN
      // 
      this.txtSN.Location = new System.Drawing.Point(24, 208);
      this.txtSN.Name = "txtSN";
      this.txtSN.Size = new System.Drawing.Size(184, 20);
      this.txtSN.TabIndex = 0;
      this.txtSN.Text = "";
      // 
      // PictureBox1
      // 
      this.PictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.PictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("PictureBox1.Image")));
      this.PictureBox1.Location = new System.Drawing.Point(16, 24);
      this.PictureBox1.Name = "PictureBox1";
      this.PictureBox1.Size = new System.Drawing.Size(200, 152);
      this.PictureBox1.TabIndex = 1;
      this.PictureBox1.TabStop = false;
      // 
      // lblSN
      // 
      this.lblSN.Location = new System.Drawing.Point(24, 192);
      this.lblSN.Name = "lblSN";
      this.lblSN.Size = new System.Drawing.Size(80, 16);
      this.lblSN.TabIndex = 2;
      this.lblSN.Text = "Screen Name";
      // 
      // lblPassword
      // 
      this.lblPassword.Location = new System.Drawing.Point(24, 240);
      this.lblPassword.Name = "lblPassword";
      this.lblPassword.Size = new System.Drawing.Size(56, 16);
      this.lblPassword.TabIndex = 2;
      this.lblPassword.Text = "Password";
      // 
      // txtPassword
      // 
      this.txtPassword.Location = new System.Drawing.Point(24, 256);
      this.txtPassword.Name = "txtPassword";
      this.txtPassword.Size = new System.Drawing.Size(184, 20);
      this.txtPassword.TabIndex = 0;
      this.txtPassword.Text = "";
      // 
      // btnLogin
      // 
      this.btnLogin.Location = new System.Drawing.Point(24, 360);
      this.btnLogin.Name = "btnLogin";
      this.btnLogin.Size = new System.Drawing.Size(184, 48);
      this.btnLogin.TabIndex = 3;
      this.btnLogin.Text = "Login";
      // 
      // chkSavePassword
      // 
      this.chkSavePassword.Location = new System.Drawing.Point(24, 288);
      this.chkSavePassword.Name = "chkSavePassword";
      this.chkSavePassword.Size = new System.Drawing.Size(184, 24);
      this.chkSavePassword.TabIndex = 4;
      this.chkSavePassword.Text = "Save Password";
      // 
      // chkAutoLogin
      // 
      this.chkAutoLogin.Location = new System.Drawing.Point(24, 320);
      this.chkAutoLogin.Name = "chkAutoLogin";
      this.chkAutoLogin.Size = new System.Drawing.Size(184, 24);
      this.chkAutoLogin.TabIndex = 4;
      this.chkAutoLogin.Text = "Auto-Login";
      // 
      // ConnectPanel
      // 
      this.Controls.Add(this.chkSavePassword);
      this.Controls.Add(this.btnLogin);
      this.Controls.Add(this.txtSN);
      this.Controls.Add(this.lblSN);
      this.Controls.Add(this.PictureBox1);
      this.Controls.Add(this.lblPassword);
      this.Controls.Add(this.txtPassword);
      this.Controls.Add(this.chkAutoLogin);
      this.Name = "ConnectPanel";
      this.Size = new System.Drawing.Size(232, 432);
      this.ResumeLayout(false);

		}
		#endregion

    private void txtPassword_GotFocus(object sender, System.EventArgs e)
    {
      // Any focus on the password box, including tabbing into it, discards the stored-password
      // state and clears the notice.
      PasswordSet = false;
    }

    private void LoginClick(object sender, System.EventArgs e)
    {
      // The null check skips raising the event before any host has subscribed.
      if (Login != null)
        Login ();
    }

    private void ConnectPanel_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      // Only Enter triggers a login; other keys reach the box unchanged.
      if (Login != null)
        if (e.KeyCode == Keys.Enter)
          Login ();
    }
  }
}
