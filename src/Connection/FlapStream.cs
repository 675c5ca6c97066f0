using System.Collections;
using System.IO;

namespace Connection
{
  // The framing of ../shared/OSCAR.md: FLAPs on a connection, the SNACs and TLVs inside them.
  // Numbers are big-endian. The stand-in server of stubs/ compiles this file too.
  internal class FlapStream
  {
    public FlapStream (Stream Connection)
    {
      _Stream = Connection;
    }

    Stream _Stream;
    ushort _Sequence;

    // The start of a channel 1 FLAP
    public static readonly byte[] Version = { 0, 0, 0, 1 };
    static readonly byte[] RoastKey = { 0xF3, 0x26, 0x81, 0xC4, 0x39, 0x86, 0xDB, 0x92,
                                        0x71, 0xA3, 0xB9, 0xE6, 0x53, 0x7A, 0x95, 0x7C };

    public void Send (int Channel, byte[] Data)
    {
      MemoryStream Flap = new MemoryStream ();
      Flap.WriteByte (0x2A);
      Flap.WriteByte ((byte)Channel);
      WriteShort (Flap, _Sequence++);
      WriteShort (Flap, Data.Length);
      Flap.Write (Data, 0, Data.Length);
      _Stream.Write (Flap.ToArray (), 0, (int)Flap.Length);
    }

    public byte[] Receive (out int Channel)
    {
      byte[] Header = Read (_Stream, 6);
      Channel = Header[1];
      return Read (_Stream, Header[4] << 8 | Header[5]);
    }

    public void SendSnac (int Family, int Subtype, byte[] Data)
    {
      MemoryStream Snac = new MemoryStream ();
      WriteShort (Snac, Family);
      WriteShort (Snac, Subtype);
      Snac.Write (new byte[6], 0, 6);  // flags and request id
      Snac.Write (Data, 0, Data.Length);
      Send (2, Snac.ToArray ());
    }

    // Reads on to the given SNAC and gives its data; a sign-off or the end of the connection throws.
    public MemoryStream ReceiveSnac (int Family, int Subtype)
    {
      while (true)
      {
        int Channel;
        MemoryStream Snac = new MemoryStream (Receive (out Channel));
        if (Channel == 4)
          throw new EndOfStreamException ();
        if (Channel == 2 && ReadShort (Snac) == Family && ReadShort (Snac) == Subtype)
        {
          Snac.Position = 10;
          return Snac;
        }
      }
    }

    // The password as it is sent: each byte XOR the key byte at the same index modulo 16
    public static byte[] Roast (byte[] Password)
    {
      for (int i = 0; i < Password.Length; i++)
        Password[i] ^= RoastKey[i % RoastKey.Length];
      return Password;
    }

    public static byte[] Read (Stream From, int Count)
    {
      byte[] Data = new byte[Count];
      for (int Done = 0; Done < Count; )
      {
        int Got = From.Read (Data, Done, Count - Done);
        if (Got == 0)
          throw new EndOfStreamException ();
        Done += Got;
      }
      return Data;
    }

    public static ushort ReadShort (Stream From)
    {
      byte[] Data = Read (From, 2);
      return (ushort)(Data[0] << 8 | Data[1]);
    }

    // The TLVs up to the given position, their values keyed by their type (an int)
    public static Hashtable ReadTlvs (Stream From, long End)
    {
      Hashtable Tlvs = new Hashtable ();
      while (From.Position < End)
      {
        int Type = ReadShort (From);
        Tlvs[Type] = Read (From, ReadShort (From));
      }
      return Tlvs;
    }

    public static void WriteShort (Stream To, int Value)
    {
      To.WriteByte ((byte)(Value >> 8));
      To.WriteByte ((byte)Value);
    }

    public static void WriteTlv (Stream To, int Type, byte[] Value)
    {
      WriteShort (To, Type);
      WriteShort (To, Value.Length);
      To.Write (Value, 0, Value.Length);
    }
  }
}
