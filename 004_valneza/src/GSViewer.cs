using System;

using GarsaLix;

namespace valneza
{
	public class ViewListEntry
	{
		#region fields
		public string ViewName=""; //default web view name
		public string ViewDescription = "";
		public string ViewXMLFile=""; //default web xml file
		public string ViewURL = "";
		#endregion

        public ViewListEntry()
        {
        }
    }
    public class SavedView
    {
        #region Fields
        public string serverXML = "";
		public string localXML="";
		public string lastAccessDate="";
		public string Version = "";
        public string Name = "";
        #endregion

        #region Constructors

        public SavedView()
        {
        }
        #endregion

    }
}

// abstractAttrTable.cs names this namespace; the viewer classes above live in valneza itself.
namespace valneza.viewer
{
}
