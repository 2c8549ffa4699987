/*
 * Loads a list of named views from an XML file and finds them by position or by name, ignoring
 * case. loadFromXML clears earlier entries, then builds one ViewListEntry from the name,
 * description, xml-file and url attributes of each child of the document's second top-level node.
 */
using System;
using System.Collections;
using System.Xml;

namespace valneza
{
	/// <summary>
	/// Summary description for ViewList.
	/// </summary>
	public class ViewList
	{
		XMLUtilities xmlUtils;
		ArrayList viewList;

		public ViewList()
		{
			xmlUtils = new XMLUtilities();
			viewList = new ArrayList();
		}

		public void clearViews()
		{
			viewList.Clear();
		}

		public bool loadFromXML(string xmlfile)
		{
			try
			{
				clearViews();
				xmlUtils.LoadXMLFile(xmlfile);
				// Index 1 skips the document's first node. A file without a second top-level node
				// throws and returns false, and entries parsed before an error stay in the list.
				for (int i = 0; i < xmlUtils.XmlDoc.ChildNodes[1].ChildNodes.Count; i++)
				{
					parseEntry(xmlUtils.XmlDoc.ChildNodes[1].ChildNodes[i]);
				}
				return true;
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("ViewList.loadFromXML", e, xmlfile);
				return false;
			}

		}

		private void parseEntry(XmlNode n)
		{
			ViewListEntry vle = new ViewListEntry();
			vle.ViewName = XMLUtilities.getNodeAttr(n, "name");
			vle.ViewDescription = XMLUtilities.getNodeAttr(n, "description");
			vle.ViewXMLFile = XMLUtilities.getNodeAttr(n, "xml-file");
			vle.ViewURL = XMLUtilities.getNodeAttr(n, "url");
			viewList.Add(vle);
		}

		public int ViewCount
		{
			get { return viewList.Count; }
		}

		public ViewListEntry Views(int index)
		{
			// An out-of-range index throws.
			return viewList[index] as ViewListEntry;
		}

		public ViewListEntry Views(string name)
		{
			for (int i = 0; i < viewList.Count; i++)
			{
				// Names are compared in lower case and the first match wins, so with duplicates
				// the earlier entry is returned.
				if ( name.ToLower().CompareTo(((ViewListEntry) viewList[i]).ViewName.ToLower()) == 0)
				{
					return viewList[i] as ViewListEntry;
				}
			}
			return null;
		}

		public string XMLString
		{
			get {return xmlUtils.XMLString; }
		}
	}
}
