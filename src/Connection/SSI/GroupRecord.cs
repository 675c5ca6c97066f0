namespace Connection.SSI
{
  public struct GroupRecord
  {
    public ushort GroupID;
    public string Name;
    // The item ids of the group's buddies; for the master group, the ids of its groups
    public ushort[] BuddyRecords;
  }
}
