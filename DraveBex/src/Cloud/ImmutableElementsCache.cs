/*
 * Maps numeric image ids to bitmaps, either per cloud library source or as files in an svg folder
 * under the cache directory. Setting CurrentSource starts a new id range for that source; SetImage
 * then widens the range, or writes the image to disk when no source is current. GetLink turns an
 * id into an sgo link naming either the range's source and offset or the device folder, and
 * GetImage resolves such links back.
 */
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using System.Threading.Tasks;
using System;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using DraveBex.ViewModels;
using DraveBex.ViewModels.Intro;
using Xamarin.Essentials;
using System.Linq;
using ValdaNex;

namespace DraveBex.Cloud
{
	/// <summary>
	/// Id range and bitmaps for one source; a LastId of -1 marks a range with no ids yet.
	/// </summary>
	class ImmutableData
    {
		public Dictionary<string, SKBitmap> Data { get; set; } = new Dictionary<string, SKBitmap>();
		public int LastId { get; set; } = -1;
		public int BaseId { get; set; }
		public string SourceId { get; set; }
	}

	public class ImmutableElementsCache : IImmutableElementsCache
	{
		private string path = Path.Combine(FileSystem.CacheDirectory, "svg");

		private CloudEntry currentLibrarySource;
		private ImmutableData currentLibraryData;
		/// <summary>
		/// Ranges in creation order; the same source may appear more than once.
		/// </summary>
		private List<KeyValuePair<string, ImmutableData>> libBitmaps = new List<KeyValuePair<string, ImmutableData>>();

		public object CurrentSource
        {
			get => currentLibrarySource;
			set
            {
				currentLibrarySource = value as CloudEntry;

                if (currentLibrarySource == null)
                {
					currentLibraryData = null;
					return;
				}

				// Every assignment starts a new empty range, even for a source seen before.
				currentLibraryData = new ImmutableData { SourceId = currentLibrarySource.Id};

				libBitmaps.Add(new KeyValuePair<string, ImmutableData> (currentLibrarySource.Id, currentLibraryData));
			}
        }

		public Task ClearAsync()
		{
			currentLibrarySource = null;
			currentLibraryData = null;

			libBitmaps.Clear();

			// The folder is deleted and recreated in the background; a failed delete is ignored so
			// the folder is recreated regardless.
			return Task.Run(() =>
			{
				try
				{
					Directory.Delete(path, true);
				}
				catch (Exception)
				{
				}
				Directory.CreateDirectory(path);
			});
		}

		public string GetLink(int id)
		{
			ImmutableData data = libBitmaps.LastOrDefault(kv => id <= kv.Value.LastId && id >= kv.Value.BaseId).Value;
			if (data == null)
				return $"sgo:///dev?{id}";
			return $"sgo:///lib/{data.SourceId}?{id - data.BaseId}";
		}

		public SKBitmap GetImage(string link)
        {
			if (Uri.TryCreate(link, UriKind.Absolute, out var uri))
			{
				if (uri.Scheme == "sgo")
				{

					var sourcePath = uri.AbsolutePath.Trim('/');

					if (int.TryParse(uri.Query.TrimStart('?'), out int id))
                    {
						return GetImage(sourcePath, id);
					}
				}
			}
			// Anything that is not an sgo link with a numeric query throws.
			throw new ApplicationException();
		}

		public SKBitmap GetImage(string sourcePath, int id)
        {
			if (sourcePath.StartsWith("lib/"))
			{
				string sourceId = sourcePath.Substring(4);

				ImmutableData data = libBitmaps.FirstOrDefault(kv => kv.Key == sourceId).Value;

                // An unknown source is fetched once through the design provider, blocking until
                // done, its stream disposed unread, and recorded as an empty range so later
                // lookups find it.
                if (data == null)
                {
					var dataProvider = ViewModelLocator.Resolve<IDesignDataProvider>();
					currentLibrarySource = DummyCloudEntry.Create(sourceId);

					dataProvider.Initialize(currentLibrarySource);
					var t = Task.Run(() => dataProvider.GetDataAsync());
					t.Wait();
					t.Result?.Dispose();
					data = new ImmutableData {SourceId = sourceId};
					libBitmaps.Add(new KeyValuePair<string, ImmutableData>(sourceId, data));
				}
				// The looked-up range becomes current, so later SetImage calls widen it.
				currentLibraryData = data;

				SKBitmap bitmap = null;
				data.Data.TryGetValue(id.ToString(), out bitmap);
				return bitmap;
			}
			else if (sourcePath.StartsWith("dev"))
			{
				// Device images clear the current source, so later SetImage calls write to disk.
				CurrentSource = null;
				return SKBitmap.Decode(File.ReadAllBytes(Path.Combine(path, id.ToString())));
			}
			throw new ApplicationException();
		}

		public void SetImage(int id, byte[] image)
		{
            if (currentLibraryData == null)
            {
				if (image != null)
					File.WriteAllBytes(Path.Combine(path, id.ToString()), image);
				return;
			}

			// The first id stored becomes the base and LastId only grows: ids 7 then 9 give a
			// range of 7 to 9.
			if (currentLibraryData.LastId < 0)
			{
				currentLibraryData.BaseId = id;
			}
            if (currentLibraryData.LastId < id)
            {
				currentLibraryData.LastId = id;
            }
		}
	}
}
