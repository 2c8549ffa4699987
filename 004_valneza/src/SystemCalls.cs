using System.IO;

namespace valneza
{
	/// <summary>
	/// Make various .NET system calls. This was done to ensure that if the .NET framework
	/// does not exist we can handle it.
	/// </summary>
	public class SystemCalls
	{
		/// <summary>
		/// Return the user's temporary directory
		/// </summary>
		public static string getTempPath()
		{
			return Path.GetTempPath();
		}

		public SystemCalls()
		{
		}
	}
}
