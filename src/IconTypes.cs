namespace CommonElements
{
	/// <summary>
	/// The file types of an icon
	/// </summary>
	public enum IconTypes
	{
		PNG,
		SVG,
		EPS
	}
}
