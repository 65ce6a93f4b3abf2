/*
 * Request parameters as a dictionary whose Add returns this for chaining; Email, Password and
 * DeviceHash read and add fixed keys, so setting one twice throws.
 */
namespace ValdaNex
{
	using System.Collections.Generic;

	public class CoudRequestMethodParameters : Dictionary<string, object>
	{
		public string Email
		{
			get => (string) this["email"];
			set => Add ("email", value);
		}

		public string Password
		{
			get => (string) this["password"];
			set => Add ("password", value);
		}

		public string DeviceHash
		{
			get => (string) this["device_hash"];
			set => Add ("device_hash", value);
		}

		public CoudRequestMethodParameters Add (string key, object value)
		{
			base.Add (key, value);
			return this;
		}
	}
}
