/*
 * Signals content that cannot be decrypted; the wrapping constructor adds a fixed message and
 * keeps the cause.
 */
namespace ElneTia.Client.Exceptions
{
	using System;

	public class ContentNotDecryptableException : Exception
	{
		public ContentNotDecryptableException()
		{
		}

		public ContentNotDecryptableException(Exception e) : base("The stream could not be decrypted due to a cryptographic exception.", e)
		{
		}
	}
}
