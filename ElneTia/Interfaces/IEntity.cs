using System;

namespace ElneTia.Interfaces
{
	/// <summary>
	/// Marker of every entity, whatever the type of its key.
	/// </summary>
	public interface IEntity
	{
	}

	/// <summary>
	/// Base Entity with an Id
	/// </summary>
	/// <typeparam name="TKey">Type of Entity Id field</typeparam>
	public interface IEntity<TKey> : IEntity
	{
		/// <summary>
		/// Settable so repositories can assign the key after creation.
		/// </summary>
		TKey Id { get; set; }
	}
}
