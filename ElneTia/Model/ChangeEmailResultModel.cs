namespace ElneTia.Model
{
    /// <summary>
    /// The model for the change email result
    /// </summary>
    public class ChangeEmailResultModel
    {
        /// <summary>
        /// the email address after the change
        /// </summary>
        public string ResultEmail { get; set; }

        /// <summary>
        /// Result code of the change;
        /// 
        /// Don't modify the codes for a few reasons -- 
        ///  1. The API serializes into the code not the text, so changing this will break comparisons.
        ///  2. The code does string substitution for the message strings.
        /// </summary>
        public ResultCode Result { get; set; }

        /// <summary>
        /// the list of results of the change
        /// </summary>
        public enum ResultCode
        {
            /// <summary>
            /// Enum value for "error during change"
            /// </summary>
            Error,
            
            /// <summary>
            /// Enum value for "the change has been made"
            /// </summary>
            Changed,

            /// <summary>
            /// Enum value for "the incoming value was the same as the current value"
            /// </summary>
            NewWasSameAsCurrent,
            
            /// <summary>
            /// Enum value for "the incoming value is already in use - no change was made"
            /// </summary>
            AlreadyInUse,
            
            /// <summary>
            /// The email address (or whatever) is not valid
            /// </summary>
            Invalid
        }
    }
}
