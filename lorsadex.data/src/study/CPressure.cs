namespace lorsadex.data.study
{
	/// <summary>
	/// Pressure helpers; callers only import it (using static).
	/// </summary>
	public static class CPressure
	{
	}
}
