namespace valneza
{
	/// <summary>
	/// Position on earth in latlon and X Y
	/// </summary>
	public class TrackerCoordinate
	{
		/// <summary>
		/// X, Y and Z start at zero; speed and heading keep their default.
		/// </summary>
		public double X=0.0;
		public double Y=0.0;
		public double Z=0.0;
		public double Speed;
		public double Heading;

		public TrackerCoordinate()
		{
		}
	}
}
