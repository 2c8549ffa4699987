namespace SpatialLib
{
	/// <summary>
	/// Summary description for networknl.
	/// </summary>
	public class NetworkNL
	{
		/// <summary>
		/// Has no members. Constructing it does nothing.
		/// </summary>
		public NetworkNL()
		{
		}
	}
}
