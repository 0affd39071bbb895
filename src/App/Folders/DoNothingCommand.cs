/*
 * A read-only Revit external command whose Execute returns Succeeded at once and touches neither
 * the document nor its arguments.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace App.Folders
{
	[Transaction(TransactionMode.ReadOnly)]
	public class DoNothingCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			return Result.Succeeded;
		}
	}
}
