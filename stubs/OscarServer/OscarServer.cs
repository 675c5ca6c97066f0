// A stand-in for the OSCAR servers that the program signs in to: both the login and the BOS server of
// ../shared/OSCAR.md on one loopback port, with the accounts of a small text file.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Connection;

namespace Stubs
{
  public class OscarServer
  {
    // Usage: OscarServer.exe PORT ACCOUNTS-FILE
    public static void Main (string[] Arguments)
    {
      OscarServer Server = new OscarServer (Arguments[1]);
      Console.WriteLine ("Listening on 127.0.0.1:{0}", Server.Start (int.Parse (Arguments[0])));
      Thread.Sleep (Timeout.Infinite);
    }

    // Each line: screen name|password|group=buddy,buddy|group=...; # starts a comment
    public OscarServer (string AccountsFile)
    {
      foreach (string Line in File.ReadAllLines (AccountsFile))
        if (Line.Trim () != "" && !Line.StartsWith ("#"))
          _Accounts[Line.Split ('|')[0]] = Line.Split ('|');
    }

    Hashtable _Accounts = new Hashtable ();
    Hashtable _Cookies = Hashtable.Synchronized (new Hashtable ());
    TcpListener _Listener;

    // Listens on 127.0.0.1 at the port (0: any free one) and gives the port.
    public int Start (int Port)
    {
      _Listener = new TcpListener (IPAddress.Loopback, Port);
      _Listener.Start ();
      new Thread (Accept) { IsBackground = true }.Start ();
      return ((IPEndPoint)_Listener.LocalEndpoint).Port;
    }

    public void Stop ()
    {
      _Listener.Stop ();
    }

    void Accept ()
    {
      try
      {
        while (true)
        {
          TcpClient Client = _Listener.AcceptTcpClient ();
          new Thread (delegate () { Serve (Client); }) { IsBackground = true }.Start ();
        }
      }
      catch (SocketException)
      {
        // Stopped.
      }
    }

    void Serve (TcpClient Client)
    {
      string[] Account = null;
      try
      {
        FlapStream Flaps = new FlapStream (Client.GetStream ());
        Flaps.Send (1, FlapStream.Version);
        int Channel;
        byte[] SignOn = Flaps.Receive (out Channel);
        Hashtable Tlvs = FlapStream.ReadTlvs (new MemoryStream (SignOn, 4, SignOn.Length - 4), SignOn.Length - 4);
        if (Tlvs[0x0001] != null)
          Login (Client, Flaps, Tlvs);
        else
        {
          Account = (string[])_Cookies[Convert.ToBase64String ((byte[])Tlvs[0x0006])];
          Bos (Flaps, Account);
        }
      }
      catch (Exception)
      {
        // The connection failed or ended.
      }
      Client.Close ();
      if (Account != null)
        Console.WriteLine ("{0}: connection ended", Account[0]);
    }

    void Login (TcpClient Client, FlapStream Flaps, Hashtable Tlvs)
    {
      byte[] Name = (byte[])Tlvs[0x0001];
      byte[] Password = FlapStream.Roast ((byte[])Tlvs[0x0002]);  // roasting twice gives the password back
      string[] Account = (string[])_Accounts[Encoding.ASCII.GetString (Name)];
      MemoryStream Reply = new MemoryStream ();
      FlapStream.WriteTlv (Reply, 0x0001, Name);
      if (Account == null || Account[1] != Encoding.ASCII.GetString (Password))
        FlapStream.WriteTlv (Reply, 0x0008, new byte[] { 0x00, 0x05 });
      else
      {
        byte[] Cookie = new byte[16];
        new RNGCryptoServiceProvider ().GetBytes (Cookie);
        _Cookies[Convert.ToBase64String (Cookie)] = Account;
        // A real OSCAR login server sends clients on to a separate BOS server. This stub gives its
        // own loopback endpoint, so the same port serves both steps.
        FlapStream.WriteTlv (Reply, 0x0005, Encoding.ASCII.GetBytes (Client.Client.LocalEndPoint.ToString ()));
        FlapStream.WriteTlv (Reply, 0x0006, Cookie);
      }
      Flaps.Send (4, Reply.ToArray ());
    }

    /// <summary>
    /// A real BOS server exchanges many setup SNACs with the client. This stub sends only one
    /// 0x0001/0x0003 SNAC, answers one 0x0013/0x0004 request with the list, and ignores everything
    /// else until a channel 4 frame arrives.
    /// </summary>
    void Bos (FlapStream Flaps, string[] Account)
    {
      Console.WriteLine ("{0}: signed in", Account[0]);  // an unknown cookie throws: the connection closes
      Flaps.SendSnac (0x0001, 0x0003, new byte[] { 0x00, 0x01, 0x00, 0x13 });
      Flaps.ReceiveSnac (0x0013, 0x0004);
      Flaps.SendSnac (0x0013, 0x0006, List (Account));
      int Channel;
      do
        Flaps.Receive (out Channel);
      while (Channel != 4);
      Console.WriteLine ("{0}: signed off", Account[0]);
    }

    // The server-stored list of the account's groups (ids 1, 2, ...) and buddies (item ids 1, 2, ...)
    static byte[] List (string[] Account)
    {
      MemoryStream Items = new MemoryStream ();
      MemoryStream GroupIds = new MemoryStream ();
      int Count = 1;
      int BuddyId = 0;
      for (int Group = 1; Group < Account.Length - 1; Group++)
      {
        string[] Parts = Account[Group + 1].Split ('=');
        FlapStream.WriteShort (GroupIds, Group);
        MemoryStream BuddyIds = new MemoryStream ();
        MemoryStream Buddies = new MemoryStream ();
        foreach (string Buddy in Parts[1].Split (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
          FlapStream.WriteShort (BuddyIds, ++BuddyId);
          WriteItem (Buddies, Buddy, Group, BuddyId, 0, new byte[0]);
          Count++;
        }
        WriteItem (Items, Parts[0], Group, 0, 1, BuddyIds.ToArray ());
        Buddies.WriteTo (Items);
        Count++;
      }
      MemoryStream List = new MemoryStream ();
      List.WriteByte (0);  // version
      FlapStream.WriteShort (List, Count);
      WriteItem (List, "", 0, 0, 1, GroupIds.ToArray ());
      Items.WriteTo (List);
      List.Write (new byte[4], 0, 4);  // last change time
      return List.ToArray ();
    }

    static void WriteItem (Stream To, string Name, int GroupId, int ItemId, int Type, byte[] Ids)
    {
      FlapStream.WriteShort (To, Name.Length);
      To.Write (Encoding.ASCII.GetBytes (Name), 0, Name.Length);
      FlapStream.WriteShort (To, GroupId);
      FlapStream.WriteShort (To, ItemId);
      FlapStream.WriteShort (To, Type);
      MemoryStream Data = new MemoryStream ();
      if (Type == 1)
        FlapStream.WriteTlv (Data, 0x00C8, Ids);
      FlapStream.WriteShort (To, (int)Data.Length);
      Data.WriteTo (To);
    }
  }
}
