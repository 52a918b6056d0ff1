namespace ElneTia.Model
{
    /// <summary>
    /// the locally defined model for change password
    /// 
    /// effectively mirroring the server defined version
    /// </summary>
    public class ChangePasswordModel
    {
        /// <summary>
        /// the current password - won't change
        /// </summary>
        public string CurrentPassword { get; set; }

        /// <summary>
        /// the new password - the one that's oiing to change
        /// </summary>
        public string NewPassword { get; set; }
    }
}
