/*
 * Contract for supplying design data: initialize from a cloud entry, a serialized entry or raw
 * bytes, then download, read as a stream, or cancel.
 */
using System.IO;
using System.Threading.Tasks;
using ValdaNex;

namespace DraveBex.Cloud
{
	public interface IDesignDataProvider
	{
		void Initialize(CloudEntry entry);

		void Initialize(string serializedData);

		void InitializeWithSvg(byte[] data);

		Task DownloadAsync();

		Task<Stream> GetDataAsync();

		void CancelDownload();

		CloudEntry CloudEntry { get; }

		string FileExt { get; set; }

		string FileName { get; set; }
	}
}
