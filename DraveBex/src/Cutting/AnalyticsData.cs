/*
 * Collects analytics for a cut job and sends them as App Center "JobCompleted" events. AddDesign
 * and AddTest build up design counters, a comma-separated design id list and a test count.
 * Populate then builds one property dictionary for tool 1, plus one for tool 2 when the cutter
 * supports a second carriage. Track adds the shared fields to each dictionary that was built,
 * sends each one, and resets everything. Save and Restore write the design counters and id list to
 * a string bag and read them back.
 */
using Microsoft.AppCenter.Analytics;
using ValdaNex;
using System;
using System.Collections.Generic;

namespace DraveBex.Cutting
{
	/// <summary>
	/// Contains raw data for analytics.
	/// </summary>
	public class AnalyticsData
	{
		public int Test { get; private set; }
		public string DesignId { get; private set; }
		public bool Mirror { get; set; }
		public bool? Happy { get; set; }
		public bool PrintAndCut { get; set; }

		private Dictionary<string, string> properties1;
		private Dictionary<string, string> properties2;

		private int userDesignsCount;
		private int storeDesignsCount;
		private int freeDesignsCount;

		public void AddDesign(CloudEntry entry)
		{
			// A null entry, or an entry whose type is none of the three cases, returns before the
			// id is appended, so no counter or DesignId changes.
			if (entry is null)
				return;

			switch (entry.Type)
			{
			case CloudEntryType.Store:
				storeDesignsCount++;
				break;
			case CloudEntryType.User:
				userDesignsCount++;
				break;
			case CloudEntryType.Free:
				freeDesignsCount++;
				break;
			default:
				return;
			}

			// DesignId can still be null before the first Reset, which IsNullOrEmpty covers; ids
			// "a" then "b" give "a,b".
			if (!string.IsNullOrEmpty(DesignId))
				DesignId += ",";
			DesignId += entry.Id;
		}

		public void AddTest()
		{
			Test++;
		}

		public void Reset()
		{
			Test = 0;
			Happy = null;
			DesignId = string.Empty;
			userDesignsCount = 0;
			storeDesignsCount = 0;
			freeDesignsCount = 0;
			properties1 = null;
			properties2 = null;
		}

		private string BoolToString(bool b) => b ? "1" : "0";

		public void Populate(CutJob job, string result)
		{
			var material1 = job.GetMaterial(CutJob.TOOL1);

			// Any exception while building the tool 2 properties leaves properties2 null, so Track
			// skips that event. Prefixes are stripped from ids, so "cutter-X" is reported as "X".
			if (job.GetCutter.IsCarriage2Supported)
			{
				var material2 = job.GetMaterial(CutJob.TOOL2);
				try
				{
					properties2 = new Dictionary<string, string>
					{
						{ "print", BoolToString(PrintAndCut) },
						{ "cutter", job.GetCutter.CutterSpecID.Replace("cutter-","") },
						{ "mat", job.CuttingMat.MatType.ToString() },
						{ "media", job.MediaSpec.MediaType.ToString() },
						{ "material", material2.Parent ?? material2.Id },
						{ "action", job.GetAction(CutJob.TOOL2).CutActionID.Replace("action-","") },
						{ "tool", job.GetTool(CutJob.TOOL2).ToolTypeID.Replace("tooltype-","") },
						{ "result", result }					
					};
					// mediaSize is only reported for custom media.
					if (job.MediaSpec.MediaType == Models.MediaType.Custom)
						properties2.Add("mediaSize", job.MediaSpec.MediaSize.ToString());

					if (material2.IsCustom)
						properties2.Add("customMaterial", "1");

				}
				catch (Exception)
				{
					properties2 = null;
				}
			}

			try
			{
				// Uses the same keys as the tool 2 dictionary but reads tool 1's material, action
				// and tool. A failure here leaves properties1 null.
				properties1 = new Dictionary<string, string>
				{
					{ "print", BoolToString(PrintAndCut) },
					{ "cutter", job.GetCutter.CutterSpecID.Replace("cutter-","") },
					{ "mat", job.CuttingMat.MatType.ToString() },
					{ "media", job.MediaSpec.MediaType.ToString() },
					{ "material", material1.Parent ?? material1.Id },
					{ "action", job.GetAction(CutJob.TOOL1).CutActionID.Replace("action-","") },
					{ "tool", job.GetTool(CutJob.TOOL1).ToolTypeID.Replace("tooltype-","") },
					{ "result", result }
				};
				if (job.MediaSpec.MediaType == Models.MediaType.Custom)
					properties1.Add("mediaSize", job.MediaSpec.MediaSize.ToString());

				if (material1.IsCustom)
					properties1.Add("customMaterial", "1");

			}
			catch (Exception)
			{
				properties1 = null;
			}
		}

		public void Track()
		{
			bool tracked = false;

			// Add throws on duplicate keys, but Reset nulls both dictionaries after a send, so a
			// second Track without a new Populate sends nothing.
			if (properties1 != null)
			{
				properties1.Add("test", Test.ToString());
				properties1.Add("mirror", BoolToString(Mirror));
				if (!string.IsNullOrEmpty(DesignId))
					properties1.Add("design", DesignId);
				// For example, two user designs and one store design give "user=2,store=1,free=0".
				properties1.Add("designsCount", $"user={userDesignsCount},store={storeDesignsCount},free={freeDesignsCount}");
				if (Happy.HasValue)
					properties1.Add("happy", BoolToString(Happy.Value));

				Analytics.TrackEvent("JobCompleted", properties1);
				tracked = true;
			}

			if (properties2 != null)
			{
				properties2.Add("test", Test.ToString());
				properties2.Add("mirror", BoolToString(Mirror));
				if (!string.IsNullOrEmpty(DesignId))
					properties2.Add("design", DesignId);
				properties2.Add("designsCount", $"user={userDesignsCount},store={storeDesignsCount},free={freeDesignsCount}");
				if (Happy.HasValue)
					properties2.Add("happy", BoolToString(Happy.Value));

				Analytics.TrackEvent("JobCompleted", properties2);
				tracked = true;
			}

			// If neither dictionary was built, nothing is reset, so the counters and ids are kept
			// for a later Track.
			if (tracked)
				Reset();
		}

		/// <summary>
		/// Only the design counters and ids are saved, not Test, Mirror, Happy or PrintAndCut. Add
		/// throws if the bag already holds any of these keys.
		/// </summary>
		public void Save(IDictionary<string, string> bag)
		{
			bag.Add("userDesignsCount", userDesignsCount.ToString());
			bag.Add("storeDesignsCount", storeDesignsCount.ToString());
			bag.Add("freeDesignsCount", freeDesignsCount.ToString());
			bag.Add("a.DesignId", DesignId);
		}

		private void RestoreInt(IDictionary<string, string> bag, string name, out int value)
		{
			// A missing key or unparsable text gives 0.
			if (!bag.TryGetValue(name, out string val) || !int.TryParse(val, out value))
				value = 0;
		}

		public void Restore(IDictionary<string, string> bag)
		{
			// Reset runs first, so Test, Happy and any built dictionaries are cleared, and
			// DesignId stays empty when its key is absent.
			Reset();
			RestoreInt(bag, "userDesignsCount", out userDesignsCount);
			RestoreInt(bag, "storeDesignsCount", out storeDesignsCount);
			RestoreInt(bag, "freeDesignsCount", out freeDesignsCount);

			if (bag.TryGetValue("a.DesignId", out string v))
				DesignId = v;
		}
	}
}
