/*
 * Loads an XML file into an XmlDocument and reads node attributes as strings, doubles or integers,
 * giving an empty string or 0 when an attribute is missing or unparsable.
 */
using System;
using System.Xml;
using GarsaLix;
using QuasaVia;

namespace valneza
{
	public class XMLUtilities
	{
        #region Fields
        private XmlDocument  xmlDocument = null;
		#endregion
		public XMLUtilities()
		{
        }
		#region Public methods
		public XmlDocument XmlDoc
		{
			get
			{
				return xmlDocument;
			}
		}

		public string XMLString
		{
			get
			{
				// Throws NullReferenceException until LoadXMLFile has been called.
				return xmlDocument.InnerXml;
			}
		}

        /// <summary>
        /// Loads an xml file and creates an XML document for later use
        /// </summary>
        /// <param name="xmlfile">path to xml file</param>
		public bool LoadXMLFile(string xmlfile)
		{
			try
			{
                // The previous document is replaced before Load runs, so a failed load does not
                // keep it.
                xmlDocument = new XmlDocument();
				// With no resolver, external references such as DTDs are not fetched while
				// loading.
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(xmlfile);
				return true;
			}
			catch (System.Exception ex)
			{
				GARLERALogger.LogError("XMLUtilities.LoadXMLFile", ex, xmlfile);
				return false;
			}

		}

        #region Static Methods

        public static string getNodeAttr(XmlNode n, string attr)
		{
			string result="";
			for(int i=0; i< n.Attributes.Count; i++)
			{
				string attrname = n.Attributes[i].Name.ToLower();
				// Matching ignores case and the first matching attribute wins; no match gives an
				// empty string.
				if(attr.ToLower().CompareTo(attrname) == 0)
				{
					result = n.Attributes[i].Value;
					break;
				}
			}
			return result;
		}


        public double getNodeAttrDouble(XmlNode n, string attr)
        {
            double result = 0;
            if (n.Attributes.GetNamedItem(attr) == null)
            {
                return result;
            }
            try
            {
                // Unlike getNodeAttr, GetNamedItem matches the name exactly; the invariant culture
                // makes "2.5" read as 2.5 in any locale.
                result = System.Convert.ToDouble(n.Attributes.GetNamedItem(attr).Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.Exception)
            {
                return 0;
            }
            return result;
        }

		public double getNodeAttrInt(XmlNode n, string attr)
		{
			double result = 0;
            if (n.Attributes.GetNamedItem(attr) == null)
            {
                return result;
            }
			try
			{
				// Parsed as Int32 with the current culture and returned as a double; "12.5" fails
				// and gives 0.
				result = System.Convert.ToInt32(n.Attributes.GetNamedItem(attr).Value);
			}
			catch(System.Exception)
			{
                return 0;
			}
			return result;
		}
		#endregion

		#endregion
	}
}
