/*
 * Supplies the bytes of a design as a stream from one of three sources, checked in order: raw
 * bytes given directly, an embedded design, or a cloud entry read from the design cache and
 * downloaded from the current library on a cache miss. One of the Initialize methods or
 * InitializeWithSvg must run before reading; DownloadAsync needs an entry, not raw bytes. FileExt
 * is updated as a side effect of reading. The localized exceptions raised for bad or missing data
 * are declared here too.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ValdaNex;
using ValdaNex.Cache;
using DraveBex.ViewModels;
using Xamarin.Essentials;

namespace DraveBex.Cloud
{
	public class DesignDataProvider : IDesignDataProvider
	{
		public string FileName 
		{
			get => filename;
			set => filename = value;
		}
		public string FileExt 
		{
			get => fileExt;
			set => fileExt = value;
		}

		private string filename = "";
		private string fileExt = "";
		private IEmbeddedDesigns embeddedDesigns;
		private ICloud cloud;
		private CloudEntry entry;
		private byte[] fileData;
		private CancellationTokenSource downloadCancellation = new CancellationTokenSource();

		public DesignDataProvider(IEmbeddedDesigns embeddedDesigns, ICloud cloud)
		{
			this.embeddedDesigns = embeddedDesigns;
			this.cloud = cloud;
		}

		public void Initialize(CloudEntry entry)
		{
			this.entry = entry;
		}

		public CloudEntry CloudEntry => entry;

		public void InitializeWithSvg(byte[] data)
		{
			fileData = data;
		}

		public void Initialize(string serializedData)
		{
			entry = CloudEntry.Deserialize(serializedData);
		}

		public async Task<Stream> GetDataAsync()
		{
			if (entry == null && fileData == null) throw new Exception("Initalize was not called");

			// Raw bytes take precedence over an entry when both have been set.
			if (fileData != null)
			{
				var name = FileName.ToLower();

				// FileExt changes only for png and jpg names; for example FileName photo.JPG gives
				// .jpg, while other raw data keeps the previous FileExt.
				if (CheckSupportedImage(name))
					FileExt = Path.GetExtension(name);

				return new MemoryStream(fileData);
			}
			else if (entry?.Type == CloudEntryType.Embedded)
			{
				try
				{
					return embeddedDesigns.GetDesign(entry.Name);
				}
				catch (Exception)
				{
					throw;
				}
			}
			// Remaining entries are served from the design cache, downloading first when it has no
			// copy.
			var data = await FetchAsync();

			return new MemoryStream(data?.Data);
		}

		public async Task DownloadAsync()
		{
			if (entry == null) throw new Exception("Initalize() was not called");
			await FetchAsync();
		}

		public void CancelDownload()
		{
			// Cancels the token of the latest fetch, because each fetch replaces the source.
			downloadCancellation.Cancel();
		}

		private bool CheckSupportedImage(string filepath)
        {
			return StringEndsWith(filepath, ".png")
				|| StringEndsWith(filepath, ".jpg")
				|| StringEndsWith(filepath, ".jpeg");
		}

		private bool CheckValidFiles(string filepath)
        {
			return StringEndsWith(filepath, ".studio")
				|| StringEndsWith(filepath, ".studio3")
				|| StringEndsWith(filepath, ".svg")
				|| StringEndsWith(filepath, ".ttf")
				|| StringEndsWith(filepath, ".otf")
				|| CheckSupportedImage(filepath);
		}

		private bool StringEndsWith(string str, string endsWith)
        {
			return str.EndsWith(endsWith, StringComparison.InvariantCultureIgnoreCase);
		}

		private async Task<ValdaNex.Cache.DesignData> FetchAsync()
		{
			// Embedded entries, a missing entry or a missing cloud yield null instead of a
			// download.
			if (entry == null || entry?.Type == CloudEntryType.Embedded || cloud == null)
			{
				return null;
			}

			var data = await cloud.Cache.Designs.GetAsync(entry?.Id);

			var name = entry.Name.ToLower();
			// FileExt comes from the lowercased entry name; a name without an extension gives an
			// empty string, which still allows a download.
			FileExt = Path.GetExtension(name);

			// A fresh source per fetch keeps an earlier CancelDownload from cancelling this one.
			downloadCancellation = new CancellationTokenSource();

			if (data == null && (FileExt == "" || CheckValidFiles(name)))
			{
				var design = await cloud.CurrentLibrary.GetDesignAsync(entry, downloadCancellation.Token);
				if (design == null)
				{
					// A null design after cancellation surfaces as OperationCanceledException;
					// otherwise the data is reported missing.
					downloadCancellation.Token.ThrowIfCancellationRequested();
					throw new SPFNotFoundException(entry);
				}

				data = new ValdaNex.Cache.DesignData {Id = entry.Id, Data = design};
				// Storing the download in the cache lets later fetches skip the library.
				await cloud.Cache.Designs.AddAsync(data);
			}

			return data;
		}

		public override string ToString()
		{
			if (entry != null)
				return entry.ToString();
			else
				return "";
		}
	}

	public abstract class LocalizedException : Exception
	{
		public LocalizedException(String message)
			: base(message)
		{
		}

		public LocalizedException(String message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	public class FileFormatException : LocalizedException
	{
		public FileFormatException()
			: base(Resources.Lang.FileFormatError)
		{

		}
	}

	public class SPFNotFoundException : LocalizedException
	{
		/// <summary>
		/// The message differs for entries the user created.
		/// </summary>
		public SPFNotFoundException(CloudEntry entry)
			: base((entry.Type == CloudEntryType.UserCreated) ? Resources.Lang.MissingDataInUserCreatedFileError : Resources.Lang.MissingDataError)
		{

		}
	}

	/// <summary>
	/// Entry carrying only an Id, enough to request a library by its Id.
	/// </summary>
	class DummyCloudEntry : CloudEntry
	{
		public static DummyCloudEntry Create(string id)
		{
			return new DummyCloudEntry { Id = id };
		}
	}
}
