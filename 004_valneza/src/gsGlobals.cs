/*
 * Turns SVG colour strings into System.Drawing colours, either by parsing an rgb(r,g,b) form or by
 * matching a lower-cased name against a static table that populateSVGColours fills once. Name
 * lookups read that table without checking that it exists, so populateSVGColours has to run before
 * SVGColours is given anything other than an rgb string. A static counter hands out increasing
 * integer IDs, and webFileName draws from the same counter, so each file name it builds uses up an
 * ID that getNextID would otherwise have returned. UsageCallback sends one HTTP GET that carries
 * the library version and ignores every failure.
 */
using System;
using System.Net;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Data.SqlClient;
using System.Text;

namespace valneza
{
  /*! 
  <summary>
  gsGlobals provides central functions used throughout the SVGIS UI libraries and control classes. Its methods are static.
  </summary>
  */
  public class gsGlobals
  {
    /// <summary>
    /// Has no state of its own to set up; every member is static, so no instance is needed to call
    /// them.
    /// </summary>
    public gsGlobals()
    {
    }

    /// <summary>
    /// Public and not readonly, so any caller can change it; UsageCallback reads it at call time
    /// for both its vsn and version query parameters.
    /// </summary>
    public static string _gslib_version = "20101119.1";
    /// <summary>
    /// Stays null until populateSVGColours runs. After that it holds 150 SVGColour objects whose
    /// name and rgb fields are filled by index, and SVGColours scans the first 148 of them.
    /// </summary>
    private static ArrayList svgColours = null;

    // a static variable for internal integer ID's generation.
    private static int lastID = 500000;

    /// <summary>
    /// Resolves an SVG colour value. Any string containing rgb( in any letter case is parsed into
    /// three components, and anything else is matched by name. An unknown name yields White rather
    /// than an error, and a null name throws NullReferenceException at the first ToLower call.
    /// </summary>
    public static System.Drawing.Color SVGColours(string name)
    {
      // The test finds rgb( anywhere in the string, not only at the start, so text before it is
      // ignored as long as that text holds no '(' of its own.
      if (name.ToLower().IndexOf("rgb(") >= 0)
      {
        // Walks from the start to the first '(' in the string. For rgb(10,20,30) it stops at index
        // 3, and the increment below moves to index 4, the first digit of red.
        int index = 0;
        while (name[index] != '(') index++;
        index++;
        // Red is every character up to the next comma, which for rgb(10,20,30) is 10, read from
        // indexes 4 and 5. A string with no comma here runs the index past the end and throws
        // IndexOutOfRangeException.
        StringBuilder sRbuilder = new StringBuilder();
        while (name[index] != ',')
        {
          sRbuilder.Append(name[index]);
          index++;
        }
        // Convert.ToInt32 accepts leading and trailing spaces, so rgb(10, 20, 30) parses.
        // Percentages, decimals or an empty component throw FormatException instead.
        int iR = Convert.ToInt32(sRbuilder.ToString());
        // Steps over the comma so that the green scan starts on its first character, index 7 in
        // the example.
        index++;
        StringBuilder sGbuilder = new StringBuilder();
        while (name[index] != ',')
        {
          sGbuilder.Append(name[index]);
          index++;
        }
        // Green ends at the second comma, index 9 in the example, which gives 20; the step after
        // it lands on index 10.
        int iG = Convert.ToInt32(sGbuilder.ToString());
        index++;
        StringBuilder sBbuilder = new StringBuilder();
        // Blue stops at ')' or at the end of the string, so a missing closing bracket still
        // parses. rgb(10,20,30) stops at index 12, and rgb(10,20,30 stops at the end, and both
        // give 30.
        while (index < name.Length && name[index] != ')')
        {
          sBbuilder.Append(name[index]);
          index++;
        }
        int iB = Convert.ToInt32(sBbuilder.ToString());
        // This FromArgb overload sets alpha to 255 and throws ArgumentException if any component
        // is outside 0 to 255, so rgb(300,0,0) fails here rather than being clamped.
        return System.Drawing.Color.FromArgb(iR, iG, iB);
      }
      else
      {
        // Returned when no table entry matches, so a misspelt name renders as white without any
        // error.
        System.Drawing.Color notFoundColor = System.Drawing.Color.White;
        // Scans slots 0 to 147 in order and returns on the first match. The names stored by
        // populateSVGColours are all distinct, so the order of the scan does not change the
        // result.
        for (int i = 0; i < 148; i++)
        {
          // Slots whose name is null are skipped rather than compared, because CompareTo is called
          // on the stored name and would throw on null.
          if (((SVGColour)svgColours[i]).name != null)
          {
            // Only the argument is lower-cased, and every stored name is lower case, so Red and
            // RED both find the red entry. Surrounding spaces are not trimmed, so ' red' falls
            // through to White.
            if (((SVGColour)svgColours[i]).name.CompareTo(name.ToLower()) == 0)
            {
              return ((SVGColour)svgColours[i]).rgb;
            }
          }
        }
        return notFoundColor;
      }
    }


    /*! 
     <summary>A basic function to get the next internal integer identifier</summary>
     \returns  the integer ID to set.
    */
    public static int getNextID()
    {
      // The increment comes before the return, so the first call returns 500001 and the next
      // 500002. The counter is static, so every caller in the process draws from one sequence.
      lastID++;
      return lastID;
    }

    /// <summary>
    /// Builds an output file name from the configured prefix, a fresh ID and the suffix. No
    /// separator is added between the prefix and the ID, so the prefix must carry any path
    /// separator it needs. With prefix P, the first ID drawn and suffix svg, the result is
    /// P500001.svg.
    /// </summary>
    public static string webFileName(string suffix)
    {
      StringBuilder mapName = new StringBuilder(GSConfig.mapOutputPath);
      // Takes an ID from the same counter as getNextID, so a call to either one moves the sequence
      // forward for the other.
      mapName.Append(gsGlobals.getNextID());
      mapName.Append(".");
      // The dot is supplied here, so callers pass the suffix without one; passing .svg would give
      // a double dot.
      mapName.Append(suffix);
      return mapName.ToString();
    }


    /// <summary>
    /// Returns true on every call, whatever the environment or input.
    /// </summary>
    private static bool checkReg()
    {
      return true;
    }

    /// <summary>
    /// Sends one synchronous HTTP GET that carries the library version and a fixed system name,
    /// then throws the response away. The caller waits until the reply comes or the timeout ends,
    /// and nothing is reported back either way.
    /// </summary>
    public static void UsageCallback()
    {
      // Every exception is caught and dropped below, including timeouts and network or proxy
      // errors, so a failed request never reaches the caller.
      try
      {
        // In the query string, vsn and version both carry _gslib_version, and sysname is a fixed
        // value.
        StringBuilder surl = new StringBuilder("http://usage.example/usage.asp?");
        surl.Append("vsn=");
        surl.Append(_gslib_version);
        surl.Append("&sysname=zentaza");
        surl.Append("&version=");
        surl.Append(_gslib_version);

        WebProxy proxyObject = null;
        // Uses the default proxy settings, so the request goes through the same proxy as the
        // machine's other web traffic.
        proxyObject = WebProxy.GetDefaultProxy();

        HttpWebRequest httpreq =
           (HttpWebRequest)WebRequest.Create(surl.ToString());

        httpreq.Proxy = proxyObject;
        // a second seems reasonable e.g. if you are dial up.
        httpreq.Timeout = 1000;

        // we don't care about the response.
        HttpWebResponse httpresp =
           (HttpWebResponse)httpreq.GetResponse();
        // Closing the response frees the underlying connection. GetResponse throws for non-success
        // status codes, so those cases end in the catch block instead of here.
        httpresp.Close();
      }
      catch (System.Exception)
      {
      }
    }

    ///! This method populates an array that will provide utility to return colours for SVG definitions.
    public static void populateSVGColours()
    {
      // Makes the call safe to repeat: once the list exists, later calls return at once and leave
      // the filled table as it is.
      if (svgColours != null)
      {
        return;
      }
      // Creates all slots before filling any, because entries are set by index and the ArrayList
      // indexer throws for a slot that does not exist yet.
      svgColours = new ArrayList();
      // Slots 0 to 95 and 97 to 147 get a name and a colour below, while slot 96 and the last two
      // stay as constructed. Several names share one colour, such as aqua and cyan, fuchsia and
      // magenta, or gray and grey.
      for (int i = 0; i < 150; i++)
      {
        // Each slot gets its own SVGColour object, and the casts below change these objects in
        // place rather than replacing them in the list.
        svgColours.Add(new SVGColour());
      }
      ((SVGColour)svgColours[0]).name = "aliceblue";
      ((SVGColour)svgColours[0]).rgb = System.Drawing.Color.FromArgb(240, 248, 255);
      ((SVGColour)svgColours[1]).name = "antiquewhite";
      ((SVGColour)svgColours[1]).rgb = System.Drawing.Color.FromArgb(250, 235, 215);
      ((SVGColour)svgColours[2]).name = "aqua";
      ((SVGColour)svgColours[2]).rgb = System.Drawing.Color.FromArgb(0, 255, 255);
      ((SVGColour)svgColours[3]).name = "aquamarine";
      ((SVGColour)svgColours[3]).rgb = System.Drawing.Color.FromArgb(127, 255, 212);
      ((SVGColour)svgColours[4]).name = "azure";
      ((SVGColour)svgColours[4]).rgb = System.Drawing.Color.FromArgb(240, 255, 255);
      ((SVGColour)svgColours[5]).name = "beige";
      ((SVGColour)svgColours[5]).rgb = System.Drawing.Color.FromArgb(245, 245, 220);
      ((SVGColour)svgColours[6]).name = "bisque";
      ((SVGColour)svgColours[6]).rgb = System.Drawing.Color.FromArgb(255, 228, 196);
      ((SVGColour)svgColours[7]).name = "black";
      ((SVGColour)svgColours[7]).rgb = System.Drawing.Color.FromArgb(0, 0, 0);
      ((SVGColour)svgColours[8]).name = "blanchedalmond";
      ((SVGColour)svgColours[8]).rgb = System.Drawing.Color.FromArgb(255, 235, 205);
      ((SVGColour)svgColours[9]).name = "blue";
      ((SVGColour)svgColours[9]).rgb = System.Drawing.Color.FromArgb(0, 0, 255);
      ((SVGColour)svgColours[10]).name = "blueviolet";
      ((SVGColour)svgColours[10]).rgb = System.Drawing.Color.FromArgb(138, 43, 226);
      ((SVGColour)svgColours[11]).name = "brown";
      ((SVGColour)svgColours[11]).rgb = System.Drawing.Color.FromArgb(165, 42, 42);
      ((SVGColour)svgColours[12]).name = "burlywood";
      ((SVGColour)svgColours[12]).rgb = System.Drawing.Color.FromArgb(222, 184, 135);
      ((SVGColour)svgColours[13]).name = "cadetblue";
      ((SVGColour)svgColours[13]).rgb = System.Drawing.Color.FromArgb(95, 158, 160);
      ((SVGColour)svgColours[14]).name = "chartreuse";
      ((SVGColour)svgColours[14]).rgb = System.Drawing.Color.FromArgb(127, 255, 0);
      ((SVGColour)svgColours[15]).name = "chocolate";
      ((SVGColour)svgColours[15]).rgb = System.Drawing.Color.FromArgb(210, 105, 30);
      ((SVGColour)svgColours[16]).name = "coral";
      ((SVGColour)svgColours[16]).rgb = System.Drawing.Color.FromArgb(255, 127, 80);
      ((SVGColour)svgColours[17]).name = "cornflowerblue";
      ((SVGColour)svgColours[17]).rgb = System.Drawing.Color.FromArgb(100, 149, 237);
      ((SVGColour)svgColours[18]).name = "cornsilk";
      ((SVGColour)svgColours[18]).rgb = System.Drawing.Color.FromArgb(255, 248, 220);
      ((SVGColour)svgColours[19]).name = "crimson";
      ((SVGColour)svgColours[19]).rgb = System.Drawing.Color.FromArgb(220, 20, 60);
      ((SVGColour)svgColours[20]).name = "cyan";
      ((SVGColour)svgColours[20]).rgb = System.Drawing.Color.FromArgb(0, 255, 255);
      ((SVGColour)svgColours[21]).name = "darkblue";
      ((SVGColour)svgColours[21]).rgb = System.Drawing.Color.FromArgb(0, 0, 139);
      ((SVGColour)svgColours[22]).name = "darkcyan";
      ((SVGColour)svgColours[22]).rgb = System.Drawing.Color.FromArgb(0, 139, 139);
      ((SVGColour)svgColours[23]).name = "darkgoldenrod";
      ((SVGColour)svgColours[23]).rgb = System.Drawing.Color.FromArgb(184, 134, 11);
      ((SVGColour)svgColours[24]).name = "darkgray";
      ((SVGColour)svgColours[24]).rgb = System.Drawing.Color.FromArgb(169, 169, 169);
      ((SVGColour)svgColours[25]).name = "darkgreen";
      ((SVGColour)svgColours[25]).rgb = System.Drawing.Color.FromArgb(0, 100, 0);
      ((SVGColour)svgColours[26]).name = "darkgrey";
      ((SVGColour)svgColours[26]).rgb = System.Drawing.Color.FromArgb(169, 169, 169);
      ((SVGColour)svgColours[27]).name = "darkkhaki";
      ((SVGColour)svgColours[27]).rgb = System.Drawing.Color.FromArgb(189, 183, 107);
      ((SVGColour)svgColours[28]).name = "darkmagenta";
      ((SVGColour)svgColours[28]).rgb = System.Drawing.Color.FromArgb(139, 0, 139);
      ((SVGColour)svgColours[29]).name = "darkolivegreen";
      ((SVGColour)svgColours[29]).rgb = System.Drawing.Color.FromArgb(85, 107, 47);
      ((SVGColour)svgColours[30]).name = "darkorange";
      ((SVGColour)svgColours[30]).rgb = System.Drawing.Color.FromArgb(255, 140, 0);
      ((SVGColour)svgColours[31]).name = "darkorchid";
      ((SVGColour)svgColours[31]).rgb = System.Drawing.Color.FromArgb(153, 50, 204);
      ((SVGColour)svgColours[32]).name = "darkred";
      ((SVGColour)svgColours[32]).rgb = System.Drawing.Color.FromArgb(139, 0, 0);
      ((SVGColour)svgColours[33]).name = "darksalmon";
      ((SVGColour)svgColours[33]).rgb = System.Drawing.Color.FromArgb(233, 150, 122);
      ((SVGColour)svgColours[34]).name = "darkseagreen";
      ((SVGColour)svgColours[34]).rgb = System.Drawing.Color.FromArgb(143, 188, 143);
      ((SVGColour)svgColours[35]).name = "darkslateblue";
      ((SVGColour)svgColours[35]).rgb = System.Drawing.Color.FromArgb(72, 61, 139);
      ((SVGColour)svgColours[36]).name = "darkslategray";
      ((SVGColour)svgColours[36]).rgb = System.Drawing.Color.FromArgb(47, 79, 79);
      ((SVGColour)svgColours[37]).name = "darkslategrey";
      ((SVGColour)svgColours[37]).rgb = System.Drawing.Color.FromArgb(47, 79, 79);
      ((SVGColour)svgColours[38]).name = "darkturquoise";
      ((SVGColour)svgColours[38]).rgb = System.Drawing.Color.FromArgb(0, 206, 209);
      ((SVGColour)svgColours[39]).name = "darkviolet";
      ((SVGColour)svgColours[39]).rgb = System.Drawing.Color.FromArgb(148, 0, 211);
      ((SVGColour)svgColours[40]).name = "deeppink";
      ((SVGColour)svgColours[40]).rgb = System.Drawing.Color.FromArgb(255, 20, 147);
      ((SVGColour)svgColours[41]).name = "deepskyblue";
      ((SVGColour)svgColours[41]).rgb = System.Drawing.Color.FromArgb(0, 191, 255);
      ((SVGColour)svgColours[42]).name = "dimgray";
      ((SVGColour)svgColours[42]).rgb = System.Drawing.Color.FromArgb(105, 105, 105);
      ((SVGColour)svgColours[43]).name = "dimgrey";
      ((SVGColour)svgColours[43]).rgb = System.Drawing.Color.FromArgb(105, 105, 105);
      ((SVGColour)svgColours[44]).name = "dodgerblue";
      ((SVGColour)svgColours[44]).rgb = System.Drawing.Color.FromArgb(30, 144, 255);
      ((SVGColour)svgColours[45]).name = "firebrick";
      ((SVGColour)svgColours[45]).rgb = System.Drawing.Color.FromArgb(178, 34, 34);
      ((SVGColour)svgColours[46]).name = "floralwhite";
      ((SVGColour)svgColours[46]).rgb = System.Drawing.Color.FromArgb(255, 250, 240);
      ((SVGColour)svgColours[47]).name = "forestgreen";
      ((SVGColour)svgColours[47]).rgb = System.Drawing.Color.FromArgb(34, 139, 34);
      ((SVGColour)svgColours[48]).name = "fuchsia";
      ((SVGColour)svgColours[48]).rgb = System.Drawing.Color.FromArgb(255, 0, 255);
      ((SVGColour)svgColours[49]).name = "gainsboro";
      ((SVGColour)svgColours[49]).rgb = System.Drawing.Color.FromArgb(220, 220, 220);
      ((SVGColour)svgColours[50]).name = "ghostwhite";
      ((SVGColour)svgColours[50]).rgb = System.Drawing.Color.FromArgb(248, 248, 255);
      ((SVGColour)svgColours[51]).name = "gold";
      ((SVGColour)svgColours[51]).rgb = System.Drawing.Color.FromArgb(255, 215, 0);
      ((SVGColour)svgColours[52]).name = "goldenrod";
      ((SVGColour)svgColours[52]).rgb = System.Drawing.Color.FromArgb(218, 165, 32);
      ((SVGColour)svgColours[53]).name = "gray";
      ((SVGColour)svgColours[53]).rgb = System.Drawing.Color.FromArgb(128, 128, 128);
      ((SVGColour)svgColours[54]).name = "grey";
      ((SVGColour)svgColours[54]).rgb = System.Drawing.Color.FromArgb(128, 128, 128);
      ((SVGColour)svgColours[55]).name = "green";
      ((SVGColour)svgColours[55]).rgb = System.Drawing.Color.FromArgb(0, 128, 0);
      ((SVGColour)svgColours[56]).name = "greenyellow";
      ((SVGColour)svgColours[56]).rgb = System.Drawing.Color.FromArgb(173, 255, 47);
      ((SVGColour)svgColours[57]).name = "honeydew";
      ((SVGColour)svgColours[57]).rgb = System.Drawing.Color.FromArgb(240, 255, 240);
      ((SVGColour)svgColours[58]).name = "hotpink";
      ((SVGColour)svgColours[58]).rgb = System.Drawing.Color.FromArgb(255, 105, 180);
      ((SVGColour)svgColours[59]).name = "indianred";
      ((SVGColour)svgColours[59]).rgb = System.Drawing.Color.FromArgb(205, 92, 92);
      ((SVGColour)svgColours[60]).name = "indigo";
      ((SVGColour)svgColours[60]).rgb = System.Drawing.Color.FromArgb(75, 0, 130);
      ((SVGColour)svgColours[61]).name = "ivory";
      ((SVGColour)svgColours[61]).rgb = System.Drawing.Color.FromArgb(255, 255, 240);
      ((SVGColour)svgColours[62]).name = "khaki";
      ((SVGColour)svgColours[62]).rgb = System.Drawing.Color.FromArgb(240, 230, 140);
      ((SVGColour)svgColours[63]).name = "lavender";
      ((SVGColour)svgColours[63]).rgb = System.Drawing.Color.FromArgb(230, 230, 250);
      ((SVGColour)svgColours[64]).name = "lavenderblush";
      ((SVGColour)svgColours[64]).rgb = System.Drawing.Color.FromArgb(255, 240, 245);
      ((SVGColour)svgColours[65]).name = "lawngreen";
      ((SVGColour)svgColours[65]).rgb = System.Drawing.Color.FromArgb(124, 252, 0);
      ((SVGColour)svgColours[66]).name = "lemonchiffon";
      ((SVGColour)svgColours[66]).rgb = System.Drawing.Color.FromArgb(255, 250, 205);
      ((SVGColour)svgColours[67]).name = "lightblue";
      ((SVGColour)svgColours[67]).rgb = System.Drawing.Color.FromArgb(173, 216, 230);
      ((SVGColour)svgColours[68]).name = "lightcoral";
      ((SVGColour)svgColours[68]).rgb = System.Drawing.Color.FromArgb(240, 128, 128);
      ((SVGColour)svgColours[69]).name = "lightgoldenrodyellow";
      ((SVGColour)svgColours[69]).rgb = System.Drawing.Color.FromArgb(250, 250, 210);
      ((SVGColour)svgColours[70]).name = "lightgray";
      ((SVGColour)svgColours[70]).rgb = System.Drawing.Color.FromArgb(211, 211, 211);
      ((SVGColour)svgColours[71]).name = "lightgreen";
      ((SVGColour)svgColours[71]).rgb = System.Drawing.Color.FromArgb(144, 238, 144);
      ((SVGColour)svgColours[72]).name = "lightgrey";
      ((SVGColour)svgColours[72]).rgb = System.Drawing.Color.FromArgb(211, 211, 211);
      ((SVGColour)svgColours[73]).name = "lightpink";
      ((SVGColour)svgColours[73]).rgb = System.Drawing.Color.FromArgb(255, 182, 193);
      ((SVGColour)svgColours[74]).name = "lightsalmon";
      ((SVGColour)svgColours[74]).rgb = System.Drawing.Color.FromArgb(255, 160, 122);
      ((SVGColour)svgColours[75]).name = "lightseagreen";
      ((SVGColour)svgColours[75]).rgb = System.Drawing.Color.FromArgb(32, 178, 170);
      ((SVGColour)svgColours[76]).name = "lightskyblue";
      ((SVGColour)svgColours[76]).rgb = System.Drawing.Color.FromArgb(135, 206, 250);
      ((SVGColour)svgColours[77]).name = "lightslategray";
      ((SVGColour)svgColours[77]).rgb = System.Drawing.Color.FromArgb(119, 136, 153);
      ((SVGColour)svgColours[78]).name = "lightslategrey";
      ((SVGColour)svgColours[78]).rgb = System.Drawing.Color.FromArgb(119, 136, 153);
      ((SVGColour)svgColours[79]).name = "lightsteelblue";
      ((SVGColour)svgColours[79]).rgb = System.Drawing.Color.FromArgb(176, 196, 222);
      ((SVGColour)svgColours[80]).name = "lightyellow";
      ((SVGColour)svgColours[80]).rgb = System.Drawing.Color.FromArgb(255, 255, 224);
      ((SVGColour)svgColours[81]).name = "lime";
      ((SVGColour)svgColours[81]).rgb = System.Drawing.Color.FromArgb(0, 255, 0);
      ((SVGColour)svgColours[82]).name = "limegreen";
      ((SVGColour)svgColours[82]).rgb = System.Drawing.Color.FromArgb(50, 205, 50);
      ((SVGColour)svgColours[83]).name = "linen";
      ((SVGColour)svgColours[83]).rgb = System.Drawing.Color.FromArgb(250, 240, 230);
      ((SVGColour)svgColours[84]).name = "magenta";
      ((SVGColour)svgColours[84]).rgb = System.Drawing.Color.FromArgb(255, 0, 255);
      ((SVGColour)svgColours[85]).name = "maroon";
      ((SVGColour)svgColours[85]).rgb = System.Drawing.Color.FromArgb(128, 0, 0);
      ((SVGColour)svgColours[86]).name = "mediumaquamarine";
      ((SVGColour)svgColours[86]).rgb = System.Drawing.Color.FromArgb(102, 205, 170);
      ((SVGColour)svgColours[87]).name = "mediumblue";
      ((SVGColour)svgColours[87]).rgb = System.Drawing.Color.FromArgb(0, 0, 205);
      ((SVGColour)svgColours[88]).name = "mediumorchid";
      ((SVGColour)svgColours[88]).rgb = System.Drawing.Color.FromArgb(186, 85, 211);
      ((SVGColour)svgColours[89]).name = "mediumpurple";
      ((SVGColour)svgColours[89]).rgb = System.Drawing.Color.FromArgb(147, 112, 219);
      ((SVGColour)svgColours[90]).name = "mediumseagreen";
      ((SVGColour)svgColours[90]).rgb = System.Drawing.Color.FromArgb(60, 179, 113);
      ((SVGColour)svgColours[91]).name = "mediumslateblue";
      ((SVGColour)svgColours[91]).rgb = System.Drawing.Color.FromArgb(123, 104, 238);
      ((SVGColour)svgColours[92]).name = "mediumspringgreen";
      ((SVGColour)svgColours[92]).rgb = System.Drawing.Color.FromArgb(0, 250, 154);
      ((SVGColour)svgColours[93]).name = "mediumturquoise";
      ((SVGColour)svgColours[93]).rgb = System.Drawing.Color.FromArgb(72, 209, 204);
      ((SVGColour)svgColours[94]).name = "mediumvioletred";
      ((SVGColour)svgColours[94]).rgb = System.Drawing.Color.FromArgb(199, 21, 133);
      ((SVGColour)svgColours[95]).name = "midnightblue";
      ((SVGColour)svgColours[95]).rgb = System.Drawing.Color.FromArgb(25, 25, 112);
      ((SVGColour)svgColours[97]).name = "mintcream";
      ((SVGColour)svgColours[97]).rgb = System.Drawing.Color.FromArgb(245, 255, 250);
      ((SVGColour)svgColours[98]).name = "mistyrose";
      ((SVGColour)svgColours[98]).rgb = System.Drawing.Color.FromArgb(255, 228, 225);
      ((SVGColour)svgColours[99]).name = "moccasin";
      ((SVGColour)svgColours[99]).rgb = System.Drawing.Color.FromArgb(255, 228, 181);
      ((SVGColour)svgColours[100]).name = "navajowhite";
      ((SVGColour)svgColours[100]).rgb = System.Drawing.Color.FromArgb(255, 222, 173);
      ((SVGColour)svgColours[101]).name = "navy";
      ((SVGColour)svgColours[101]).rgb = System.Drawing.Color.FromArgb(0, 0, 128);
      ((SVGColour)svgColours[102]).name = "oldlace";
      ((SVGColour)svgColours[102]).rgb = System.Drawing.Color.FromArgb(253, 245, 230);
      ((SVGColour)svgColours[103]).name = "olive";
      ((SVGColour)svgColours[103]).rgb = System.Drawing.Color.FromArgb(128, 128, 0);
      ((SVGColour)svgColours[104]).name = "olivedrab";
      ((SVGColour)svgColours[104]).rgb = System.Drawing.Color.FromArgb(107, 142, 35);
      ((SVGColour)svgColours[105]).name = "orange";
      ((SVGColour)svgColours[105]).rgb = System.Drawing.Color.FromArgb(255, 165, 0);
      ((SVGColour)svgColours[106]).name = "orangered";
      ((SVGColour)svgColours[106]).rgb = System.Drawing.Color.FromArgb(255, 69, 0);
      ((SVGColour)svgColours[107]).name = "orchid";
      ((SVGColour)svgColours[107]).rgb = System.Drawing.Color.FromArgb(218, 112, 214);
      ((SVGColour)svgColours[108]).name = "palegoldenrod";
      ((SVGColour)svgColours[108]).rgb = System.Drawing.Color.FromArgb(238, 232, 170);
      ((SVGColour)svgColours[109]).name = "palegreen";
      ((SVGColour)svgColours[109]).rgb = System.Drawing.Color.FromArgb(152, 251, 152);
      ((SVGColour)svgColours[110]).name = "paleturquoise";
      ((SVGColour)svgColours[110]).rgb = System.Drawing.Color.FromArgb(175, 238, 238);
      ((SVGColour)svgColours[111]).name = "palevioletred";
      ((SVGColour)svgColours[111]).rgb = System.Drawing.Color.FromArgb(219, 112, 147);
      ((SVGColour)svgColours[112]).name = "papayawhip";
      ((SVGColour)svgColours[112]).rgb = System.Drawing.Color.FromArgb(255, 239, 213);
      ((SVGColour)svgColours[113]).name = "peachpuff";
      ((SVGColour)svgColours[113]).rgb = System.Drawing.Color.FromArgb(255, 218, 185);
      ((SVGColour)svgColours[114]).name = "peru";
      ((SVGColour)svgColours[114]).rgb = System.Drawing.Color.FromArgb(205, 133, 63);
      ((SVGColour)svgColours[115]).name = "pink";
      ((SVGColour)svgColours[115]).rgb = System.Drawing.Color.FromArgb(255, 192, 203);
      ((SVGColour)svgColours[116]).name = "plum";
      ((SVGColour)svgColours[116]).rgb = System.Drawing.Color.FromArgb(221, 160, 221);
      ((SVGColour)svgColours[117]).name = "powderblue";
      ((SVGColour)svgColours[117]).rgb = System.Drawing.Color.FromArgb(176, 224, 230);
      ((SVGColour)svgColours[118]).name = "purple";
      ((SVGColour)svgColours[118]).rgb = System.Drawing.Color.FromArgb(128, 0, 128);
      ((SVGColour)svgColours[119]).name = "red";
      ((SVGColour)svgColours[119]).rgb = System.Drawing.Color.FromArgb(255, 0, 0);
      ((SVGColour)svgColours[120]).name = "rosybrown";
      ((SVGColour)svgColours[120]).rgb = System.Drawing.Color.FromArgb(188, 143, 143);
      ((SVGColour)svgColours[121]).name = "royalblue";
      ((SVGColour)svgColours[121]).rgb = System.Drawing.Color.FromArgb(65, 105, 225);
      ((SVGColour)svgColours[122]).name = "saddlebrown";
      ((SVGColour)svgColours[122]).rgb = System.Drawing.Color.FromArgb(139, 69, 19);
      ((SVGColour)svgColours[123]).name = "salmon";
      ((SVGColour)svgColours[123]).rgb = System.Drawing.Color.FromArgb(250, 128, 114);
      ((SVGColour)svgColours[124]).name = "sandybrown";
      ((SVGColour)svgColours[124]).rgb = System.Drawing.Color.FromArgb(244, 164, 96);
      ((SVGColour)svgColours[125]).name = "seagreen";
      ((SVGColour)svgColours[125]).rgb = System.Drawing.Color.FromArgb(46, 139, 87);
      ((SVGColour)svgColours[126]).name = "seashell";
      ((SVGColour)svgColours[126]).rgb = System.Drawing.Color.FromArgb(255, 245, 238);
      ((SVGColour)svgColours[127]).name = "sienna";
      ((SVGColour)svgColours[127]).rgb = System.Drawing.Color.FromArgb(160, 82, 45);
      ((SVGColour)svgColours[128]).name = "silver";
      ((SVGColour)svgColours[128]).rgb = System.Drawing.Color.FromArgb(192, 192, 192);
      ((SVGColour)svgColours[129]).name = "skyblue";
      ((SVGColour)svgColours[129]).rgb = System.Drawing.Color.FromArgb(135, 206, 235);
      ((SVGColour)svgColours[130]).name = "slateblue";
      ((SVGColour)svgColours[130]).rgb = System.Drawing.Color.FromArgb(106, 90, 205);
      ((SVGColour)svgColours[131]).name = "slategray";
      ((SVGColour)svgColours[131]).rgb = System.Drawing.Color.FromArgb(112, 128, 144);
      ((SVGColour)svgColours[132]).name = "slategrey";
      ((SVGColour)svgColours[132]).rgb = System.Drawing.Color.FromArgb(112, 128, 144);
      ((SVGColour)svgColours[133]).name = "snow";
      ((SVGColour)svgColours[133]).rgb = System.Drawing.Color.FromArgb(255, 250, 250);
      ((SVGColour)svgColours[134]).name = "springgreen";
      ((SVGColour)svgColours[134]).rgb = System.Drawing.Color.FromArgb(0, 255, 127);
      ((SVGColour)svgColours[135]).name = "steelblue";
      ((SVGColour)svgColours[135]).rgb = System.Drawing.Color.FromArgb(70, 130, 180);
      ((SVGColour)svgColours[136]).name = "tan";
      ((SVGColour)svgColours[136]).rgb = System.Drawing.Color.FromArgb(210, 180, 140);
      ((SVGColour)svgColours[137]).name = "teal";
      ((SVGColour)svgColours[137]).rgb = System.Drawing.Color.FromArgb(0, 128, 128);
      ((SVGColour)svgColours[138]).name = "thistle";
      ((SVGColour)svgColours[138]).rgb = System.Drawing.Color.FromArgb(216, 191, 216);
      ((SVGColour)svgColours[139]).name = "tomato";
      ((SVGColour)svgColours[139]).rgb = System.Drawing.Color.FromArgb(255, 99, 71);
      ((SVGColour)svgColours[140]).name = "turquoise";
      ((SVGColour)svgColours[140]).rgb = System.Drawing.Color.FromArgb(64, 224, 208);
      ((SVGColour)svgColours[141]).name = "violet";
      ((SVGColour)svgColours[141]).rgb = System.Drawing.Color.FromArgb(238, 130, 238);
      ((SVGColour)svgColours[142]).name = "wheat";
      ((SVGColour)svgColours[142]).rgb = System.Drawing.Color.FromArgb(245, 222, 179);
      ((SVGColour)svgColours[143]).name = "white";
      ((SVGColour)svgColours[143]).rgb = System.Drawing.Color.FromArgb(255, 255, 255);
      ((SVGColour)svgColours[144]).name = "whitesmoke";
      ((SVGColour)svgColours[144]).rgb = System.Drawing.Color.FromArgb(245, 245, 245);
      ((SVGColour)svgColours[145]).name = "yellow";
      ((SVGColour)svgColours[145]).rgb = System.Drawing.Color.FromArgb(255, 255, 0);
      ((SVGColour)svgColours[146]).name = "yellowgreen";
      ((SVGColour)svgColours[146]).rgb = System.Drawing.Color.FromArgb(154, 205, 50);
      //adding lightcyan as it seems to appear in svg maps
      ((SVGColour)svgColours[147]).name = "lightcyan";
      ((SVGColour)svgColours[147]).rgb = System.Drawing.Color.FromArgb(224, 255, 255);
    }
  }
}
