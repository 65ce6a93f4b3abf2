/*
 * Extension methods that turn cloud exceptions into localized messages from Resources.Lang, chosen
 * by the exception's cause. Server errors insert the exception's Code into the CloudServerError
 * format string. Causes that are not listed give an empty string. The CloudException overload
 * picks the specific overload by checking the runtime type, which matters because extension calls
 * bind to the compile-time type.
 */
using ValdaNex;

namespace DraveBex.Localization
{
	internal static class CloudExceptions
	{
		public static string Translate(this CloudLibraryException ex)
		{
			// A null ex throws a NullReferenceException here, since Cause is read directly.
			switch (ex.Cause)
			{
			case CloudLibraryException.ErrorCause.Connection:
				return Resources.Lang.CloudConnectionFailure;
			case CloudLibraryException.ErrorCause.Http:
				return Resources.Lang.CloudHttpError;
			case CloudLibraryException.ErrorCause.RcSpecific:
				return Resources.Lang.CloudUnexpectedResponseError;
			case CloudLibraryException.ErrorCause.Server:
				return string.Format(Resources.Lang.CloudServerError, ex.Code);
			case CloudLibraryException.ErrorCause.InvalidEmail:
				return Resources.Lang.CloudInvalidEmailError;
			case CloudLibraryException.ErrorCause.ResetEmailUnknown:
				return Resources.Lang.CloudAccountNotFound;
			case CloudLibraryException.ErrorCause.Registration:
				return Resources.Lang.CloudAlreadyRegistered;
			default:
				return "";
			}
		}

		public static string Translate(this CloudLibrarySyncException ex)
		{
			switch (ex.Cause)
			{
			case CloudLibrarySyncException.SyncErrorCause.TooManyActiveDevices:
				return Resources.Lang.CloudTooManyActiveDevicesError;
			case CloudLibrarySyncException.SyncErrorCause.TooManyDevices:
				return Resources.Lang.CloudTooManyDevicesError;
			case CloudLibrarySyncException.SyncErrorCause.InsufficientStorage:
				return Resources.Lang.CloudInsufficientStorageError;
			case CloudLibrarySyncException.SyncErrorCause.Server:
				return string.Format(Resources.Lang.CloudServerError, ex.Code);
			default:
				return "";
			}
		}

		public static string Translate(this CloudException ex)
		{
			// The sync exception type is checked first. Any other CloudException subtype gives an
			// empty string.
			if (ex is CloudLibrarySyncException sx)
				return sx.Translate();
			else if (ex is CloudLibraryException exx)
				return exx.Translate();
			else
				return string.Empty;
		}
	}
}
