using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Antennas
{
	public static class RoomMatcher
	{
		public static Dictionary<string, string> MatchFiles(List<string> sources, List<string> targets)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			using (List<string>.Enumerator enumerator = sources.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string text = enumerator.Current;
					string text2 = Path.GetFileNameWithoutExtension(text);
					text2 = Normalize(text2);
					// The first target that passes IsSimilar wins, not the closest one. A repeated
					// source path overwrites its earlier entry.
					string text3 = targets.FirstOrDefault((string candidate) => IsSimilar(text2, Normalize(Path.GetFileNameWithoutExtension(candidate))));
					if (text3 != null)
					{
						dictionary[text] = text3;
					}
				}
			}
			return dictionary;
		}

		private static string Normalize(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return Localization.Strings.p();
			}
			// Case and four localized substrings are removed so they don't affect matching.
			value = value.ToLower();
			value = value.Replace(Localization.Strings.dW(), Localization.Strings.p()).Replace(Localization.Strings.dw(), Localization.Strings.p()).Replace(Localization.Strings.CH(), Localization.Strings.p()).Replace(Localization.Strings.dX(), Localization.Strings.p());
			return value;
		}

		private static bool IsSimilar(string first, string second)
		{
			if (first == second)
			{
				return true;
			}
			// Containment counts as a match however different the lengths are.
			if (first.Contains(second) || second.Contains(first))
			{
				return true;
			}
			int num = LevenshteinDistance(first, second);
			int num2 = Math.Max(first.Length, second.Length);
			// Similarity is 1 minus distance over the longer length. For example, distance 2 over
			// length 10 gives 0.8, which just passes.
			return 1.0 - (double)num / (double)num2 >= 0.8;
		}

		/// <summary>
		/// Cell [l, k] holds the edits needed to turn the first l chars of first into the first k
		/// chars of second.
		/// </summary>
		private static int LevenshteinDistance(string first, string second)
		{
			int[,] array = new int[first.Length + 1, second.Length + 1];
			for (int i = 0; i <= first.Length; i++)
			{
				array[i, 0] = i;
			}
			for (int j = 0; j <= second.Length; j++)
			{
				array[0, j] = j;
			}
			for (int k = 1; k <= second.Length; k++)
			{
				for (int l = 1; l <= first.Length; l++)
				{
					int num = ((first[l - 1] != second[k - 1]) ? 1 : 0);
					array[l, k] = Math.Min(Math.Min(array[l - 1, k] + 1, array[l, k - 1] + 1), array[l - 1, k - 1] + num);
				}
			}
			return array[first.Length, second.Length];
		}

		public static string FindBestMatch(string source, List<string> candidates)
		{
			string name = Path.GetFileNameWithoutExtension(source);
			string text = Normalize(name);
			string result = null;
			double num = 0.0;
			foreach (string candidate in candidates)
			{
				string name2 = Path.GetFileNameWithoutExtension(candidate);
				name2 = Normalize(name2);
				int num2 = LevenshteinDistance(text, name2);
				int num3 = Math.Max(text.Length, name2.Length);
				double num4 = 1.0 - (double)num2 / (double)num3;
				// Strict > keeps the earliest candidate on a tie. If nothing reaches 0.8, null is
				// returned.
				if (num4 > num && num4 >= 0.8)
				{
					num = num4;
					result = candidate;
				}
			}
			return result;
		}
	}
}
