using System;

namespace ElneTia.Interfaces
{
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
