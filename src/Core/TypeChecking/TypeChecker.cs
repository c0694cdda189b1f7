/*
 * Infers types for lambda terms by branching on each term kind, creating fresh type variables and
 * unifying them through MetaType.SafeIntersect. A Substitutions value is threaded from each step
 * to the next. Every successful branch ends in the Complete delegate chosen at construction, which
 * can also record the term's type and scope in an extra-info builder. The static entry points
 * build a new TypeChecker per call: GetTermType resolves the collected constraints through
 * MetaType.WithConstraints, while the NoConstraints variants leave them in a list the caller
 * supplies. Set-mode casts queue deferred checks, and Matchness scores how closely two types
 * agree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
  public class TypeChecker
  {
    /// <summary>
    /// Final step of every successful term case: it takes the substitutions, the inferred type, the
    /// term and its scope, and wraps the first two in a successful TypeCheckResult.
    /// </summary>
    private readonly Func<Substitutions, MetaType, ILambdaTerm, IDoubleScope<IGlobalType, MetaType>, IErrorMonad<TypeCheckResult>> Complete;
    private readonly IGlobalType Parent;
    private readonly LambdaEnvironment.ExtraInfoBuilder ExtraInfo;
    /// <summary>
    /// Null when no cast info was supplied, which makes every cast term fail with "Cast is not
    /// allowed here."
    /// </summary>
    private readonly CompiledCastInfo CastInfo;

    public TypeChecker(
      IGlobalType parent,
      LambdaEnvironment.ExtraInfoBuilder extraInfo,
      IMaybe<CastInfo> castInfo)
    {
      Parent = parent;
      ExtraInfo = extraInfo;
      CastInfo = castInfo
        .Select(ci => CompiledCastInfo.FromEquivalenceType(ci.EquivalenceType, extraInfo, ci.AdditionalChecks))
        .ElseNull();
      // Without an extra-info builder nothing is recorded; otherwise each completed term's
      // LambdaTermInfo (parent, term, type, scope) is stored under that term in TermInfos.
      if (extraInfo is null)
      {
        Complete = (subs, result, _, context) => ErrorMonad.Unit(new TypeCheckResult(subs, result));
      }
      else
      {
        Complete = (subs, result, term, context) =>
        {
          extraInfo.TermInfos[term] = new LambdaEnvironment.LambdaTermInfo(Parent, term, result, context);
          return ErrorMonad.Unit(new TypeCheckResult(subs, result));
        };
      }
    }

    /// <summary>
    /// Term.Read picks one branch per term kind, and failures short-circuit through Bind. The
    /// constraints list is passed unchanged into every SafeIntersect and recursive call, so all
    /// branches add to the same list.
    /// </summary>
    private IErrorMonad<TypeCheckResult> GetTermType(
      Substitutions substitutions,
      ILambdaTerm term,
      IDoubleScope<IGlobalType, MetaType> context,
      Func<IDoubleScope<IGlobalType, MetaType>, IVariableTerm, MetaType> generateInstance,
      List<Tuple<string, MetaType>> constraints)
    {
      return term.Read(
        str => Complete(substitutions, StaticEnvironment.BuiltInType(BuiltInTypes.STRING), str, context),
        num => Complete(substitutions, StaticEnvironment.BuiltInType(BuiltInTypes.NUM), num, context),
        bol => Complete(substitutions, StaticEnvironment.BuiltInType(BuiltInTypes.BOOL), bol, context),
        var =>
        {
          // A fresh variable is intersected with whatever generateInstance yields for this
          // variable in the current scope, and that fresh variable becomes the term's type.
          var result = new TypeVariable();
          var inferred = generateInstance(context, var);
          return MetaType.SafeIntersect(substitutions, result, inferred, ExtraInfo, constraints)
            .Bind(subs => Complete(subs, result, term, context));
        },
        abs =>
        {
          // Each parameter gets its own fresh type variable; a parameter without a name adds
          // nothing to the body scope but still takes a slot in the function type.
          var argsInfo = abs.Parameters
            .SelectEager(param => new { Parameter = param, MemberType = new TypeVariable() })
            .ToList();
          var bodyContext = context.InnerScope(argsInfo
            .SelectMany(info => info.Parameter.Name.Select(name => NamedPair.Create(name, (MetaType)info.MemberType)).AsEnumerable())
            .ToDictionary());
          return GetTermType(substitutions, abs.Body, bodyContext, generateInstance, constraints)
            .Bind(tcr =>
            {
              // For a ChildAbstractionTerm, the function type's origin is its DoBlockItem rather
              // than the abstraction itself.
              var origin = abs.WhenAs<ChildAbstractionTerm>().Select(child => (ICompositeOriginElement)child.DoBlockItem).Else((ICompositeOriginElement)abs);
              var result = CompositeType.Function(argsInfo.Select(a => a.MemberType), tcr.Type, origin);
              // With ApplyToStruct set, the plain function type is rebuilt as a function whose
              // argument is a composite of the built-in STRUCT type and member 1 of the plain
              // type, and whose result is member 2. Both members are resolved with the body's
              // substitutions.
              var final = abs.ApplyToStruct
                ? CompositeType.Function(
                  new CompositeType(
                    Countable.Units(StaticEnvironment.BuiltInType(BuiltInTypes.STRUCT), result.Members[1].Val(tcr.Substitutions)),
                    ExplicitOrigin.Struct("ApplyToStruct1").AlsoDo(structOrigin => ExtraInfoHelper.AddToExtraInfo(ExtraInfo, structOrigin))),
                  result.Members[2].Val(tcr.Substitutions),
                  "ApplyToStruct2")
                : result;
              return Complete(tcr.Substitutions, final, term, context);
            });
        },
        app =>
        {
          // The function is typed first, then the arguments left to right, each one starting from
          // the substitutions the previous step left, so the first failing argument's error is
          // returned.
          return GetTermType(substitutions, app.Function, context, generateInstance, constraints)
            .Bind(tcr =>
            {
              var funcType = tcr.Type;
              var result = new TypeVariable();
              // Get type of arguments and add substitutions for these to tcr.
              var argTypes = new List<MetaType>();
              foreach (var argTerm in app.Arguments)
              {
                var tryArgType = GetTermType(tcr.Substitutions, argTerm, context, generateInstance, constraints);
                if (!tryArgType.HasValue)
                {
                  return tryArgType;
                }
                tcr = tryArgType.Value;
                argTypes.Add(tcr.Type);
              }
              // An expected function type is built from the argument types and a fresh result
              // variable and then intersected with the actual function type. For example, applying
              // f to a string and a number builds Function([STRING, NUM], r), and r becomes the
              // application's type.
              var composite = CompositeType.Function(argTypes, result, app);
              return MetaType.SafeIntersect(tcr.Substitutions, funcType, composite, ExtraInfo, constraints)
                .Bind(subs => Complete(subs, result, app, context));
            });
        },
        arr =>
        {
          // All items are unified with one shared item variable, so an empty array is typed as an
          // array of an unconstrained variable.
          var itemType = new TypeVariable();
          foreach (var itm in arr.Items)
          {
            var inferred = GetTermType(substitutions, itm, context, generateInstance, constraints);
            if (!inferred.HasValue)
            {
              return inferred;
            }
            var itemResult = inferred.Value;
            var itemIntersection = MetaType.SafeIntersect(itemResult.Substitutions, itemType, itemResult.Type, ExtraInfo, constraints);
            if (!itemIntersection.HasValue)
            {
              // The error is rewrapped because the intersection's value type differs from
              // TypeCheckResult.
              return ErrorMonad.Error<TypeCheckResult>(itemIntersection.Error);
            }
            // Each later item is inferred from the substitutions produced by the previous item's
            // intersection.
            substitutions = itemIntersection.Value;
          }
          var type = CompositeType.Array(itemType, ExplicitOrigin.Array("Array"));
          return Complete(substitutions, type, term, context);
        },
        dob =>
        {
          // The first desugaring, with true, runs only so that its exceptions become errors, and
          // its result is discarded. The term is then desugared with false and typed, but the
          // result is recorded under the do block itself.
          return ErrorMonad.Try(() => LambdaTerm.Desugar(dob, true)).Bind(_ =>
          {
            return GetTermType(substitutions, LambdaTerm.Desugar(dob, false), context, generateInstance, constraints)
                      .Bind(tcr => Complete(tcr.Substitutions, tcr.Type, dob, context));
          });
        },
        typ =>
        {
          // The argument's type is unified with a fresh variable, while the term as a whole has
          // the built-in TYPE type.
          var type = new TypeVariable();
          return GetTermType(substitutions, typ.Argument, context, generateInstance, constraints)
            .Bind(tcr => MetaType.SafeIntersect(tcr.Substitutions, type, tcr.Type, ExtraInfo, constraints))
            .Bind(subs => Complete(subs, StaticEnvironment.BuiltInType(BuiltInTypes.TYPE), typ, context));
        },
        pla => Complete(substitutions, new TypeVariable(), term, context),
        str =>
        {
          var memberTypes = new List<MetaType>();
          // Member names are checked for repeats before any member is inferred, so a duplicate
          // fails without any change to the substitutions.
          var duplicateMemberTest = str.Members.SelectLazy(m => m.Parameter.Name).Purge();
          if (!duplicateMemberTest.AreDistinct())
          {
            return ErrorMonad.Error<TypeCheckResult>(new TypeCheckingException("Duplicate struct member name."));
          }
          // Members are inferred in declaration order with threaded substitutions, and memberTypes
          // keeps that same order for the struct type.
          foreach (var member in str.Members)
          {
            var memberValue = member.Value;
            var inferred = GetTermType(substitutions, memberValue, context, generateInstance, constraints);
            if (!inferred.TryGetValue(out var memberResult))
            {
              return inferred;
            }
            substitutions = memberResult.Substitutions;
            memberTypes.Add(memberResult.Type);
          }
          var type = CompositeType.Struct(memberTypes, str);
          return Complete(substitutions, type, str, context);
        },
        cst =>
        {
          if(CastInfo is null)
          {
            return ErrorMonad.Error<TypeCheckResult>(new TypeCheckingException("Cast is not allowed here."));
          }
          // The cast mode's expected type is intersected with Function(source type, fresh result),
          // so the result variable takes the cast's output type.
          var functionTermType = CastInfo.TypeOf(cst.Mode).ContainedType;
          var result = new TypeVariable();
          return GetTermType(substitutions, cst.Term, context, generateInstance, constraints)
            .Bind(tcr =>
            {
              var functionType = CompositeType.Function(tcr.Type, result, "Caster");
              return MetaType.SafeIntersect(tcr.Substitutions, functionTermType, functionType, ExtraInfo, constraints)
                .Bind(subs =>
                {
                  // Only Set-mode casts queue a deferred check, and only when the cast info
                  // carries a check list. The check captures the current scope and runs later with
                  // whatever substitutions it is given.
                  if(cst.Mode == CastMode.Set && CastInfo.AdditionalChecks != null)
                  {
                    CastInfo.AdditionalChecks.Add(CreateAdditionalCheck(context));
                  }
                  return Complete(subs, result, cst, context);
                });
            });
        });
    }

    /// <summary>
    /// The returned check visits each right-only variable of the cast info, resolved under the
    /// given substitutions, and fails on the first one that is no longer a plain variable, has a
    /// different constraint set, or appears in the type of a local variable. If none fails, it
    /// returns a void success.
    /// </summary>
    private Func<Substitutions, IErrorMonad> CreateAdditionalCheck(IDoubleScope<IGlobalType, MetaType> context)
    {
      return subs =>
      {
        // Each local variable's name is paired with the type variables inside its resolved type,
        // to be searched below.
        var locals = context.Locals.Select(pair => new { Name = pair.Name, Variables = pair.Value.InnerTypeVariables(subs) }).ToCountable();
        foreach (var rightVar in CastInfo.RightOnlyVariables.Select(var => new { Original = var, Clone = var.Val(subs) }).ToCountable())
        {
          // The readable name is looked up lazily, only when an error message needs it, with a
          // fallback when the variable has no recorded name.
          var typeVarName = Value.Lazy(() => CastInfo.TypeVarNames.MaybeRight(rightVar.Original).Else("AUTO_GENERATED"));
          if (rightVar.Clone.TypeKind != TypeKind.Variable)
          {
            return ErrorMonad.Error(new TypeCheckingException($"Type variable '{typeVarName.Value}' must be polymorphic but has type '{rightVar.Clone}'."));
          }
          var typeVar = (TypeVariable)rightVar.Clone;
          // A constraint the clone has beyond the original is reported as needing an explicit
          // constraint. If the clone has none beyond the original, the original had more, and that
          // is thrown rather than returned as an error.
          if (!rightVar.Original.Constraints.SetEquals(typeVar.Constraints))
          {
            var explicitConstraint = typeVar.Constraints.FirstOrDefault(cons => !rightVar.Original.Constraints.Contains(cons));
            if (explicitConstraint is null)
            {
              throw new System.Exception("Original polymorphic type variable has more constraints than clone in type definition.");
            }
            return ErrorMonad.Error(new TypeCheckingException($"Type variable '{typeVarName.Value}' needs explicit constraint '{explicitConstraint}' in !type."));
          }
          if (locals.Any(item => item.Variables.Contains(typeVar)))
          {
            var localName = locals.First(item => item.Variables.Contains(typeVar)).Name;
            return ErrorMonad.Error(new TypeCheckingException($"Type variable '{typeVarName.Value}' must be polymorphic but is bound to the type of variable '{localName}' in the local context."));
          }
        }
        return ErrorMonad.VoidValue();
      };
    }

    /// <summary>
    /// Runs a type check on the global term being edited, resolving its type constraints.
    /// </summary>
    /// <param name="term">A term from a global term being edited.</param>
    private IErrorMonad<TypeCheckResult> GetTermTypeAndResolveConstraints(
      ITypeEnvironment typeEnvironment,
      Substitutions substitutions,
      ILambdaTerm term,
      IDoubleScope<IGlobalType, MetaType> context,
      Func<IDoubleScope<IGlobalType, MetaType>, IVariableTerm, MetaType> generateInstance)
    {
      // WithConstraints hands inference a fresh constraints list and resolves it against the type
      // environment afterwards.
      return MetaType.WithConstraints(typeEnvironment, constraints => GetTermType(substitutions, term, context, generateInstance, constraints));
    }

    // The following are interface functions:

    public static IErrorMonad<TypeCheckResult> SafeReplace(
      ITypeEnvironment typeEnvironment,
      LambdaEnvironment.LambdaTermInfo oldTermInfo,
      ILambdaTerm newTerm,
      LambdaEnvironment.ExtraInfoBuilder extraInfo,
      IMaybe<CastInfo> castInfo)
    {
      // The new term is typed in the old term's scope under its parent global, then intersected
      // with the old term's type with constraints resolved. The replacement must therefore be
      // compatible, yet the result reports the new term's type.
      return GetTermType(oldTermInfo.Parent, newTerm, typeEnvironment, oldTermInfo.Context, extraInfo, castInfo)
        .Bind(tcr => MetaType.IntersectAndResolveConstraints(tcr.Substitutions, typeEnvironment, oldTermInfo.Type, tcr.Type, extraInfo)
          .Select(subs => new TypeCheckResult(subs, tcr.Type)));
    }

    public static IErrorMonad<TypeCheckResult> GetTermType(
      IGlobalType global,
      ILambdaTerm term,
      ITypeEnvironment typeEnvironment,
      IDoubleScope<IGlobalType, MetaType> context,
      LambdaEnvironment.ExtraInfoBuilder extraInfo,
      IMaybe<CastInfo> castInfo)
    {
      // Inference starts from the global's own substitutions.
      return new TypeChecker(global, extraInfo, castInfo)
        .GetTermTypeAndResolveConstraints(typeEnvironment, global.Substitutions, term, context, 
        (scope, var) => scope.GenerateInstance(var, extraInfo));
    }

    public static IErrorMonad<TypeCheckResult> GetTermTypeNoConstraints(
      PseudoGlobalType global,
      ILambdaTerm term,
      List<Tuple<string, MetaType>> constraints,
      IDoubleScope<IGlobalType, MetaType> context,
      LambdaEnvironment.ExtraInfoBuilder extraInfo,
      IMaybe<CastInfo> castInfo)
    {
      // Collected constraints stay in the caller's list unresolved, and variables are instantiated
      // relative to the pseudo global.
      return new TypeChecker(global, extraInfo, castInfo)
        .GetTermType(global.Substitutions, term, context, 
        (scope, var) => scope.GenerateInstanceFor(var, global, extraInfo), constraints);
    }

    public static IErrorMonad<TypeCheckResult> GetTermTypeNoConstraints(
      PseudoGlobalType global,
      ILambdaTerm term,
      MetaType givenType,
      List<Tuple<string, MetaType>> constraints,
      IDoubleScope<IGlobalType, MetaType> context,
      LambdaEnvironment.ExtraInfoBuilder extraInfo,
      IMaybe<CastInfo> castInfo)
    {
      Utilities.Diagnostics.Debugging.AssertAreNotNull(global, term, givenType, constraints);
      // After inference the term's type must also intersect with givenType; the inferred type, not
      // givenType, is returned with the new substitutions.
      return GetTermTypeNoConstraints(global, term, constraints, context, extraInfo, castInfo)
        .Bind(tcr => MetaType.SafeIntersect(tcr.Substitutions, tcr.Type, givenType, extraInfo, constraints)
          .Select(subs => new TypeCheckResult(subs, tcr.Type)));
    }

    /// <summary>
    /// Scores agreement from 0 to 1 after resolving both types. A left-hand variable scores 0
    /// whatever the right side is, and two named types score 1 only when their names are equal.
    /// </summary>
    public static float Matchness(Substitutions substitutions, MetaType a, MetaType b)
    {
      var left = a.Val(substitutions);
      var right = b.Val(substitutions);
      switch (left.TypeKind)
      {
        case TypeKind.Variable:
          return 0.0f;
        case TypeKind.Named:
          return (right.TypeKind == TypeKind.Named && ((NamedType)left).Name == ((NamedType)right).Name) ? 1.0f : 0.0f;
        case TypeKind.Composite:
          {
            var cleft = (CompositeType)left;
            if (right.TypeKind == TypeKind.Composite)
            {
              var cright = (CompositeType)right;
              if (cleft.Members.Count == cright.Members.Count)
              {
                // Composites with equal member counts average the members' recursive scores. For
                // example, three members scoring 1, 1 and 0 give 2/3, about 0.67.
                return Countable.ZipAndCache(cleft.Members, cright.Members, (l, r) => Matchness(substitutions, l, r)).Sum() / cleft.Members.Count;
              }
            }
            return 0.0f;
          }
        default:
          // Any type kind other than variable, named or composite throws.
          throw new Exception($"Unknown type kind: '{left.TypeKind}'.");
      }
    }
  }

  /// <summary>
  /// Holds a term together with a placeholder term as two read-only fields set once by the
  /// constructor.
  /// </summary>
  public class SurroundInfo
  {
    public readonly ILambdaTerm Term;
    public readonly IPlaceholderTerm Placeholder;

    public SurroundInfo(ILambdaTerm term, IPlaceholderTerm placeholder)
    {
      Term = term;
      Placeholder = placeholder;
    }
  }
}
