/*
 * Pairs file paths by fuzzy comparison of their names. Each name loses its directory and
 * extension, is lowered, and has four Localization strings replaced, then it is compared by edit
 * distance. MatchFiles takes the first target that passes IsSimilar, which also accepts equality
 * or containment. FindBestMatch uses edit distance alone and keeps the highest score. Both require
 * a similarity of at least 0.8.
 */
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
			Dictionary<string, string> matches = new Dictionary<string, string>();
			foreach (string source in sources)
			{
				string sourceName = Normalize(Path.GetFileNameWithoutExtension(source));
				// The first similar target in list order wins even if a later one is closer, and
				// one target may be matched by several sources.
				string match = targets.FirstOrDefault(candidate => IsSimilar(sourceName, Normalize(Path.GetFileNameWithoutExtension(candidate))));
				// Sources with no similar target are left out of the result; a repeated source
				// path overwrites its earlier entry.
				if (match != null)
				{
					matches[source] = match;
				}
			}
			return matches;
		}

		private static string Normalize(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return Localization.Strings.p();
			}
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
			if (first.Contains(second) || second.Contains(first))
			{
				return true;
			}
			int distance = LevenshteinDistance(first, second);
			int maxLength = Math.Max(first.Length, second.Length);
			// Similarity is 1 minus the distance over the longer length; for example, kitchen
			// against kitchn has distance 1, giving 1 - 1/7 ≈ 0.857, which passes.
			return 1.0 - (double)distance / maxLength >= 0.8;
		}

		private static int LevenshteinDistance(string first, string second)
		{
			// Cell [i, j] holds the edit distance between the first i characters of first and the
			// first j of second; row and column 0 count pure insertions or deletions.
			int[,] distances = new int[first.Length + 1, second.Length + 1];
			for (int i = 0; i <= first.Length; i++)
			{
				distances[i, 0] = i;
			}
			for (int j = 0; j <= second.Length; j++)
			{
				distances[0, j] = j;
			}
			for (int k = 1; k <= second.Length; k++)
			{
				for (int l = 1; l <= first.Length; l++)
				{
					int cost = ((first[l - 1] != second[k - 1]) ? 1 : 0);
					distances[l, k] = Math.Min(Math.Min(distances[l - 1, k] + 1, distances[l, k - 1] + 1), distances[l - 1, k - 1] + cost);
				}
			}
			return distances[first.Length, second.Length];
		}

		public static string FindBestMatch(string source, List<string> candidates)
		{
			string sourceName = Normalize(Path.GetFileNameWithoutExtension(source));
			string result = null;
			double bestSimilarity = 0.0;
			foreach (string candidate in candidates)
			{
				string candidateName = Normalize(Path.GetFileNameWithoutExtension(candidate));
				int distance = LevenshteinDistance(sourceName, candidateName);
				int maxLength = Math.Max(sourceName.Length, candidateName.Length);
				double similarity = 1.0 - (double)distance / maxLength;
				// Strict greater-than keeps the earlier candidate on a tie; null is returned when
				// no candidate reaches 0.8.
				if (similarity > bestSimilarity && similarity >= 0.8)
				{
					bestSimilarity = similarity;
					result = candidate;
				}
			}
			return result;
		}
	}
}
