using System;
using System.Text;
using System.Security;

namespace valneza
{
	/// <summary>
	/// One feature-class layer of an ArcIMS AXL map file, as AXLFile inserts it before &lt;/MAP&gt;.
	/// </summary>
	public class AXLLayer
	{
		/// <summary>
		/// Set by AXLFile.saveAXLFile to one more than the number of layers already in the file.
		/// </summary>
		public int ID = 0;
		public string Name = "";
		public bool Visible = true;
		// ArcIMS dataset: the data name, its type (point, line, polygon) and the workspace id.
		public string DatasetName = "";
		public string DatasetType = "";
		public string Workspace = "";

		public AXLLayer()
		{
		}

		/// <summary>
		/// The &lt;LAYER&gt; element, one tag per line. The two projection strings go into double-quoted
		/// attributes as they are, so their quotes must already be escaped (AXLFile.escapeQuotes does
		/// this); the names are escaped here.
		/// </summary>
		public string getXML(string featureprojection, string imageprojection)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<LAYER type=\"featureclass\" name=\""); sb.Append(SecurityElement.Escape(Name));
			sb.Append("\" visible=\""); sb.Append(Visible ? "true" : "false");
			sb.Append("\" id=\""); sb.Append(ID); sb.Append("\">\n");
			sb.Append("<DATASET name=\""); sb.Append(SecurityElement.Escape(DatasetName));
			sb.Append("\" type=\""); sb.Append(SecurityElement.Escape(DatasetType));
			sb.Append("\" workspace=\""); sb.Append(SecurityElement.Escape(Workspace)); sb.Append("\"/>\n");
			sb.Append("<FEATURECOORDSYS string=\""); sb.Append(featureprojection); sb.Append("\"/>\n");
			sb.Append("<FILTERCOORDSYS string=\""); sb.Append(imageprojection); sb.Append("\"/>\n");
			sb.Append("</LAYER>\n");
			return sb.ToString();
		}
	}
}
