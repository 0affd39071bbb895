/*
 * Describes a lighting preset by name, description, illuminance and ratio, and maps an activity
 * key to one of seven built-in presets or to a fallback. ResolvePreset rebuilds its table on every
 * call. Each caller therefore gets fresh objects it can change without affecting later lookups.
 */
using System.Collections.Generic;
namespace Antennas
{
	public class RoomPreset
	{
		private string presetName;
			
		private string description;

		private double illuminance;

		private double ratio;

		public string GetPresetName()
		{
			return presetName;
		}

		public void SetPresetName(string value)
		{
			presetName = value;
		}

		public string GetDescription()
		{
			return description;
		}

		public void SetDescription(string value)
		{
			description = value;
		}

		public double GetIlluminance()
		{
			return illuminance;
		}

		public void SetIlluminance(double value)
		{
			illuminance = value;
		}

		public double GetRatio()
		{
			return ratio;
		}

		public void SetRatio(double value)
		{
			ratio = value;
		}

		/// <summary>
		/// The defaults are 300 illuminance and 0.4 ratio, matching the fallback in ResolvePreset;
		/// the name comes from Localization.Strings.cp().
		/// </summary>
		public RoomPreset()
		{
			SetPresetName(Localization.Strings.cp());
			SetDescription(Localization.Strings.p());
			SetIlluminance(300.0);
			SetRatio(0.4);
		}

		public static RoomPreset ResolvePreset(string presetName, string activityKey)
		{
			// Each built-in entry is keyed by a Localization string that is also its description.
			// Each takes its name from Localization.Strings.cp() rather than the presetName
			// argument. Two entries use 500 with ratio 0.6, and the rest use values from 75 to 200
			// with ratio 0.4.
			Dictionary<string, RoomPreset> presets = new Dictionary<string, RoomPreset>();
			RoomPreset preset = new RoomPreset();
			preset.SetPresetName(Localization.Strings.cp());
			preset.SetDescription(Localization.Strings.dS());
			preset.SetIlluminance(500.0);
			preset.SetRatio(0.6);
			presets.Add(Localization.Strings.dS(), preset);
			RoomPreset preset2 = new RoomPreset();
			preset2.SetPresetName(Localization.Strings.cp());
			preset2.SetDescription(Localization.Strings.ds());
			preset2.SetIlluminance(500.0);
			preset2.SetRatio(0.6);
			presets.Add(Localization.Strings.ds(), preset2);
			RoomPreset preset3 = new RoomPreset();
			preset3.SetPresetName(Localization.Strings.cp());
			preset3.SetDescription(Localization.Strings.dT());
			preset3.SetIlluminance(100.0);
			preset3.SetRatio(0.4);
			presets.Add(Localization.Strings.dT(), preset3);
			RoomPreset preset4 = new RoomPreset();
			preset4.SetPresetName(Localization.Strings.cp());
			preset4.SetDescription(Localization.Strings.dt());
			preset4.SetIlluminance(150.0);
			preset4.SetRatio(0.4);
			presets.Add(Localization.Strings.dt(), preset4);
			RoomPreset preset5 = new RoomPreset();
			preset5.SetPresetName(Localization.Strings.cp());
			preset5.SetDescription(Localization.Strings.dU());
			preset5.SetIlluminance(200.0);
			preset5.SetRatio(0.4);
			presets.Add(Localization.Strings.dU(), preset5);
			RoomPreset preset6 = new RoomPreset();
			preset6.SetPresetName(Localization.Strings.cp());
			preset6.SetDescription(Localization.Strings.du());
			preset6.SetIlluminance(75.0);
			preset6.SetRatio(0.4);
			presets.Add(Localization.Strings.du(), preset6);
			RoomPreset preset7 = new RoomPreset();
			preset7.SetPresetName(Localization.Strings.cp());
			preset7.SetDescription(Localization.Strings.dV());
			preset7.SetIlluminance(200.0);
			preset7.SetRatio(0.4);
			presets.Add(Localization.Strings.dV(), preset7);
			// Lookup uses the dictionary's default ordinal, case-sensitive comparison; a null
			// activityKey makes ContainsKey throw ArgumentNullException.
			if (presets.ContainsKey(activityKey))
			{
				return presets[activityKey];
			}
			// An unknown key gets a preset named by the caller's presetName and described by the
			// key itself, with the default 300 and 0.4 values.
			RoomPreset fallback = new RoomPreset();
			fallback.SetPresetName(presetName);
			fallback.SetDescription(activityKey);
			fallback.SetIlluminance(300.0);
			fallback.SetRatio(0.4);
			return fallback;
		}
	}
}
