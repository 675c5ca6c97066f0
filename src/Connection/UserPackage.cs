/*
 * Holds a screen name and an optional password for signing in, and writes the whole object to a
 * file with BinaryFormatter. The server-stored list is attached only at run time and is left out
 * of that file.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Connection.SSI;

namespace Connection
{
  [ Serializable ]
  public class UserPackage
  {
    /// <summary>
    /// The parameterless form gives an empty screen name and a null password, so HasPassword starts
    /// false.
    /// </summary>
    public UserPackage () : this ("", null)
    {
    }

    public UserPackage (string ScreenName, string Password)
    {
      _SignInScreenName = ScreenName;
      _Password = Password;
    }

    // Information
    string _SignInScreenName;
    string _Password;

    // The server-stored list, filled in by OscarSocket once signed in
    [ NonSerialized ]
    public SSIData ServerStoredInfo;

    // Properties
    public string SignInScreenName
    {
      get { return _SignInScreenName; }
    }
    public string Password
    {
      get { return _Password; }
      set { _Password = value; }
    }
    public bool HasPassword
    {
      // A null password means none was given or saved. An empty string still counts as having one.
      get { return _Password != null; }
    }

    public void SaveToFile (string FileName)
    {
      BinaryFormatter formatter = new BinaryFormatter ();
      // FileMode.Create replaces any existing file. The finally block closes the stream even when
      // Serialize throws.
      Stream stream = new FileStream (FileName, FileMode.Create);
      try
      {
        formatter.Serialize (stream, this);
      }
      finally
      {
        stream.Close ();
      }
    }
  }
}
