// Stand-in for the Revit API (RevitAPI.dll): Revit is a CAD host and is not rebuilt.
using System;

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode
	{
		Manual,
		ReadOnly,
	}

	/// <summary>
	/// Written as [Transaction(TransactionMode.X)] on a command class. Autodesk.Revit.DB.Transaction
	/// is not an attribute, so the attribute name resolves to this class even where both
	/// namespaces are imported.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode)
		{
			Mode = mode;
		}

		public TransactionMode Mode { get; }
	}
}
