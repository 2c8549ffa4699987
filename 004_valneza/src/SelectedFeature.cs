namespace valneza
{
	/// <summary>
	/// Summary description for SelectedFeature.
	/// </summary>
	public class SelectedFeature
	{
		/// <summary>
		/// Identifies one feature by layer id and feature id; both default to 0.
		/// </summary>
		public int layerID = 0;
		public int featureID = 0;
		public SelectedFeature()
		{
		}
	}
}
