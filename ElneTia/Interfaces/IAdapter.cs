using System;

namespace ElneTia.Interfaces
{
	/// <summary>
	/// Marker of every adapter, whatever its types.
	/// </summary>
	public interface IAdapter
	{
	}

	/// <summary>
	/// Adapts types of type TLeft to types of TRight and
	/// types of type TRight to TLeft. Adapters presume
	/// a 1:1 relationship between types.
	/// </summary>
	/// <typeparam name="TLeft">A type whose objects are mapped to/from objects of TRight</typeparam>
	/// <typeparam name="TRight">A type whose objects are mapped to/from objects of TLeft</typeparam>
	public interface IAdapter<TLeft, TRight>: IAdapter where TLeft : class where TRight : class
	{
		/// <summary>
		/// Retrieves a TLeft object Mapped from a given TRight Object
		/// </summary>
		/// <param name="right">TRight value</param>
		/// <returns>Newly instantiated, mapped TLeft value</returns>
		TLeft GetLeftFromRight(TRight right, ILookup<TRight, TLeft> lookup = null);

		/// <summary>
		/// Given a TLeft object, Map a newly created TRight object
		/// </summary>
		/// <param name="a">Object of type TLeft</param>
		/// <returns>Newly create TRight value</returns>
		TRight GetRightFromLeft(TLeft a, ILookup<TLeft, TRight> lookup = null);

		/// <summary>
		/// Maps values from a TLeft typed object to a TRight typed object
		/// </summary>
		void LoadLeftToRight(TLeft left, TRight right);
		/// <summary>
		/// Copies values from an existing TRight onto an existing TLeft; it is the reverse of
		/// LoadLeftToRight.
		/// </summary>
		void LoadRightToLeft(TRight right, TLeft left);
	}
}
