// Stand-in for the Revit API (RevitAPI.dll): Revit is a CAD host and is not rebuilt.
// The document model: ids, the element store, collectors and transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
	/// <summary>Identifies an element of a document; compared by value.</summary>
	public class ElementId : IEquatable<ElementId>
	{
		public ElementId(long id)
		{
			Value = id;
		}

		public long Value { get; }

		public static ElementId InvalidElementId { get; } = new ElementId(-1);

		public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
		public override bool Equals(object obj) => Equals(obj as ElementId);
		public override int GetHashCode() => Value.GetHashCode();
		public override string ToString() => Value.ToString();

		public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(ElementId a, ElementId b) => !(a == b);
	}

	/// <summary>
	/// Holds the elements of a model. Elements are added with <see cref="AddElement"/>, which gives
	/// them their id; creation through the API (views, duplicated types, display styles) and
	/// <see cref="Delete"/> need an open <see cref="Transaction"/>.
	/// </summary>
	public partial class Document
	{
		private readonly List<Element> elements = new List<Element>();
		private readonly Dictionary<ElementId, Element> byId = new Dictionary<ElementId, Element>();
		private long nextId = 1;

		public Document(string title, string pathName = "", Application application = null)
		{
			Title = title;
			PathName = pathName ?? "";
			Application = application ?? new Application("2024");
		}

		public string Title { get; }

		/// <summary>Full path of the model file; empty for a model never saved.</summary>
		public string PathName { get; }

		public Application Application { get; }

		/// <summary>The view shown to the user; set through <c>UIDocument.ActiveView</c>.</summary>
		public View ActiveView { get; internal set; }

		/// <summary>True while a transaction of this document is started.</summary>
		public bool IsModifiable => OpenTransaction != null;

		internal Transaction OpenTransaction { get; set; }

		internal IEnumerable<Element> Elements => elements;

		/// <summary>
		/// Model building: puts <paramref name="element"/> into this document and gives it a new id.
		/// Elements it refers to (level, type, family) that are in no document yet are added first.
		/// </summary>
		public ElementId AddElement(Element element)
		{
			if (element == null) throw new ArgumentNullException(nameof(element));
			if (element.Document != null) throw new InvalidOperationException("The element already belongs to a document.");
			foreach (Element dependency in element.Dependencies().Where(d => d != null))
			{
				if (dependency.Document == null) AddElement(dependency);
				else if (dependency.Document != this) throw new ArgumentException("The element refers to an element of another document.");
			}
			element.Id = new ElementId(nextId++);
			element.Document = this;
			elements.Add(element);
			byId[element.Id] = element;
			return element.Id;
		}

		/// <summary>The element with this id, or null.</summary>
		public Element GetElement(ElementId id)
		{
			return id != null && byId.TryGetValue(id, out Element element) ? element : null;
		}

		/// <summary>Deletes the elements and the elements that depend on them; returns all deleted ids.</summary>
		public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
		{
			if (elementIds == null) throw new ArgumentNullException(nameof(elementIds));
			EnsureModifiable();
			var doomed = new List<Element>();
			foreach (ElementId id in elementIds)
			{
				Element element = GetElement(id) ?? throw new ArgumentException("No element with id " + id + " in the document.");
				if (!doomed.Contains(element)) doomed.Add(element);
			}
			// Elements that refer to a deleted element (instances of a deleted type, rooms and
			// plans of a deleted level) go with it.
			for (int i = 0; i < doomed.Count; i++)
			{
				foreach (Element dependent in elements.Where(e => !doomed.Contains(e) && e.Dependencies().Contains(doomed[i])).ToList())
				{
					doomed.Add(dependent);
				}
			}
			if (ActiveView != null && doomed.Contains(ActiveView)) throw new InvalidOperationException("The active view cannot be deleted.");
			foreach (Element element in doomed)
			{
				elements.Remove(element);
				byId.Remove(element.Id);
			}
			return doomed.Select(e => e.Id).ToList();
		}

		internal void EnsureModifiable()
		{
			if (!IsModifiable) throw new InvalidOperationException("The document is being modified outside a started transaction.");
		}

		internal List<Element> Snapshot() => new List<Element>(elements);

		internal void Restore(List<Element> snapshot)
		{
			elements.Clear();
			elements.AddRange(snapshot);
			byId.Clear();
			foreach (Element element in snapshot) byId[element.Id] = element;
		}
	}

	public enum TransactionStatus
	{
		Uninitialized,
		Started,
		Committed,
		RolledBack,
	}

	/// <summary>
	/// Start, then Commit or RollBack; any other order throws <see cref="InvalidOperationException"/>.
	/// One transaction per document at a time. RollBack (or Dispose while started) undoes the
	/// elements added and deleted since Start; parameter and property values are not undone.
	/// </summary>
	public class Transaction : IDisposable
	{
		private readonly Document document;
		private TransactionStatus status = TransactionStatus.Uninitialized;
		private List<Element> snapshot;
		private View activeViewAtStart;

		public Transaction(Document document, string name)
		{
			this.document = document ?? throw new ArgumentNullException(nameof(document));
			Name = name;
		}

		public string Name { get; }

		public TransactionStatus Start()
		{
			if (status == TransactionStatus.Started) throw new InvalidOperationException("The transaction is already started.");
			if (string.IsNullOrEmpty(Name)) throw new InvalidOperationException("A transaction needs a name to start.");
			if (document.OpenTransaction != null) throw new InvalidOperationException("Another transaction of this document is started.");
			snapshot = document.Snapshot();
			activeViewAtStart = document.ActiveView;
			document.OpenTransaction = this;
			return status = TransactionStatus.Started;
		}

		public TransactionStatus Commit()
		{
			if (status != TransactionStatus.Started) throw new InvalidOperationException("Commit needs a started transaction (status: " + status + ").");
			document.OpenTransaction = null;
			snapshot = null;
			return status = TransactionStatus.Committed;
		}

		public TransactionStatus RollBack()
		{
			if (status != TransactionStatus.Started) throw new InvalidOperationException("RollBack needs a started transaction (status: " + status + ").");
			document.Restore(snapshot);
			document.ActiveView = activeViewAtStart;
			document.OpenTransaction = null;
			snapshot = null;
			return status = TransactionStatus.RolledBack;
		}

		public void Dispose()
		{
			if (status == TransactionStatus.Started) RollBack();
		}
	}

	/// <summary>
	/// Filters the document's elements; every filter given must hold. At least one filter is
	/// needed before enumerating, as in Revit. Evaluated on each enumeration.
	/// </summary>
	public class FilteredElementCollector : IEnumerable<Element>
	{
		private readonly Document document;
		private readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

		public FilteredElementCollector(Document document)
		{
			this.document = document ?? throw new ArgumentNullException(nameof(document));
		}

		/// <summary>Elements of <paramref name="type"/> or a class derived from it. Room cannot be used, as in Revit.</summary>
		public FilteredElementCollector OfClass(Type type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (!typeof(Element).IsAssignableFrom(type)) throw new ArgumentException(type.Name + " is not an element class.");
			if (type == typeof(Room)) throw new ArgumentException("OfClass cannot filter on Room: use OfCategory(BuiltInCategory.OST_Rooms) or OfClass(typeof(SpatialElement)).");
			filters.Add(type.IsInstanceOfType);
			return this;
		}

		public FilteredElementCollector OfCategory(BuiltInCategory category)
		{
			filters.Add(e => e.CategoryKind == category);
			return this;
		}

		public FilteredElementCollector WhereElementIsNotElementType()
		{
			filters.Add(e => !(e is ElementType));
			return this;
		}

		public IEnumerator<Element> GetEnumerator()
		{
			if (filters.Count == 0) throw new InvalidOperationException("The collector has no filter.");
			return document.Elements.Where(e => filters.All(f => f(e))).ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>The selection handed to a command.</summary>
	public class ElementSet
	{
	}
}
