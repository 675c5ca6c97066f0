using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Connection.SSI;

namespace Connection
{
  // Signs a user in to an OSCAR login server, then to the BOS server that it names, and loads the
  // server-stored list. ConnectionStatusChange comes from the socket's own thread:
  // 1 connecting, 2 credentials sent, 3 cookie received, 4 connecting to the BOS server,
  // 5 host ready and list requested, 6 list stored in User.ServerStoredInfo, 0 disconnected.
  public class OscarSocket
  {
    public event ConnectionStatusHandler ConnectionStatusChange;

    UserPackage _User;
    TcpClient _Client;
    FlapStream _Flaps;
    // Counts the sign-ins and Disconnect calls: a thread whose count has passed raises nothing more
    volatile int _Session;

    public UserPackage User
    {
      get { return _User; }
      set { _User = value; }
    }

    // Returns at once; the sign-in runs on a thread of its own.
    public void Connect (string Server, int Port)
    {
      int Session = ++_Session;
      Thread Worker = new Thread (delegate () { Run (Session, Server, Port); });
      Worker.IsBackground = true;
      Worker.Start ();
    }

    public void Disconnect ()
    {
      int Session = ++_Session;
      try
      {
        if (_Client != null)
          _Flaps.Send (4, new byte[0]);
      }
      catch (Exception)
      {
        // The connection is gone already.
      }
      Close ();
      Raise (Session, 0);
    }

    void Run (int Session, string Server, int Port)
    {
      try
      {
        // Login server
        Raise (Session, 1);
        Open (Server, Port);
        MemoryStream Packet = new MemoryStream ();
        Packet.Write (FlapStream.Version, 0, 4);
        FlapStream.WriteTlv (Packet, 0x0001, Encoding.ASCII.GetBytes (User.SignInScreenName));
        FlapStream.WriteTlv (Packet, 0x0002, FlapStream.Roast (Encoding.ASCII.GetBytes (User.Password)));
        _Flaps.Send (1, Packet.ToArray ());
        Raise (Session, 2);
        int Channel;
        byte[] Reply = _Flaps.Receive (out Channel);
        Hashtable Tlvs = FlapStream.ReadTlvs (new MemoryStream (Reply), Reply.Length);
        Close ();
        if (Tlvs[0x0006] == null)
          throw new IOException ("Sign-in refused");
        Raise (Session, 3);

        // BOS server
        Raise (Session, 4);
        string Address = Encoding.ASCII.GetString ((byte[])Tlvs[0x0005]);
        int Colon = Address.LastIndexOf (':');
        Open (Address.Substring (0, Colon), int.Parse (Address.Substring (Colon + 1)));
        Packet = new MemoryStream ();
        Packet.Write (FlapStream.Version, 0, 4);
        FlapStream.WriteTlv (Packet, 0x0006, (byte[])Tlvs[0x0006]);
        _Flaps.Send (1, Packet.ToArray ());
        _Flaps.ReceiveSnac (0x0001, 0x0003);
        _Flaps.SendSnac (0x0013, 0x0004, new byte[0]);
        Raise (Session, 5);
        User.ServerStoredInfo = ReadList (_Flaps.ReceiveSnac (0x0013, 0x0006));
        _Flaps.SendSnac (0x0013, 0x0007, new byte[0]);
        _Flaps.SendSnac (0x0001, 0x0002, new byte[0]);
        Raise (Session, 6);

        // The connection stays open until either side ends it.
        do
          _Flaps.Receive (out Channel);
        while (Channel != 4);
      }
      catch (Exception)
      {
        // A refusal, a failed or closed connection, or an event handler that threw: disconnected.
      }
      try
      {
        if (Session == _Session)
        {
          Close ();
          Raise (Session, 0);
        }
      }
      catch (Exception)
      {
        // A failure never leaves the socket's thread.
      }
    }

    void Open (string Server, int Port)
    {
      _Client = new TcpClient (Server, Port);
      _Flaps = new FlapStream (_Client.GetStream ());
      int Channel;
      _Flaps.Receive (out Channel);  // the server's hello
    }

    void Close ()
    {
      TcpClient Client = _Client;
      _Client = null;
      if (Client != null)
        Client.Close ();
    }

    void Raise (int Session, int StatusCode)
    {
      ConnectionStatusHandler Handler = ConnectionStatusChange;
      if (Session == _Session && Handler != null)
        Handler (new ConnectionStatusEventArgs (StatusCode));
    }

    // The server-stored list: its groups by group id; buddy items are read past.
    static SSIData ReadList (Stream From)
    {
      SSIData List = new SSIData ();
      From.ReadByte ();  // version
      for (int Count = FlapStream.ReadShort (From); Count > 0; Count--)
      {
        GroupRecord Item = new GroupRecord ();
        Item.Name = Encoding.ASCII.GetString (FlapStream.Read (From, FlapStream.ReadShort (From)));
        Item.GroupID = FlapStream.ReadShort (From);
        FlapStream.ReadShort (From);  // item id
        int Type = FlapStream.ReadShort (From);
        int Length = FlapStream.ReadShort (From);
        byte[] Ids = (byte[])FlapStream.ReadTlvs (From, From.Position + Length)[0x00C8];
        if (Type != 1)
          continue;
        Item.BuddyRecords = new ushort[Ids == null ? 0 : Ids.Length / 2];
        for (int i = 0; i < Item.BuddyRecords.Length; i++)
          Item.BuddyRecords[i] = (ushort)(Ids[2 * i] << 8 | Ids[2 * i + 1]);
        List.GroupList[Item.GroupID] = Item;
      }
      return List;
    }
  }
}
