using System;

namespace ElneTia.Devices.HAL.AndroidAnt.Pcc.Types
{
    /// <summary>
    /// IsSuccess is fixed at construction. Text comes from the native object when one is supplied.
    /// </summary>
    public class AntPluginPcc_RequestAccessResult
    {
        /**
         * Indicator that the request was successful.
         */
        public readonly bool IsSuccess;

        /**
         * Java Object Reference to the native AntPluginPcc.RequestAccessResult enum
         */
        private readonly object _original;

        /**
         * Value constructor
         * @param isSuccess    If successful,
         * @param original The Java Object Reference to the native AntPluginPcc.RequestAccessResult enum
         */
        public AntPluginPcc_RequestAccessResult(bool isSuccess, object original = null)
        {
            IsSuccess = isSuccess;
            _original = original;
        }

        /**
         * Human-readable String representation.
         */
        public override string ToString()
        {
            if (_original != null) return _original.ToString();
            // Without a native object the text is built here, for example
            // AntPluginPcc_RequestAccessResult(success:True).
            return $"AntPluginPcc_RequestAccessResult(success:{IsSuccess})";
        }
    }
}
