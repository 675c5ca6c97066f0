/*
 * Drives MainForm and OscarSocket end to end against the stub server. Each test gets a fresh
 * temporary working folder holding an accounts file and a config.dat aimed at that server, and
 * Dispose stops the server afterwards. The helpers find controls by name and pump the message loop
 * while polling. They also fill in and submit the login panel. The tests then check the status
 * bar, the tree, the saved files and the server's console log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Connection;
using Connection.SSI;
using Graphical_Interface;
using Stubs;
using Xunit;

// The jobs of ../shared/JOBS.md through MainForm, against the stand-in server on a free loopback port,
// each in a new working folder whose config.dat points at it.
public class Tests : IDisposable
{
  OscarServer Server;
  int Port;

  public Tests ()
  {
    // Switching the current directory makes relative paths such as config.dat and accounts.txt
    // land in this new folder, so tests never see each other's files.
    Environment.CurrentDirectory = Directory.CreateDirectory (Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ())).FullName;
    // Alice gets three groups: Friends with two buddies, Co-Workers with one, and Family with
    // none, because the empty text after "=" yields no entries. The group and buddy-count checks
    // below rely on exactly this.
    File.WriteAllText ("accounts.txt", "alice|wonderland|Friends=bob,carol|Co-Workers=dave|Family=\n");
    Server = new OscarServer ("accounts.txt");
    // Port 0 lets the listener pick any free port. The actual port it returns goes into config.dat
    // so MainForm connects to this server.
    Port = Server.Start (0);
    new ConfigurationClass { Server = "127.0.0.1", Port = Port }.SaveToFile ();
  }

  public void Dispose ()
  {
    Server.Stop ();
  }

  static T Find<T> (Control Form, string Name) where T : Control
  {
    // Searches nested controls too. A name with no match throws, because the result array is
    // empty.
    return (T)Form.Controls.Find (Name, true)[0];
  }

  static string Status (Form Form)
  {
    return Find<StatusBar> (Form, "Status").Panels[0].Text;
  }

  static void WaitFor (Func<bool> Done)
  {
    // Polls at most 1000 times with 10 ms sleeps, about ten seconds. A timeout returns quietly,
    // and the caller's assertion then reports the failure. DoEvents lets the form handle its
    // queued messages between checks.
    for (int i = 0; i < 1000 && !Done (); i++)
    {
      Application.DoEvents ();
      Thread.Sleep (10);
    }
  }

  static MainForm Open ()
  {
    MainForm Form = new MainForm ();
    Form.Show ();
    return Form;
  }

  static MainForm ClickLogin (MainForm Form)
  {
    Find<Button> (Form, "btnLogin").PerformClick ();
    // Either final status ends the wait, so a failed login returns as soon as "Disconnected."
    // shows.
    WaitFor (() => Status (Form) == "Connected." || Status (Form) == "Disconnected.");
    return Form;
  }

  static MainForm SignIn (string ScreenName, string Password, bool SavePassword)
  {
    MainForm Form = Open ();
    Find<TextBox> (Form, "txtSN").Text = ScreenName;
    Find<TextBox> (Form, "txtPassword").Text = Password;
    Find<CheckBox> (Form, "chkSavePassword").Checked = SavePassword;
    return ClickLogin (Form);
  }

  [Fact]
  public void StartShowsTheLoginPanel ()
  {
    MainForm Form = Open ();
    Assert.True (Find<ConnectPanel> (Form, "LoginPanel").Visible);
    Assert.NotNull (Find<PictureBox> (Form, "PictureBox1").Image);
    Assert.Equal ("Login", Find<Button> (Form, "btnLogin").Text);
    Assert.True (Find<StatusBar> (Form, "Status").ShowPanels);
    Form.Close ();
  }

  [Fact]
  public void SettingsAreSavedAndAMissingOrUnreadableFileGivesTheDefaults ()
  {
    new ConfigurationClass { Server = "example.test", Port = 1234, LastUser = "bob" }.SaveToFile ();
    ConfigurationClass Read = ConfigurationClass.LoadFromFile ();
    Assert.Equal (("example.test", 1234, "bob"), (Read.Server, Read.Port, Read.LastUser));
    File.WriteAllText ("config.dat", "not a configuration");
    // An unreadable file and a missing one both fall back to the default port 5190.
    Assert.Equal (5190, ConfigurationClass.LoadFromFile ().Port);
    File.Delete ("config.dat");
    Assert.Equal (5190, ConfigurationClass.LoadFromFile ().Port);
  }

  [Fact]
  public void SignInShowsTheGroupsOfTheList ()
  {
    MainForm Form = SignIn ("alice", "wonderland", false);
    Assert.Equal ("Connected.", Status (Form));
    Assert.False (Find<ConnectPanel> (Form, "LoginPanel").Visible);
    IEnumerable<string> Groups = Find<TreeView> (Form, "BuddyList1").Nodes.Cast<TreeNode> ().Select (Node => Node.Text);
    Assert.Equal (new[] { "Co-Workers", "Family", "Friends" }, Groups.OrderBy (Name => Name));
    Form.Close ();
  }

  [Fact]
  public void AWrongPasswordOrNoServerEndsDisconnected ()
  {
    MainForm Form = SignIn ("alice", "wrong", false);
    Assert.Equal ("Disconnected.", Status (Form));
    Assert.Empty (Find<TreeView> (Form, "BuddyList1").Nodes);
    // The panel unlocks for another try
    Find<TextBox> (Form, "txtPassword").Text = "wonderland";
    Find<Button> (Form, "btnLogin").PerformClick ();
    WaitFor (() => Status (Form) == "Connected.");
    Assert.Equal ("Connected.", Status (Form));
    Form.Close ();
    // Once the server is stopped, nothing listens on the configured port, so the next sign-in must
    // end Disconnected.
    Server.Stop ();
    Form = SignIn ("alice", "wonderland", false);
    Assert.Equal ("Disconnected.", Status (Form));
    Form.Close ();
  }

  [Fact]
  public void TheLastUserIsSavedWithThePasswordOnlyWhenAsked ()
  {
    SignIn ("alice", "wonderland", false).Close ();
    UserPackage Last = MainForm.GetLastUser ();
    Assert.Equal ("alice", Last.SignInScreenName);
    // Signing in with the save box unchecked still records the user, but without the password.
    Assert.False (Last.HasPassword);

    SignIn ("alice", "wonderland", true).Close ();
    MainForm Form = Open ();
    Assert.Equal ("alice", Find<TextBox> (Form, "txtSN").Text);
    // With a saved password, the field shows a notice instead of the password, yet logging in from
    // it still succeeds.
    Assert.Equal ("Password stored, click to change.", Find<TextBox> (Form, "txtPassword").Text);
    Assert.True (Find<CheckBox> (Form, "chkSavePassword").Checked);
    Assert.Equal ("Connected.", Status (ClickLogin (Form)));
    Form.Close ();

    // Going into the password field clears the stored one, and the new one is used
    Form = Open ();
    Find<TextBox> (Form, "txtPassword").Focus ();
    Find<TextBox> (Form, "txtPassword").Text = "wrong";
    Assert.Equal ("Disconnected.", Status (ClickLogin (Form)));
    Form.Close ();
  }

  [Fact]
  public void ClosingSignsOffAndWritesTheSettings ()
  {
    StringWriter ServerLog = new StringWriter ();
    // Redirects console output so the stub's "signed in" and "signed off" lines, written from its
    // own threads, collect in ServerLog.
    Console.SetOut (ServerLog);
    MainForm Form = SignIn ("alice", "wonderland", false);
    // Removing config.dat after sign-in proves that Close itself writes the settings back.
    File.Delete ("config.dat");
    Form.Close ();
    Assert.True (File.Exists ("config.dat"));
    // The sign-off reaches the server on another thread, so the log is polled rather than read
    // once.
    WaitFor (() => ServerLog.ToString ().Contains ("alice: signed off"));
    Assert.Contains ("alice: signed off", ServerLog.ToString ());
  }

  [Fact]
  public void TheSocketStoresTheListAndDisconnectEndsIt ()
  {
    OscarSocket Socket = new OscarSocket ();
    List<int> Codes = new List<int> ();
    // Every read and write of Codes takes the same lock, since the status events arrive while the
    // test thread is polling the list.
    Socket.ConnectionStatusChange += e => { lock (Codes) Codes.Add (e.StatusCode); };
    Socket.User = new UserPackage ("alice", "wonderland");
    Socket.Connect ("127.0.0.1", Port);
    WaitFor (() => { lock (Codes) return Codes.Contains (6); });
    // A successful sign-in reports codes 1 through 6 in this order, and 6 is what ends the wait.
    Assert.Equal (new[] { 1, 2, 3, 4, 5, 6 }, Codes);

    // The groups by their ushort ids, the master group's ids naming the others; buddies read past
    Hashtable List = Socket.User.ServerStoredInfo.GroupList;
    // Id 0 is the master group, whose id list names every other group. From the stub these are ids
    // 1, 2 and 3.
    GroupRecord Master = (GroupRecord)List[(ushort)0];
    Assert.Equal (List.Keys.Cast<ushort> ().Where (Id => Id != 0).OrderBy (Id => Id), Master.BuddyRecords.OrderBy (Id => Id));
    Dictionary<string, int> Buddies = Master.BuddyRecords.Select (Id => (GroupRecord)List[Id]).ToDictionary (Group => Group.Name, Group => Group.BuddyRecords.Length);
    Assert.Equal (new Dictionary<string, int> { { "Friends", 2 }, { "Co-Workers", 1 }, { "Family", 0 } }, Buddies);

    Socket.Disconnect ();
    // A fixed half-second pause instead of polling, after which the single code 0 from Disconnect
    // must be the only addition.
    Thread.Sleep (500);
    Assert.Equal (new[] { 1, 2, 3, 4, 5, 6, 0 }, Codes);
  }
}
