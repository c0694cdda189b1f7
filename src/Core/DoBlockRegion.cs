/*
 * Treats a region start item, a non-empty run of term items and an end item as one do-block
 * region. Its metadata lives as JSON in the start item's Data. The region's operations build new
 * items or terms through the generator taken from the first content term. The extension methods
 * split a flat item sequence into regions and loose terms, flatten them back, follow Next links,
 * and dispatch on an item's Mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TreeLanguage.Core.Cache;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
	/// <summary>
	/// Region metadata kept as JSON in the start item's Data; GetData falls back to a Comment
	/// region when the data does not deserialize.
	/// </summary>
	public class RegionData
	{
		public RegionType Type { get; set; }
		public string Name { get; set; }
		public bool Collapsed { get; set; }
	}
	/// <summary>
	/// The constructor rejects nulls but allows empty contents; the operations that need a
	/// generator throw on empty contents, since the generator comes from Contents[0].
	/// </summary>
	public class DoBlockRegion
	{
		public IRegionStartDoBlockItem Start { get; }
		public ICountable<ITermDoBlockItem> Contents { get; }
		public IDoBlockItem End { get; }

		/// <summary>
		/// Both flags only report whether contents exist, matching the empty checks in
		/// GetRunnableTerm and GetTypableTerm.
		/// </summary>
		public bool CanGetRunnableTerm => this.Contents.Count > 0;
		public bool CanGetTypableTerm => this.Contents.Count > 0;

		public DoBlockRegion(IRegionStartDoBlockItem start, ICountable<ITermDoBlockItem> contents, IDoBlockItem end)
		{
			this.Start = start ?? throw new ArgumentNullException(nameof(start));
			this.Contents = contents ?? throw new ArgumentNullException(nameof(contents));
			this.End = end ?? throw new ArgumentNullException(nameof(end));
		}

		/// <summary>
		/// Removes the markers: joins the content terms, followed by every item linked after End,
		/// into one item, leaving Start and End themselves out.
		/// </summary>
		public IDoBlockItem Unlock()
		{
			if (this.Contents.Count == 0)
				throw new InvalidOperationException("Can't unlock an empty do-block region.");
			var generator = this.Contents[0].Term.Generator().Term;
			var list = this.Contents.AsLinkedList().Append(this.End.NextItems());
			return generator.Join(list.Head, list.Tail);
		}
		/// <summary>
		/// Returns a new region start with Collapsed set and the other JSON fields kept, linked to
		/// the old start's Next; this region is not changed.
		/// </summary>
		public IRegionStartDoBlockItem SetCollapsed(bool value)
		{
			if (this.Contents.Count == 0)
				throw new InvalidOperationException("Can't modify an empty do-block region.");
			// Start data that is not a JSON object is read as GetData reads it; the key is removed
			// first because Add throws on an existing key.
			JToken data;
			try { data = (JObject)JSONDataReader.ParseJToken(this.Start.Data); }
			catch { data = JObject.FromObject(this.GetData()); }
			((JObject)data).Remove("Collapsed");
			((JObject)data).Add("Collapsed", new JValue(value));
			return this.Contents[0].Term.Generator().Term.CreateRegionStart(data.ToString(Formatting.None), this.Start.Next);
		}
		/// <summary>
		/// Non-JSON data reads as Collapsed false, so the first toggle on such a start writes true.
		/// </summary>
		public IRegionStartDoBlockItem ToggleCollapsed()
			=> this.SetCollapsed(!this.GetData().Collapsed);

		/// <summary>
		/// If deserialization throws, the raw data becomes the Name of a Comment region and
		/// Collapsed stays false; for example, data "Setup" gives Type Comment and Name "Setup".
		/// </summary>
		public RegionData GetData<T>()
			where T : RegionData, new()
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(this.Start.Data);
			}
			catch
			{
				return new T { Type = RegionType.Comment, Name = this.Start.Data };
			}
		}
		public RegionData GetData()
			=> this.GetData<RegionData>();

		/// <summary>
		/// Start, then the contents in order, then End, as one linked list.
		/// </summary>
		public ILinkedList<IDoBlockItem> GetAllItems()
			=> this.Start.Cons<IDoBlockItem>(this.Contents.AsLinkedList()).Append(this.End.Unit());
		/// <summary>
		/// Unlike Unlock, keeps both markers, because it joins the full list from GetAllItems.
		/// </summary>
		public IDoBlockItem GenerateItem()
		{
			if (this.Contents.Count == 0)
				throw new InvalidOperationException("Can't generate item from an empty do-block region.");
			var generator = this.Contents[0].Term.Generator().Term;
			return generator.Join(this.GetAllItems()).Value;
		}

		/// <summary>
		/// Joins the content terms into one item, wraps that item in a do-block term and desugars
		/// it, so the region runs without its markers.
		/// </summary>
		public ILambdaTerm GetRunnableTerm()
		{
			if (this.Contents.Count == 0)
				throw new InvalidOperationException("Can't run an empty do-block region.");
			var generator = this.Contents[0].Term.Generator();
			var terms = this.Contents.AsLinkedList();
			return generator.Term.CreateDoBlock(generator.Term.Join(terms.Head, terms.Tail)).Desugar();
		}
		/// <summary>
		/// Uses only the last content term; its type stands for the region's type.
		/// </summary>
		public ILambdaTerm GetTypableTerm()
		{
			if (this.Contents.Count == 0)
				throw new InvalidOperationException("Can't get the type of an empty do-block region.");
			return this.Contents[this.Contents.Count - 1].Term;
		}
	}
	public static class DoBlockItemExtensions
	{
		/// <summary>
		/// Follows Next from the start and collects term items until it reaches a non-term item.
		/// That item must exist and be a RegionEnd, and at least one term is needed, so a nested
		/// start also fails with "Region end expected.".
		/// </summary>
		public static DoBlockRegion GetRegion(this IRegionStartDoBlockItem start)
		{
			var terms = new List<ITermDoBlockItem>();
			var current = start.Next.ElseNull();
			while (current is ITermDoBlockItem termItem)
			{
				terms.Add(termItem);
				current = current.Next.ElseNull();
			}
			if (current == null || current.Mode != DoBlockItemParameterMode.RegionEnd)
				throw new Exception("Region end expected.");
			if (terms.Count == 0)
				throw new Exception("Region cannot be empty.");
			return new DoBlockRegion(start, terms.AsCountable(), current);
		}
		/// <summary>
		/// Reverses GetRegions: each region expands to start, contents and end, loose terms stay as
		/// they are, and order is kept.
		/// </summary>
		public static List<IDoBlockItem> GetItems(this IEnumerable<IUnion<DoBlockRegion, ITermDoBlockItem>> regions)
		{
			var items = new List<IDoBlockItem>();
			foreach (var item in regions)
			{
				item.Do(dbr => items.AddRange(dbr.GetAllItems()), dbi => items.Add(dbi));
			}
			return items;
		}
		/// <summary>
		/// Single pass with at most one open region. The case order matters because start and term
		/// items are also IDoBlockItems, so any other item is taken as an end. Example: [t1, S, t2,
		/// E, t3] gives t1, a region of S, [t2] and E, then t3.
		/// </summary>
		public static List<IUnion<DoBlockRegion, ITermDoBlockItem>> GetRegions(this IEnumerable<IDoBlockItem> items)
		{
			var result = new List<IUnion<DoBlockRegion, ITermDoBlockItem>>();
			IRegionStartDoBlockItem regionStart = null;
			List<ITermDoBlockItem> terms = null;
			foreach (var item in items)
			{
				switch (item)
				{
					case IRegionStartDoBlockItem start:
						if (regionStart != null)
							throw new TypeChecking.TypeCheckingException("Nested regions are not allowed.");
						regionStart = start;
						terms = new List<ITermDoBlockItem>();
						break;
					case ITermDoBlockItem termItem:
						if (regionStart == null)
							result.Add(termItem.Error<DoBlockRegion, ITermDoBlockItem>());
						else
							terms.Add(termItem);
						break;
					case IDoBlockItem end:
						if (terms == null)
							throw new TypeChecking.TypeCheckingException("Unexpected region end.");
						if (terms.Count == 0)
							throw new TypeChecking.TypeCheckingException("Region cannot be empty.");
						result.Add(new DoBlockRegion(regionStart, terms.AsCountable(), end).Unit<DoBlockRegion, ITermDoBlockItem>());
						regionStart = null;
						terms = null;
						break;
				}
			}
			// A start still open when the input ends is an error.
			if (regionStart != null)
				throw new TypeChecking.TypeCheckingException("Expected region end.");
			return result;
		}

		/// <summary>
		/// Recursively collects every item after this one along the Next chain, excluding this
		/// item.
		/// </summary>
		public static ILinkedList<IDoBlockItem> NextItems(this IDoBlockItem item)
			=> item.Next.Read(val => val.Cons(val.NextItems()), () => LinkedList.Empty<IDoBlockItem>());
		public static ILinkedList<IDoBlockItem> Items(this IDoBlockItem item)
			=> item.Cons(item.NextItems());
		/// <summary>
		/// Drops region markers and keeps term items in chain order, starting with this item.
		/// </summary>
		public static ILinkedList<ITermDoBlockItem> TermItems(this IDoBlockItem item)
			=> item.Items().OfType<ITermDoBlockItem>();
		/// <summary>
		/// Casts by Mode, so the Mode has to match the item's interface; a region marker reaching
		/// here throws.
		/// </summary>
		public static T SwitchTerm<T>(this ITermDoBlockItem item, Func<INoneDoBlockItem, T> none, Func<ISingleDoBlockItem, T> single, Func<IManyDoBlockItem, T> many)
		{
			switch(item.Mode)
			{
				case DoBlockItemParameterMode.None: return none((INoneDoBlockItem)item);
				case DoBlockItemParameterMode.Single: return single((ISingleDoBlockItem)item);
				case DoBlockItemParameterMode.Many: return many((IManyDoBlockItem)item);
				default: throw new Exception("Unexpected DoBlockItemParameterMode.");
			}
		}
		/// <summary>
		/// The action overloads are adapted through MakeVoidFunc and reuse the generic dispatch.
		/// </summary>
		public static void SwitchTerm(this ITermDoBlockItem item, Action<INoneDoBlockItem> none, Action<ISingleDoBlockItem> single, Action<IManyDoBlockItem> many)
			=> item.SwitchTerm(none.MakeVoidFunc(), single.MakeVoidFunc(), many.MakeVoidFunc());
		/// <summary>
		/// Extends SwitchTerm to region markers; a RegionEnd has no narrower interface, so its
		/// handler gets the plain item.
		/// </summary>
		public static T Switch<T>(this IDoBlockItem item, Func<INoneDoBlockItem, T> none, Func<ISingleDoBlockItem, T> single, Func<IManyDoBlockItem, T> many, Func<IRegionStartDoBlockItem, T> regionStart, Func<IDoBlockItem, T> regionEnd)
		{
			switch (item.Mode)
			{
				case DoBlockItemParameterMode.None: return none((INoneDoBlockItem)item);
				case DoBlockItemParameterMode.Single: return single((ISingleDoBlockItem)item);
				case DoBlockItemParameterMode.Many: return many((IManyDoBlockItem)item);
				case DoBlockItemParameterMode.RegionStart: return regionStart((IRegionStartDoBlockItem)item);
				case DoBlockItemParameterMode.RegionEnd: return regionEnd(item);
				default: throw new Exception("Unexpected DoBlockItemParameterMode.");
			}
		}
		public static void Switch(this IDoBlockItem item, Action<INoneDoBlockItem> none, Action<ISingleDoBlockItem> single, Action<IManyDoBlockItem> many, Action<IRegionStartDoBlockItem> regionStart, Action<IDoBlockItem> regionEnd)
			=> item.Switch(none.MakeVoidFunc(), single.MakeVoidFunc(), many.MakeVoidFunc(), regionStart.MakeVoidFunc(), regionEnd.MakeVoidFunc());
	}
}
