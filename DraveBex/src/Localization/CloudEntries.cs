/*
 * Turns cloud entries into display text: either a folder's own title or a breadcrumb path that
 * starts with the Library label. Special folders are looked up through the translator. Other names
 * are shown as stored, or decoded when they appear inside a path.
 */
using ValdaNex;
using BRADETO.XamarinFormsUtils.Localization;
using System;
using System.Text;

namespace DraveBex.Localization
{
	static class CloudEntries
	{
		/// <summary>
		/// A special folder whose Id equals this value is shown with the Library label instead of a
		/// translated name.
		/// </summary>
		private const string HomeId = "1000000000006";
		private const string CloudIdPrefix = "CLOUD_ID_";
		private const string FolderTranslationPrefix = "CLOUD:";

		public static string GetFolderDisplayName(this CloudEntry folder, ITranslator translator)
		{
			if (folder.Type == CloudEntryType.SpecialFolder)
			{
				if (folder.Id == HomeId)
				{
					return Resources.Lang.Library;
				}
				else
				{
					return GetSpecialFolderDisplayName(folder.Name, translator);
				}
			}
			else
			{
				return folder.Name;
			}
		}

		/// <summary>
		/// Path is split on '/' and each component is read as "name:id". The walk stops at the
		/// first component without a colon, or right after the first component whose type is
		/// neither kind of folder, so a file ends the path. Any exception keeps the text built so
		/// far. Example with the default separator: two folder components "A" and "B" give
		/// "&lt;Library&gt; &gt; A &gt; B".
		/// </summary>
		public static string GetPathString(this CloudEntry entry, ITranslator translator, string componentsSeparator = " > ")
		{
			StringBuilder pathString = new StringBuilder(Resources.Lang.Library);
			try
			{
				var components = entry.Path.Split('/');
				foreach (string component in components)
				{
					var tokens = component.Split(':');
					if (tokens.Length < 2) break;

					pathString.Append(componentsSeparator);
					var entryType = CloudEntry.GetTypeFromId(tokens[1]);
					switch (entryType)
					{
						case CloudEntryType.SpecialFolder:
							pathString.Append(GetSpecialFolderDisplayName(tokens[0], translator));
							break;
						default:
							// Ordinary names are decoded by CloudEntry.DecodeString, then "&amp;"
							// is turned back into "&".
							pathString.Append(CloudEntry.DecodeString(tokens[0]).Replace("&amp;", "&"));
							break;
					}

					if (entryType != CloudEntryType.SpecialFolder && entryType != CloudEntryType.Folder) break;
				}
			}
			catch (Exception)
			{
			}

			return pathString.ToString();
		}

		private static string GetSpecialFolderDisplayName(string name, ITranslator translator)
		{
			// A name with the prefix is looked up as-is; if it has no translation, the prefix is
			// cut off, so "CLOUD_ID_X" shows as "X". Other names are looked up under "CLOUD:" plus
			// the name and fall back to the raw name.
			if (name.StartsWith(CloudIdPrefix, StringComparison.InvariantCulture))
			{
				return translator.TryToGetString(name) ?? name.Substring(CloudIdPrefix.Length);
			}
			else
			{
				var translationKey = FolderTranslationPrefix + name;
				return translator.TryToGetString(translationKey) ?? name;
			}
		}
	}
}
