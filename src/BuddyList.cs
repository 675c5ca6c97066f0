/*
 * Shows the signed-in user's groups as top-level tree nodes. LoadBuddyList reads the group IDs
 * held by group 0 and collects those groups into a MasterGroupClass keyed by ID. ActivateBuddyList
 * then adds one node per collected group name.
 */
using System.Windows.Forms;
using System.ComponentModel;
using Connection;
using Connection.SSI;

namespace Graphical_Interface
{
	public class BuddyList : System.Windows.Forms.TreeView
	{
		private SSIData BuddyData;
		/// <summary>
		/// Keeps its contents across calls, so loading the same group ID a second time makes the
		/// hashtable add throw.
		/// </summary>
		private MasterGroupClass MasterGroup;
		private System.ComponentModel.IContainer components;

    public SSIData Buddies
    {
      get { return BuddyData; }
      set { BuddyData = value; }
    }
		public BuddyList ()
		{
			MasterGroup = new MasterGroupClass();

			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
    
    public void LoadBuddyList (ref SSIData UserData)
		{
			// Group 0 acts as the root: its BuddyRecords are read as the IDs of the groups to
			// show.
			foreach ( ushort GroupID in ((GroupRecord)UserData.GroupList[(ushort)0]).BuddyRecords )
			{
				GroupRecord CurrentGroup = (GroupRecord)(UserData.GroupList[GroupID]);
				// Add group to the master list
				MasterGroup.AddGroup(ref CurrentGroup);
				UserData.GroupList[GroupID] = CurrentGroup;
			} // foreach
			ActivateBuddyList();

		}

    public void ActivateBuddyList ()
		{
			GroupRecord Group;
			System.Collections.IDictionaryEnumerator enumerator;
			
			// Hashtable order is unspecified, so the node order need not match the order in group
			// 0.
			enumerator = MasterGroup.ItemList.GetEnumerator ();
			while ( enumerator.MoveNext () )
			{
				Group = (GroupRecord)enumerator.Value;
				Nodes.Add (Group.Name);
			} // while
		} // End Public Function ActivateBuddyList
	} // End Class BuddyList
}
