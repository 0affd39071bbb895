/*
 * Holds one zone's text fields, priority and three dimensions in plain fields behind get/set
 * pairs. The constructor fills every field, so a new zone has known defaults.
 */
namespace Antennas
{
	public class LightingZone
	{
		private string title;
			
		private string category;
			
		private string code;
			
		private string label;
			
		private string notes;

		private int priority;

		private double width;

		private double height;

		private double depth;

		public string GetTitle()
		{
			return title;
		}

		public void SetTitle(string value)
		{
			title = value;
		}

		public string GetCategory()
		{
			return category;
		}

		public void SetCategory(string value)
		{
			category = value;
		}

		public string GetCode()
		{
			return code;
		}

		public void SetCode(string value)
		{
			code = value;
		}

		public string GetLabel()
		{
			return label;
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		public string GetNotes()
		{
			return notes;
		}

		public void SetNotes(string value)
		{
			notes = value;
		}

		public int GetPriority()
		{
			return priority;
		}

		public void SetPriority(int value)
		{
			priority = value;
		}

		public double GetWidth()
		{
			return width;
		}

		public void SetWidth(double value)
		{
			width = value;
		}

		public double GetHeight()
		{
			return height;
		}

		public void SetHeight(double value)
		{
			height = value;
		}

		public double GetDepth()
		{
			return depth;
		}

		public void SetDepth(double value)
		{
			depth = value;
		}

		/// <summary>
		/// Title, category, code and label all come from Localization.Strings.p(), and notes from
		/// Localization.Strings.dr(). Priority starts at 1 and width, height and depth at 0. The
		/// setters can later replace any of these without checks.
		/// </summary>
		public LightingZone()
		{
			SetTitle(Localization.Strings.p());
			SetCategory(Localization.Strings.p());
			SetCode(Localization.Strings.p());
			SetLabel(Localization.Strings.p());
			SetNotes(Localization.Strings.dr());
			SetPriority(1);
			SetWidth(0.0);
			SetHeight(0.0);
			SetDepth(0.0);
		}
	}
}
