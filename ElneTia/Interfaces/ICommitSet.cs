namespace ElneTia.Interfaces
{
	/// <summary>
	/// Holds the state of Unit Of Work mutations to the data system.
	/// </summary>
	public interface ICommitSet
	{
		/// <summary>
		/// Retrieves entities created in the current Unit Of Work.
		/// </summary>
		IEntity[] Created { get; }

		/// <summary>
		/// Retrieves entities deleted in the current Unit Of Work.
		/// </summary>
		IEntity[] Deleted { get; }

		/// <summary>
		/// Retrieves entities saved in the current Unit Of Work.
		/// </summary>
		IEntity[] Saved { get; }

	}
}
