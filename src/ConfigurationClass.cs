/*
 * Holds the server, port and last user name, and keeps them as XML in a file relative to the
 * working directory. SaveToFile writes the public properties. LoadFromFile reads them back and
 * falls back to the constructor defaults when the file is absent or unreadable.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Graphical_Interface
{
  [ Serializable ]
  public class ConfigurationClass
  {
    /// <summary>
    /// XmlSerializer needs this parameterless constructor and runs it before applying the stored
    /// values, so any element absent from the file keeps these defaults.
    /// </summary>
    public ConfigurationClass ()
    {
      Server = "login.oscar.aol.com";
      Port = 5190;
      LastUser = "";
    }

    // Configuration filename
    const string ConfigFileLocation = "config.dat";

    // Information
    string _Server;
    int _Port;
    string _LastUser;

    // Properties
    public string Server
    {
      get { return _Server; }
      set { _Server = value; }
    }
    public int Port
    {
      get { return _Port; }
      set { _Port = value; }
    }
    public string LastUser
    {
      get { return _LastUser; }
      set { _LastUser = value; }
    }

    public void SaveToFile ()
    {
      // Creates an XmlSerializer object.
      XmlSerializer formatter;
      // FileMode.Create truncates an existing file, so each save replaces the whole configuration.
      Stream stream =
        new FileStream (ConfigFileLocation,
                        FileMode.Create);
      formatter = new XmlSerializer (typeof (ConfigurationClass));
      try
      {
        formatter.Serialize (stream, this);
      }
      finally
      {
        stream.Close ();
      }
    }
    
    public static ConfigurationClass LoadFromFile ()
    {
      // Declare the local variable to contain the ConfigurationClass object
      ConfigurationClass Configuration;

      // Only a missing file or an XmlSerializer failure, such as malformed or mismatched XML, is
      // absorbed here; other IO errors reach the caller.
      try
      {
        // Creates an XmlSerializer object.
        XmlSerializer formatter;
        Stream stream = 
          new FileStream (ConfigFileLocation,
                          FileMode.Open);
          formatter = new XmlSerializer (typeof (ConfigurationClass));
        try
        {
          Configuration = (ConfigurationClass)formatter.Deserialize (stream);
        }
        finally
        {
          stream.Close ();
        }
      }
      catch (FileNotFoundException)
      {
        // File doesn't exist, return a new configuration class.
        Configuration = new ConfigurationClass ();
      }
      catch (InvalidOperationException)
      {
        // File can't be read, return a new configuration class.
        Configuration = new ConfigurationClass ();
      }
      return Configuration;
    }
  }
}
