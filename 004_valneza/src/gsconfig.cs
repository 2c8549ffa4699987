/*
 * Holds process-wide settings in static fields whose initializers act as defaults until LoadConfig
 * reads an XML file and overwrites them. LoadConfig first checks that the file can be opened, then
 * parses it and copies the value attribute of the first element with each expected tag name into
 * the matching field. After that it copies a template database into the temp folder if none is
 * there and advances the id counter that nextID keeps in a small binary file. The parsed document
 * is kept so that saveConfig can write it back to the temp folder later.
 */
using System;
using System.IO;
using System.Text;
using System.Data.Odbc;
using System.Reflection;

using System.Xml;

using GarsaLix;

namespace valneza
{
	public class GSConfig
	{
    public static string mapOutputPath = Path.GetTempPath();
    public static string viewListFile = "c:\\projects\\gs\\xml\\gs-views.xml";
    public static string mapServerURL = "http://127.0.0.1/zentaza/gsService.asmx";
    public static string mapURL = "http://127.0.0.1/zentaza/";
    public static bool LogErrorsToFile = true;
    public static string errorLogFile = Path.GetTempPath() + "gsnet.err.log";
    public static string localMapPath = Path.GetTempPath();
    public static string renrilioODBC = "DSN=mgcdata";
    public static string localAccessConn = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=C:\projects\renrilio\database\mgcdata.mdb;Mode=Share Deny None";
    public static bool showErrorDialogs = false;
    /// <summary>
    /// Starting value that nextID hands out when no counter file can be read; afterwards it holds
    /// the id most recently returned.
    /// </summary>
    public static int lastID = 3000;

    // Desktop Viewer fields
    public static string DVConnection = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=C:\projects\geckoviewer\database\dv.mdb;Mode=Share Deny None;";
    public static string DVDataConnection = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=C:\projects\geckoviewer\database\dvdata.mdb;Mode=Share Deny None;";
    public static string DVShapePath= "";

    /// <summary>
    /// Assigned by LoadConfig and written out by saveConfig; it stays null until LoadConfig gets
    /// past the file check.
    /// </summary>
    private static XmlDocument xmlDoc;

    public GSConfig()
    {}

    public static bool LoadConfig(string cfgfile) {
      // Opening and closing the file first means a missing or unreadable file returns false
      // without being logged, while the parse errors below are logged.
      try {
        FileStream fs = new FileStream(cfgfile,
          FileMode.Open,
          FileAccess.Read,
          FileShare.ReadWrite);
        fs.Close();
      }
      catch (Exception) {
        // Just return that we didn't read successfully
        return false;
      }

      try {
        xmlDoc = new XmlDocument();
        // With no resolver, Load does not fetch external DTDs or entities that the file refers to.
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(cfgfile);
        XmlNode node;

        // Each lookup takes the first element with that tag name. A missing element or value
        // attribute throws into the catch, so the fields before it keep their new values, the
        // fields after it keep their old ones, and LoadConfig returns false.
        node = xmlDoc.GetElementsByTagName("mapoutputpath").Item(0);
        mapOutputPath = node.Attributes.GetNamedItem("value").Value;

        node = xmlDoc.GetElementsByTagName("viewlistfile").Item(0);
        viewListFile = node.Attributes.GetNamedItem("value").Value;

        node = xmlDoc.GetElementsByTagName("mapserverurl").Item(0);
        mapServerURL = node.Attributes.GetNamedItem("value").Value;

        node = xmlDoc.GetElementsByTagName("mapurl").Item(0);
        mapURL = node.Attributes.GetNamedItem("value").Value;

        node = xmlDoc.GetElementsByTagName("logerrorstofile").Item(0);
        // The flag is stored as an integer: "0" gives false, any other number gives true, and
        // non-numeric text throws into the catch below.
        int i = Convert.ToInt32(node.Attributes.GetNamedItem("value").Value);
        LogErrorsToFile = (i==0)?false:true;

        node = xmlDoc.GetElementsByTagName("errorlogfile").Item(0);
        errorLogFile = node.Attributes.GetNamedItem("value").Value;

        node = xmlDoc.GetElementsByTagName("localmappath").Item(0);
        localMapPath = node.Attributes.GetNamedItem("value").Value;

        node = xmlDoc.GetElementsByTagName("renrilio-odbc").Item(0);
        renrilioODBC = node.Attributes.GetNamedItem("value").Value;

        node = xmlDoc.GetElementsByTagName("local-access").Item(0);
        localAccessConn = node.Attributes.GetNamedItem("value").Value;

        // Desktop Viewer Fields
        node = xmlDoc.GetElementsByTagName("dv-connection").Item(0);
        DVConnection = node.Attributes.GetNamedItem("value").Value;
        node = xmlDoc.GetElementsByTagName("dv-dataconnection").Item(0);
        DVDataConnection = node.Attributes.GetNamedItem("value").Value;

        node = xmlDoc.GetElementsByTagName("dv-shapepath").Item(0);
        DVShapePath = node.Attributes.GetNamedItem("value").Value;


        // These steps run only after every setting has been read, so a parse failure skips
        // creating the database copy and advancing the id.
        extractMDB();
        nextID();
      }
      catch (Exception e) {
        GARLERALogger.LogError("GSConfig.LoadConfig", e, cfgfile);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Reads GSConfig.xml from the user's temp folder, which is the same location saveConfig writes
    /// to.
    /// </summary>
    public static bool LoadConfig() {
      string tempPath = Path.GetTempPath();
      tempPath+= "GSConfig.xml";
      return LoadConfig(tempPath);
    }

    /// <summary>
    /// Copies the embedded template database resource to a fixed file in the temp folder. An
    /// existing copy is left untouched, so changes made to it survive later loads.
    /// </summary>
    private static void extractMDB() {
      // Create a mdb for this environment
      StringBuilder sb = new StringBuilder(Path.GetTempPath());      
      sb.Append(@"mgctemp.mdb");

      if (File.Exists(sb.ToString())) {
        // Already extracted. Use this one
      }
      else {
        Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("RENRILIOLib.template.mdb");
        // The buffer is sized from the stream length, and the whole resource is read with one
        // call.
        byte[] b = new byte[s.Length];
        s.Read(b, 0, (int)s.Length);
						
        FileStream fs = new FileStream(sb.ToString(), FileMode.Create);
        fs.Write(b, 0, (int)s.Length);
        fs.Close();
      }
    }

    /// <summary>
    /// Returns a unique id.
    /// </summary>
    /// <returns type="int">
    /// A unique id that can be used as an id for insert rows.
    /// </returns>
    public static int nextID() {
      // Reads the last stored id, adds one, and writes the result back before returning it, so a
      // stored 3005 yields 3006. If the file is missing or unreadable, the current lastID is
      // written and returned as is; at the default of 3000, the first call returns 3000 and the
      // next returns 3001. LoadConfig itself uses up one id.
      string lastfile = Path.GetTempPath();
      lastfile+= @"mgcid.dat";
      try {
        FileStream readStream = new FileStream(lastfile,
        FileMode.Open,
        FileAccess.Read,
        FileShare.ReadWrite);
        BinaryReader br = new BinaryReader(readStream);
        lastID = br.ReadInt32() + 1;
        readStream.Close();
      }
      catch (Exception) {}

      FileStream writeStream = new FileStream(lastfile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
      BinaryWriter bw = new BinaryWriter(writeStream);
      bw.Write(lastID);
      bw.Flush();
      writeStream.Close();
      return lastID;
    }

    /// <summary>
    /// Save the config.
    /// </summary>
    /// <returns>True if the config file saved properly.</returns>
    public static bool saveConfig() {
      // Writes the document as LoadConfig parsed it, so values changed in the static fields
      // afterwards are not saved. Any failure returns false, including the case where no document
      // has been loaded yet.
      try {
        string cfgfile = Path.GetTempPath();
        cfgfile+= @"GSConfig.xml";
        xmlDoc.Save(cfgfile);
        return true;
      }
      catch (Exception) {
        return false;
      }
    }
  }
}
