/*
 * Collects group records in a hashtable keyed by group ID; adding a duplicate ID throws.
 */
using System.Collections;
using Connection.SSI;

namespace Graphical_Interface
{
	public class MasterGroupClass
	{
		public Hashtable ItemList;
		public MasterGroupClass()
		{
			ItemList = new Hashtable ();
		}

		public void AddGroup (ref GroupRecord GroupToAdd)
		{
			ItemList.Add (GroupToAdd.GroupID, GroupToAdd);
		}
	}
}
