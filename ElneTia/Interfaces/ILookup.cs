namespace ElneTia.Interfaces
{
	/// <summary>
	/// Marker of every lookup, whatever its types.
	/// </summary>
	public interface ILookup
	{
	}

	/// <summary>
	/// Lookup Tables
	/// </summary>
	/// <typeparam name="TIn">Type used as source for value conversion</typeparam>
	/// <typeparam name="TOut">Value type--potentially populated from a conversion</typeparam>
	public interface ILookup<in TIn, TOut> : ILookup
	{
		/// <summary>
		/// Find only looks up; FindOrCreate also creates a missing entry.
		/// </summary>
		TOut Find(TIn @in);
		TOut FindOrCreate(TIn @in);
		/// <summary>
		/// Records a pairing together with flags for source, synchronization and foreign activity.
		/// </summary>
		void Match(TIn @in, TOut @out, bool isSource, bool isSynchronized, bool isForeignActive);
	}

	/// <summary>
	/// Lookup whose missing entries are made by a TFactory.
	/// </summary>
	public interface ILookup<in TIn, TOut, TFactory> : ILookup<TIn, TOut> where TFactory : IFactory<TOut>
	{
	}
}
