/*
 * Plain holder of server, local and URL locations, versions and ids for one layer's spatial,
 * attribute and image data.
 */
namespace valneza
{
	/// <summary>
	/// Summary description for LayerVersion.
	/// </summary>
	public class LayerVersion
	{
		public string serverSpatialTable = "";
		public string serverSpatialConn = "";
		public string serverSpatialVersion = "";

		public string serverImage = "";
		public string serverImageVersion = "";

		public string serverAttrConn = "";
		public string serverAttrTable = "";
		public string serverAttrVersion = "";
 
		public string localShape = "";
		public string localDBF = "";
		public string localImage = "";

		public string shapeURL= "";
		public string dbfURL= "";
		public string imageURL= "";

		public int lvID=0;
		public int spatialID=0;
		public int attrID=0;

		public LayerVersion()
		{
		}
	}
}
