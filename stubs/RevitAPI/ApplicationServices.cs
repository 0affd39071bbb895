// Stand-in for the Revit API (RevitAPI.dll): Revit is a CAD host and is not rebuilt.
namespace Autodesk.Revit.ApplicationServices
{
	/// <summary>The running host, as seen from a document.</summary>
	public class Application
	{
		public Application(string versionNumber)
		{
			VersionNumber = versionNumber;
		}

		/// <summary>The host's version, such as "2024".</summary>
		public string VersionNumber { get; }
	}
}
