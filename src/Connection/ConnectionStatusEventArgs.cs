using System;

namespace Connection
{
  public delegate void ConnectionStatusHandler (ConnectionStatusEventArgs e);

  public class ConnectionStatusEventArgs : EventArgs
  {
    public ConnectionStatusEventArgs (int StatusCode)
    {
      _StatusCode = StatusCode;
    }

    int _StatusCode;

    // 0 disconnected, 1 to 6 the steps of the sign-in (see OscarSocket)
    public int StatusCode
    {
      get { return _StatusCode; }
    }
  }
}
