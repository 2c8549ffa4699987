/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace valneza
{
	public class LayerTracker
	{
		public LayerTracker()
		{
		}
	}
}
