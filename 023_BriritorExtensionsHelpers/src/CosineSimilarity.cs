/*
 * Scores how alike two strings or two token lists are as the cosine between their n-gram count
 * vectors, from 0 to 1 since counts are never negative. The string and list overloads of Calc cut
 * each input into n-grams and pass both lists to the IEnumerable overload. That overload builds a
 * shared vocabulary, pads each frequency table with zero counts and walks both tables side by
 * side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Briritor.Extensions.Helpers
{
	public class CosineSimilarity
	{
		public class Gram
		{
			public string Value { get; set; }
			public int Count { get; set; }
		}

		/// <summary>
		/// Both strings are lowercased so case does not matter; a degree longer than either string
		/// makes NGramGenerator throw.
		/// </summary>
		public static double Calc(string s1, string s2, int nGramDegree)
		{
			if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
				return 0.0;

			var grams1 = NGramGenerator(s1.ToLower(), nGramDegree);
			var grams2 = NGramGenerator(s2.ToLower(), nGramDegree);

			return CosineSimilarity.Calc(grams1, grams2);
		}

		public static double Calc(List<string> s1, List<string> s2, int nGramDegree)
		{


			if (s1.Count() == 0 || s2.Count() == 0)
				return 0.0;

			var grams1 = NGramGenerator(s1, nGramDegree);
			var grams2 = NGramGenerator(s2, nGramDegree);

			return CosineSimilarity.Calc(grams1, grams2);
		}

		
		/// <summary>
		/// Worked example: l1 = [ab, bc] and l2 = [ab, ab] give vocabulary {ab, bc}, vectors (1,1)
		/// and (2,0), dot product 2 and result 2 / (√2 · 2) ≈ 0.707.
		/// </summary>
		public static double Calc(IEnumerable<string> l1, IEnumerable<string> l2)
		{
			if (l1.Count() == 0 || l2.Count() == 0)
				return 0.0;

			var dictionary = l1.Concat(l2).ToList().Distinct().ToList();

			// Padding both tables with the whole vocabulary gives them the same keys, and
			// SortedList keeps those keys in the same order, so index i names the same gram in
			// both.
			var grams1 = CalcFrequencyDistribution(l1, dictionary);
			var grams2 = CalcFrequencyDistribution(l2, dictionary);

			double dotProductOfVectors = 0;
			double magnitudeOfVector1 = 0;
			double magnitudeOfVector2 = 0;

			for (int i = 0; i < grams1.Values.Count(); i++)
			{
				dotProductOfVectors = dotProductOfVectors + (grams1.Values[i].Count * grams2.Values[i].Count);
				magnitudeOfVector1 = magnitudeOfVector1 + (grams1.Values[i].Count * grams1.Values[i].Count);
				magnitudeOfVector2 = magnitudeOfVector2 + (grams2.Values[i].Count * grams2.Values[i].Count);
			}

			return dotProductOfVectors / (Math.Sqrt(magnitudeOfVector1) * Math.Sqrt(magnitudeOfVector2));
		}

		private static SortedList<string, Gram> CalcFrequencyDistribution(IEnumerable<string> grams,
			IEnumerable<string> distinctItems)
		{
			var gramFrequencies = CalcFrequencyDistribution(grams);

			foreach (var distinctItem in distinctItems)
			{
				if (!gramFrequencies.Keys.Contains(distinctItem))
				{
					gramFrequencies.Add(distinctItem, new Gram { Value = distinctItem, Count = 0 });
				}
			}

			return gramFrequencies;
		}

		private static SortedList<string, Gram> CalcFrequencyDistribution(IEnumerable<string> grams)
		{
			return new SortedList<string, Gram>(grams
				.GroupBy(gram => gram)
				.Select(gramGroup => new Gram { Value = gramGroup.FirstOrDefault(), Count = gramGroup.Count() })
				.ToDictionary(q => q.Value, q => q));
		}


		private static List<string> NGramGenerator(string source, int degree)
		{
			if (degree > source.Length)
				throw new Exception("Degree cannot be greater then length of string.");

			var grams = new List<string>();
			for (int i = 0; i <= source.Length - degree; i++)
			{
				grams.Add(source.Substring(i, degree));
			}

			return grams;


		}
		public static List<string> NGramGenerator(List<string> source, int degree)
		{
			if (degree > source.Count)
				throw new Exception("Degree cannot be greater then length of list.");

			var grams = new List<string>();
			for (int i = 0; i <= source.Count - degree; i++)
			{
				string strNGram = string.Empty;
				// Items are joined with no separator, so ["ab","c"] and ["a","bc"] both give the
				// gram "abc".
				for (int xx = i; xx < (i + degree); xx++)
				{
					strNGram = strNGram + source[xx];
				}

				grams.Add(strNGram);
			}

			return grams;


		}
	}
}
