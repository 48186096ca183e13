namespace lorsadex.data.common
{
	/// <summary>
	/// Shared definitions; callers only alias it (using Def = ...).
	/// </summary>
	public static class CGlobalsDefines
	{
	}
}
