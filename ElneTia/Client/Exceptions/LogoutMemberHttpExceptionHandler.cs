/*
 * An HTTP exception handler that logs out the current member when a request gets a 401
 * Unauthorized response, after first writing the request URI to the file log.
 */
namespace ElneTia.Client.Exceptions
{
	using System;
	using System.Net;
	using ElneTia.Client.Interfaces;
	using ElneTia.Interfaces;

	public class LogoutMemberHttpExceptionHandler : IHttpExceptionHandler
	{
		private readonly IMemberService _memberService;
		private readonly FileLogWriter _logger;

		/// <exception cref="ArgumentNullException"><paramref name="memberService"/> is <c>null</c></exception>
		/// <exception cref="ArgumentNullException"><paramref name="logger"/> is <c>null</c></exception>
		public LogoutMemberHttpExceptionHandler(IMemberService memberService, IFileLogger logger)
		{

			if (memberService == null)
			{
				throw new ArgumentNullException(nameof(memberService));

			}
			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}
			_memberService = memberService;
			// Log lines are tagged with the runtime type name, so a subclass logs under its own
			// name.
			_logger = new FileLogWriter(logger, GetType().Name);
		}

		public bool Handle(HttpException exception, string requestUri)
		{
			// Both conditions must hold: without a current member, a 401 causes neither a log line
			// nor a logout, and other status codes are ignored.
			if (_memberService.CurrentMember != null
				&& exception.StatusCode == HttpStatusCode.Unauthorized)
			{
				_logger.WriteLine($"Logging out user because a request received a response with status code 401 Unauthorized. Request URI: {requestUri}.", true);
				_memberService.Logout();
			}

			// Returns false in every case, including after a logout.
			return false;
		}
	}
}
