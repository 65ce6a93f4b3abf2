/*
 * Exception for sync failures that pairs a SyncErrorCause with a numeric code, both fixed at
 * construction; Server equals OtherServerError.
 */
namespace ValdaNex
{
	public class CloudLibrarySyncException : CloudException
	{
		public enum SyncErrorCause {
			TooManyActiveDevices,
			TooManyDevices,
			InsufficientStorage,
			OtherServerError,
			OtherError,
			NetworkUnavailable,
			Server = OtherServerError
		}

		public SyncErrorCause Cause { get; }

		public uint Code { get; }


		public CloudLibrarySyncException (string message, SyncErrorCause cause, uint code) : base (message)
		{
			Cause = cause;
			Code = code;
		}
	}
}
