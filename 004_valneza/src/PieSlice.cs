namespace valneza
{
	/// <summary>
    /// Summary description for PieSlice.
	/// </summary>
	public class PieSlice
	{
		/// <summary>
		/// Has no members. Constructing it does nothing.
		/// </summary>
		public PieSlice()
		{
		}
	}
}
