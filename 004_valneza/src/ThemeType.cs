namespace valneza
{
	/// <summary>
	/// Values of ml_theme.theme_type_id (dimension group 9000). DEFAULT styles are the scale
	/// ranged ones; the value classes that Theme.CloneDB makes are 9003.
	/// </summary>
	public class ThemeType
	{
		public const int DEFAULT = 9001;
	}
}
