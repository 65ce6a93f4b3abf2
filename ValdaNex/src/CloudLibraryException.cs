/*
 * Exception for library-level cloud failures, holding an ErrorCause set once at construction and
 * an optional string Code that stays settable afterwards.
 */
namespace ValdaNex
{
	public class CloudLibraryException : CloudException
	{
		public enum ErrorCause {
			ConnectionFailure,
			HttpError,
			ParsingError,
			ServerError,
			InvalidEmailAddress,
			AccountNotFound,
			AlreadyRegistered,
			Offline,
			/// <summary>
			/// These names are aliases that share the values of the members above, so a cause of
			/// ConnectionFailure compares equal to Connection and ConnectionFailed.
			/// </summary>
			Connection = ConnectionFailure,
			ConnectionFailed = ConnectionFailure,
			Http = HttpError,
			RcSpecific = ParsingError,
			Server = ServerError,
			InvalidEmail = InvalidEmailAddress,
			ResetEmailUnknown = AccountNotFound,
			Registration = AlreadyRegistered
		}

		public string Code { get; set; }

		public ErrorCause Cause { get; }

		public CloudLibraryException (string message, ErrorCause cause) : base (message)
		{
			Cause = cause;
		}

		public CloudLibraryException (string message, ErrorCause cause, string code) : this (message, cause)
		{
			Code = code;
		}
	}
}
