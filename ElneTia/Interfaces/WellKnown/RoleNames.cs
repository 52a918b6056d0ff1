namespace ElneTia.Interfaces.WellKnown
{
	/// <summary>
	/// Various static strings that can be used to verify membership
	/// in a given role.
	/// </summary>
	public static class RoleNames
	{
		/// <summary>
		/// Role names are compared as plain strings, so changing a value breaks checks against
		/// stored roles.
		/// </summary>
		public static readonly string Active = "Active";
		public static readonly string ActiveMember = "ActiveMember";
		public static readonly string Admin = "Admin";
		public static readonly string FreeAccount = "FreeAccount";
		public static readonly string PerformanceAnalytics = "PerformanceAnalytics";
		public static readonly string Calendar = "Calendar";
	}
}
