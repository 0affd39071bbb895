/*
 * Holds one lighting report's values in plain fields behind get/set pairs and derives two
 * percentages from them on demand, both measured against area. Setters store values without
 * checks; only the two derived getters guard against a non-positive area.
 */
using System.Collections.Generic;
namespace Antennas
{
	public class LightingResult2
	{
		private string reportName;
			
		private string summary;

		private double area;
			
		private string roomName;

		private int roomCount;

		private int lampCount;

		private double totalPower;

		private double coveredArea;

		private double targetLux;

		private double measuredLux;

		/// <summary>
		/// Starts as an empty list, so GetSamples returns a usable list unless SetSamples was given
		/// null.
		/// </summary>
		private List<double[]> samples = new List<double[]>();

		public string GetReportName()
		{
			return reportName;
		}

		public void SetReportName(string value)
		{
			reportName = value;
		}

		public string GetSummary()
		{
			return summary;
		}

		public void SetSummary(string value)
		{
			summary = value;
		}

		public double GetArea()
		{
			return area;
		}

		public void SetArea(double value)
		{
			area = value;
		}

		public string GetRoomName()
		{
			return roomName;
		}

		public void SetRoomName(string value)
		{
			roomName = value;
		}

		public int GetRoomCount()
		{
			return roomCount;
		}

		public void SetRoomCount(int value)
		{
			roomCount = value;
		}

		public int GetLampCount()
		{
			return lampCount;
		}

		public void SetLampCount(int value)
		{
			lampCount = value;
		}

		public double GetTotalPower()
		{
			return totalPower;
		}

		public void SetTotalPower(double value)
		{
			totalPower = value;
		}

		public double GetCoveredArea()
		{
			return coveredArea;
		}

		public void SetCoveredArea(double value)
		{
			coveredArea = value;
		}

		public double GetTargetLux()
		{
			return targetLux;
		}

		public void SetTargetLux(double value)
		{
			targetLux = value;
		}

		public double GetMeasuredLux()
		{
			return measuredLux;
		}

		public void SetMeasuredLux(double value)
		{
			measuredLux = value;
		}

		public List<double[]> GetSamples()
		{
			return samples;
		}

		/// <summary>
		/// Stores the caller's list itself, so later changes the caller makes to it show through
		/// GetSamples.
		/// </summary>
		public void SetSamples(List<double[]> value)
		{
			samples = value;
		}

		public double GetPowerDensityPercent()
		{
			// An area at or below zero yields 0 instead of a division by zero or a negative ratio.
			if (GetArea() <= 0.0)
			{
				return 0.0;
			}
			// Example: total power 500 over area 50 gives 500 / 50 * 100 = 1000.
			return GetTotalPower() / GetArea() * 100.0;
		}

		public double GetCoveragePercent()
		{
			if (GetArea() <= 0.0)
			{
				return 0.0;
			}
			// Example: covered area 30 of area 40 gives 30 / 40 * 100 = 75; nothing caps it, so a
			// covered area larger than area gives over 100.
			return GetCoveredArea() / GetArea() * 100.0;
		}
	}
}
