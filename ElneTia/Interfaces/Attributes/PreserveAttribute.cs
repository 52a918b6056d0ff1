/*
 * Declares an attribute with two settable flags, AllMembers and Conditional.
 */
using System;

namespace ElneTia.Interfaces.Attributes
{
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}
}
