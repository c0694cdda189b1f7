/*
 * Models a parameter that may be unnamed, with an evaluation mode, and renders it as a mode prefix
 * followed by its name. Static helpers turn raw strings into usable identifiers. FixName cleans
 * one name according to the NameFixing flags. MakeDistinctNames passes each name through FixName,
 * then adds numeric suffixes until the name clashes with no reserved keyword, name in scope or
 * earlier result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Parsing;
using Utilities;

namespace TreeLanguage.Core
{
	/// <summary>
	/// Pure data storage element.
	/// </summary>
	public sealed class ParameterElement : CompiledCodedElement, IParameterElement
	{
		public override CodedElementKind CodedElementKind => CodedElementKind.Parameter;
		public IMaybe<string> Name { get; }
		public EvaluationMode EvaluationMode { get; }
		public string EvaluationModeCode => GetEvaluationModeCode(this.EvaluationMode);

		/// <summary>
		/// Example: an unnamed memoized parameter renders as "*…", and a lazy one named x renders
		/// as "x".
		/// </summary>
		public override string Code
			=> this.EvaluationModeCode + (this.Name.Else("…"));

		public ParameterElement(IMaybe<string> name, EvaluationMode evaluationMode)
		{
			this.Name = name;
			this.EvaluationMode = evaluationMode;
		}
		/// <summary>
		/// Lazy evaluation is the default when no mode is given.
		/// </summary>
		public ParameterElement(IMaybe<string> name)
			: this(name, TreeLanguage.Core.EvaluationMode.Lazy)
		{ }
		public ParameterElement(string name)
			: this(Maybe.Just(name))
		{ }
		public ParameterElement()
			: this(Maybe.Nothing<string>())
		{ }

		private static string GetEvaluationModeCode(EvaluationMode mode)
		{
			switch (mode)
			{
				case TreeLanguage.Core.EvaluationMode.Lazy: return "";
				case TreeLanguage.Core.EvaluationMode.Eager: return "&";
				case TreeLanguage.Core.EvaluationMode.Memoize: return "*";
				default:
					throw new NotSupportedException("Unexpected EvaluationMode.");
			}
		}

		public const string DefaultName = "param";
		/// <summary>
		/// Only ASCII letters, digits, @ and _ survive; locals must start with a lowercase letter
		/// or _, and globals with an uppercase letter or @.
		/// </summary>
		public static readonly Regex InvalidCharsRegex = new Regex("[^A-Za-z0-9@_]", RegexOptions.Compiled);
		public static readonly Regex InvalidLocalFirstCharRegex = new Regex("^[^a-z_]", RegexOptions.Compiled);
		public static readonly Regex InvalidGlobalFirstCharRegex = new Regex("^[^A-Z@]", RegexOptions.Compiled);

		public static string FixName(string name, NameFixing fixing)
		{
			if (fixing.HasFlag(NameFixing.JSON))
				if (name == null)
					name = "";
			if (fixing.HasFlag(NameFixing.Lambda))
			{
				name = InvalidCharsRegex.Replace(name, "_");
				if (name.Length > 0)
				{
					if (fixing.HasFlag(NameFixing.IsGlobal))
					{
						name = char.ToUpperInvariant(name[0]) + name.Substring(1);
						if (InvalidGlobalFirstCharRegex.IsMatch(name))
							name = "@" + name.Substring(1);
					}
					else
					{
						name = char.ToLowerInvariant(name[0]) + name.Substring(1);
						if (InvalidLocalFirstCharRegex.IsMatch(name))
							name = "_" + name.Substring(1);
					}
				}
				// An empty result becomes "param" unless CanBeEmpty is set.
				if (name.Length == 0 && (!fixing.HasFlag(NameFixing.CanBeEmpty)))
					name = DefaultName;
			}
			return name;
		}

		public override IEnumerable<ICodedElement> GetChildren()
		{
			yield break;
		}

		/// <summary>
		/// Example: ("x", 2) gives "x2".
		/// </summary>
		public static string MakeDistinctName(string name, int index)
			=> name + index.ToString();

		/// <summary>
		/// HashSet.Add both tests and records the name, so each chosen name blocks later ones;
		/// suffixes start at 2. Example: with "x" and "x2" taken, "x" yields "x3".
		/// </summary>
		public static string MakeDistinctName(string rawDesiredName, NameFixing nameFixing, HashSet<string> existingNames)
		{
			int next = 2;
			var fixedName = ParameterElement.FixName(rawDesiredName, nameFixing);
			var thisName = fixedName;
			while(!existingNames.Add(thisName))
			{
				thisName = ParameterElement.MakeDistinctName(fixedName, next);
				next++;
			}
			return thisName;
		}
		public static ICountable<string> MakeDistinctNames(IEnumerable<string> rawNames, NameFixing nameFixing, IEnumerable<string> namesInScope = null)
		{
			// The comparison ignores case, so "Item" clashes with an existing "item".
			var existingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (nameFixing.HasFlag(NameFixing.Lambda))
				existingNames.UnionWith(LambdaCompiler.ReservedKeywords);
			if (nameFixing.HasFlag(NameFixing.Database))
				existingNames.UnionWith(LambdaCompiler.DatabaseReservedKeywords);
			if (namesInScope != null)
				existingNames.UnionWith(namesInScope);

			// Names are made distinct in input order against one shared set.
			return rawNames.Select(originalName => MakeDistinctName(originalName, nameFixing, existingNames)).ToCountable();
		}
	}
}
