namespace CommonElements
{
	/// <summary>
	/// An icon file found by a search
	/// </summary>
	public class AppIconItem
	{
		/// <summary>
		/// The path of the file inside its platform directory
		/// </summary>
		public string RelativePath { get; }
		/// <summary>
		/// The size of the file, 0 for a vector file
		/// </summary>
		public long Size { get; }
		/// <summary>
		/// The type of the file
		/// </summary>
		public IconTypes Type { get; }
		/// <summary>
		/// The platform of the icon
		/// </summary>
		public OSTypes OS { get; }
		/// <summary>
		/// The identifier of the file, for GetFileData and GetThumbData
		/// </summary>
		public long ID { get; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="relative_path">The path of the file inside its platform directory</param>
		/// <param name="size">The size of the file</param>
		/// <param name="type">The type of the file</param>
		/// <param name="os">The platform of the icon</param>
		/// <param name="id">The identifier of the file</param>
		public AppIconItem(string relative_path, long size, IconTypes type, OSTypes os, long id)
		{
			this.RelativePath = relative_path;
			this.Size = size;
			this.Type = type;
			this.OS = os;
			this.ID = id;
		}
	}
}
