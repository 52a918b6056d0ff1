/*
 * Fluent builder for mapping one property between a left and a right type. Every call returns the
 * same builder interface, so settings can be chained. Conversions and pre-map actions come in
 * overloads that may also take the adapter and the two whole objects. The direction calls match
 * the MappingDirectionality values below.
 */
using System;

namespace ElneTia.Interfaces
{
	public interface IPropertyMapping<out TAdapter, out TLeft, TLeftProp, out TRight, TRightProp>
	{
		/// <summary>
		/// The left-to-right converter gets the adapter and the left property value, and returns
		/// the right property value.
		/// </summary>
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp>
			ConvertLeftToRight(Func<TAdapter, TLeftProp, TRightProp> func);

		/// <summary>
		/// This form also sees the whole left and right objects, for example to compute the value
		/// from other fields of either one.
		/// </summary>
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp>
			ConvertLeftToRight(Func<TAdapter, TLeftProp, TLeft, TRight, TRightProp> func);

		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> ConvertLeftToRight(Func<TLeftProp, TRightProp> func);

		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp>
			ConvertLeftToRight(Func<TLeftProp, TLeft, TRight, TRightProp> func);

		/// <summary>
		/// The right-to-left forms mirror the left-to-right ones, with the right value first and
		/// the objects in right, left order.
		/// </summary>
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp>
			ConvertRightToLeft(Func<TAdapter, TRightProp, TLeftProp> func);

		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp>
			ConvertRightToLeft(Func<TAdapter, TRightProp, TRight, TLeft, TLeftProp> func);

		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> ConvertRightToLeft(Func<TRightProp, TLeftProp> func);

		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp>
			ConvertRightToLeft(Func<TRightProp, TRight, TLeft, TLeftProp> func);

		/// <summary>
		/// Runs before left-to-right mapping with both objects, and in this form with the adapter
		/// as well.
		/// </summary>
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp>
			BeforeMapLeftToRight(Action<TAdapter, TLeft, TRight> action);

		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp>
			BeforeMapRightToLeft(Action<TAdapter, TRight, TLeft> action);

		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> BeforeMapLeftToRight(Action<TLeft, TRight> action);
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> BeforeMapRightToLeft(Action<TRight, TLeft> action);
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> DefaultLeft(TLeftProp @default);
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> DefaultRight(TRightProp @default);
		/// <summary>
		/// These two limit the mapping to one direction, matching LeftToRightOnly and
		/// RightToLeftOnly in MappingDirectionality.
		/// </summary>
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> LeftToRightOnly();
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> RightToLeftOnly();
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> Asynchronous();
		IPropertyMapping<TAdapter, TLeft, TLeftProp, TRight, TRightProp> Synchronous();
	}

	/// <summary>
	/// Which ways a property mapping runs; Bidirectional is zero, so it is the default value.
	/// </summary>
	public enum MappingDirectionality
	{
		Bidirectional,
		LeftToRightOnly,
		RightToLeftOnly
	}
}
