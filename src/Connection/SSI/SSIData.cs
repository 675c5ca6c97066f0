using System.Collections;

namespace Connection.SSI
{
  public class SSIData
  {
    // The groups of the server-stored list: GroupRecord values keyed by their GroupID (a boxed ushort);
    // the master group is the one with GroupID 0
    public Hashtable GroupList = new Hashtable ();
  }
}
