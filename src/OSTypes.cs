namespace CommonElements
{
	/// <summary>
	/// The platforms of the icon suite, or all of them
	/// </summary>
	public enum OSTypes
	{
		ALL,
		WIN8,
		IOS7,
		ANDROID
	}
}
