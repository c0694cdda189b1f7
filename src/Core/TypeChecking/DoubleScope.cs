/*
 * Pairs a global scope with a local scope and adds extension methods for looking names up in them.
 * Reads that allow locals try the local scope first and then fall back to globals. A name found in
 * neither place, or a global read of a missing name, throws TypeCheckingException naming the
 * variable. InnerScope layers new locals over the parent's locals and keeps the parent's globals.
 * TypeScopeHelpers applies this to type checking, where globals are IGlobalType and locals are
 * MetaType, and turns a global into a MetaType when it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public class DoubleScope<TGlobal, TLocal> : IDoubleScope<TGlobal, TLocal>
    {
        readonly IScope<TGlobal> _Globals;
        readonly IScope<TLocal> _Locals;

        public IScope<TGlobal> Globals { get { return _Globals; } }
        public IScope<TLocal> Locals { get { return _Locals; } }

        public DoubleScope(IScope<TGlobal> globals, IScope<TLocal> locals)
        {
            _Globals = globals;
            _Locals = locals;
        }
        /// <summary>
        /// A scope built from globals alone starts with an empty local scope.
        /// </summary>
        public DoubleScope(IScope<TGlobal> globals)
            : this(globals, Scope.Empty<TLocal>()) { }
    }

    public class InnerDoubleScope<TGlobal, TLocal> : DoubleScope<TGlobal, TLocal>
    {
        /// <summary>
        /// The parent's global scope is reused as is, and only the locals gain a nested layer with
        /// the new children.
        /// </summary>
        public InnerDoubleScope(IDoubleScope<TGlobal, TLocal> parent, Dictionary<String, TLocal> children)
            : base(parent.Globals, Scope.InnerScope<TLocal>(parent.Locals, children)) { }

        public InnerDoubleScope(IDoubleScope<TGlobal, TLocal> parent, IEnumerable<INamedPair<TLocal>> children)
            : base(parent.Globals, Scope.InnerScope<TLocal>(parent.Locals, children)) { }
    }

    public static class DoubleScopeHelpers
    {
        /// <summary>
        /// Distinct lists a name declared both globally and locally only once.
        /// </summary>
        public static IEnumerable<String> AllKeys<TGlobal, TLocal>(this IDoubleScope<TGlobal, TLocal> scope) { return scope.Globals.Keys.Concat(scope.Locals.Keys).Distinct(); }
        public static IEnumerable<String> GlobalKeys<TGlobal, TLocal>(this IDoubleScope<TGlobal, TLocal> scope) { return scope.Globals.Keys; }

        public static TResult MapGlobal<TGlobal, TLocal, TResult>(this IDoubleScope<TGlobal, TLocal> scope, String key, Func<TGlobal, TResult> mapGlobal)
        { return scope.Globals.Read(key, mapGlobal, () => { throw new TypeCheckingException(String.Format("Undeclared variable '{0}'.", key)); }); }

        public static TLocal GetGlobal<TGlobal, TLocal>(this IDoubleScope<TGlobal, TLocal> scope, String key, Func<TGlobal, TLocal> globalToLocal)
        { return scope.Globals.Read(key, globalToLocal, () => { throw new TypeCheckingException(String.Format("Undeclared variable '{0}'.", key)); }); }

        public static TGlobal GetGlobal<TGlobal, TLocal>(this IDoubleScope<TGlobal, TLocal> scope, String key)
        { return scope.Globals.Read(key, value => value, () => { throw new TypeCheckingException(String.Format("Undeclared variable '{0}'.", key)); }); }

        /// <summary>
        /// A local with the same name shadows the global, so fromGlobal runs only when the local
        /// lookup misses.
        /// </summary>
        public static TResult Select<TGlobal, TLocal, TResult>(this IDoubleScope<TGlobal, TLocal> scope, String key, Func<TGlobal, TResult> fromGlobal, Func<TLocal, TResult> fromLocal)
        { return scope.Locals.Read(key, fromLocal, () => fromGlobal(scope.GetGlobal(key))); }

        public static TResult MapLocal<TGlobal, TLocal, TResult>(this IDoubleScope<TGlobal, TLocal> scope, String key, Func<TGlobal, TResult> mapGlobal, Func<TLocal, TResult> mapLocal)
        { return scope.Locals.Read(key, mapLocal, () => scope.MapGlobal(key, mapGlobal)); }

        public static TLocal GetLocal<TGlobal, TLocal>(this IDoubleScope<TGlobal, TLocal> scope, String key, Func<TGlobal, TLocal> globalToLocal)
        { return scope.Locals.Read(key, val => val, () => scope.GetGlobal(key, globalToLocal)); }

        /// <summary>
        /// With one value type the global needs no conversion, so it is returned as read.
        /// </summary>
        public static T GetLocal<T>(this IDoubleScope<T, T> scope, String key)
        { return scope.Locals.Read(key, val => val, () => scope.GetGlobal(key)); }

        /// <summary>
        /// When isGlobal is true the locals are never consulted, even if a local of that name
        /// exists. When it is false, the lookup goes local first and then global.
        /// </summary>
        public static TResult MapValue<TGlobal, TLocal, TResult>(this IDoubleScope<TGlobal, TLocal> scope, String key, Boolean isGlobal, Func<TGlobal, TResult> mapGlobal, Func<TLocal, TResult> mapLocal)
        { return isGlobal ? scope.MapGlobal(key, mapGlobal) : scope.MapLocal(key, mapGlobal, mapLocal); }
        public static TLocal GetValue<TGlobal, TLocal>(this IDoubleScope<TGlobal, TLocal> scope, String key, Boolean isGlobal, Func<TGlobal, TLocal> globalToLocal)
        { return isGlobal ? scope.GetGlobal(key, globalToLocal) : scope.GetLocal(key, globalToLocal); }
        public static T GetValue<T>(this IDoubleScope<T, T> scope, String key, Boolean isGlobal)
        { return scope.GetValue(key, isGlobal, a => a); }

        public static IDoubleScope<TGlobal, TLocal> AsDoubleScope<TGlobal, TLocal>(this IScope<TGlobal> globals)
        { return new DoubleScope<TGlobal, TLocal>(globals); }

        public static IDoubleScope<T, T> AsDoubleScope<T>(this IScope<T> scope)
        { return new DoubleScope<T, T>(scope); }

        public static IDoubleScope<TGlobal, TLocal> InnerScope<TGlobal, TLocal>(this IDoubleScope<TGlobal, TLocal> scope, Dictionary<String, TLocal> children)
        { return new InnerDoubleScope<TGlobal, TLocal>(scope, children); }
        public static IDoubleScope<TGlobal, TLocal> InnerScope<TGlobal, TLocal>(this IDoubleScope<TGlobal, TLocal> scope, IEnumerable<INamedPair<TLocal>> children)
        { return new InnerDoubleScope<TGlobal, TLocal>(scope, children); }
    }

    public static class TypeScopeHelpers
    {
        /// <summary>
        /// A local type is returned unchanged, while a global type is instantiated for the given
        /// target.
        /// </summary>
        public static MetaType GenerateInstanceFor(this IDoubleScope<IGlobalType, MetaType> scope, IVariableTerm variable, PseudoGlobalType target, LambdaEnvironment.ExtraInfoBuilder extraInfo)
        { return scope.GetValue(variable.Name, variable.IsGlobal, g => g.GenerateInstanceFor(target)); }
        public static MetaType GenerateInstance(this IDoubleScope<IGlobalType, MetaType> scope, IVariableTerm variable, LambdaEnvironment.ExtraInfoBuilder extraInfo)
        { return scope.GetValue(variable.Name, variable.IsGlobal, g => g.GenerateInstance()); }

        /// <summary>
        /// A global type is reduced with Independize, and a local type is returned as stored.
        /// </summary>
        static MetaType GetPlainType(this IDoubleScope<IGlobalType, MetaType> scope, String key, Boolean isGlobal)
        { return scope.GetValue(key, isGlobal, global => global.Independize()); }

        public static MetaType GetPlainType(this IDoubleScope<IGlobalType, MetaType> scope, IVariableTerm variable)
        { return scope.GetPlainType(variable.Name, variable.IsGlobal); }

        /// <summary>
        /// Whether to go straight to globals is decided from the name alone through
        /// CompiledVariableTerm.IsGlobalName.
        /// </summary>
        public static MetaType GetPlainType(this IDoubleScope<IGlobalType, MetaType> scope, String varName)
        { return scope.GetPlainType(varName, CompiledVariableTerm.IsGlobalName(varName)); }
    }
}
