namespace LorreTro.WMI.Cyleno
{
	/// <summary>
	/// Specifies cyleno job results.
	/// </summary>
	public enum JobResult : int
	{
		/// <summary>
		/// None is -1 so that zero can stay Success. As a result, default(JobResult) is Success,
		/// not None.
		/// </summary>
		None = -1, // Undefined

		// Results
		Success = 0,
		Warning = 1,
		Error = 2
	}

}
