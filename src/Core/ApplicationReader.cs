/*
 * Sorts an application term into one of a fixed set of built-in operators by its function
 * variable's name and argument count, then calls one handler per operator. When nothing matches,
 * it falls back to a generic named-application handler or an invocation handler.
 * DefaultApplicationReader turns every handler into an assignable delegate property and wraps the
 * result in IMaybe. QuickRead builds one of those readers, lets the caller assign the delegates it
 * needs, and then reads a single term. ApplicationLabelApplicationReader maps each case to a fixed
 * display string instead.
 */
using System;
using Utilities;

namespace TreeLanguage.Core
{
    /// <summary>
    /// Base visitor over the shapes of an application term; subclasses supply one handler per case,
    /// and Read picks which one runs. Operands reach the handlers already split out as struct,
    /// array or lambda terms.
    /// </summary>
    public abstract class ApplicationReader<T>
    {
        public abstract T IsExtract(IStructTerm str);
        public abstract T IsReturn(ILambdaTerm lambdaTerm);
        public abstract T IsNot(ILambdaTerm lambdaTerm);
        public abstract T IsSum(IArrayTerm array);
        public abstract T IsProduct(IArrayTerm array);
        public abstract T IsDisjunction(IArrayTerm array);
        public abstract T IsConjunction(IArrayTerm array);
        public abstract T IsSubtract(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsDivide(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsModulus(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsLessThan(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsLessThanOrEqualTo(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsGreaterThan(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsGreaterThanOrEqualTo(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsEqual(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsNotEqual(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2);
        public abstract T IsIf(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2, ILambdaTerm lambdaTerm3);
        public abstract T IsApplication(IVariableTerm var);
        public abstract T IsInvocation();

        public T Read(IApplicationTerm app)
        {
            // The `{}` pattern only matches a non-null result, so a function that is not an
            // IVariableTerm skips all three arity cases.
            switch (app.Function as IVariableTerm)
            {
                case {} variable when app.Arguments.Count == 1:
                    switch (variable.Name)
                    {
                        // Both "@Core.Unit" cases share a label, so their order matters. A single
                        // struct argument is taken as an extract, and any other single argument
                        // reaches the unguarded return case below. Swapping the two lines would
                        // make IsExtract unreachable.
                        case "@Core.Unit" when app.Arguments[0] is IStructTerm str: return IsExtract(str);
                        case "@Core.Unit": return IsReturn(app.Arguments[0]);
                        case "@Core.Not": return IsNot(app.Arguments[0]);
                        // The four list operators require their one argument to be an array
                        // literal. Without one, no case in this inner switch matches and control
                        // leaves through the break below.
                        case "@List.Sum" when app.Arguments[0] is IArrayTerm array: return IsSum(array);
                        case "@List.Product" when app.Arguments[0] is IArrayTerm array: return IsProduct(array);
                        case "@List.Disjunction" when app.Arguments[0] is IArrayTerm array: return IsDisjunction(array);
                        case "@List.Conjunction" when app.Arguments[0] is IArrayTerm array: return IsConjunction(array);
                    }
                    // Breaking, rather than returning, hands unmatched one-argument names to the
                    // fallback switch after the arity cases.
                    break;
                case {} variable when app.Arguments.Count == 2:
                    switch (variable.Name)
                    {
                        // Two-argument operators pass both operands in source order, so the first
                        // argument is the left-hand side of a subtraction, division, modulus or
                        // comparison.
                        case "@Core.Subtract": return IsSubtract(app.Arguments[0], app.Arguments[1]);
                        case "@Core.Divide": return IsDivide(app.Arguments[0], app.Arguments[1]);
                        case "@Core.Modulus": return IsModulus(app.Arguments[0], app.Arguments[1]);
                        case "@Core.LessThan": return IsLessThan(app.Arguments[0], app.Arguments[1]);
                        case "@Core.LessThanOrEqualTo": return IsLessThanOrEqualTo(app.Arguments[0], app.Arguments[1]);
                        case "@Core.GreaterThan": return IsGreaterThan(app.Arguments[0], app.Arguments[1]);
                        case "@Core.GreaterThanOrEqualTo": return IsGreaterThanOrEqualTo(app.Arguments[0], app.Arguments[1]);
                        case "@Core.Equal": return IsEqual(app.Arguments[0], app.Arguments[1]);
                        case "@Core.NotEqual": return IsNotEqual(app.Arguments[0], app.Arguments[1]);
                    }
                    break;
                case {} variable when app.Arguments.Count == 3:
                    switch (variable.Name)
                    {
                        // The conditional is only recognised with exactly three arguments, passed
                        // in order as condition, true branch and false branch.
                        case "@.If": return IsIf(app.Arguments[0], app.Arguments[1], app.Arguments[2]);
                    }
                    break;
            }

            // The fallback repeats the cast: any named function that did not match above is a
            // plain application of that variable. A function that is not a variable term at all is
            // an invocation.
            switch (app.Function as IVariableTerm)
            {
                case {} variable: return IsApplication(variable);
                default: return IsInvocation();
            }
        }
    }

    /// <summary>
    /// Reader whose handlers are supplied as optional delegates, one property per case of the base
    /// class. A caller assigns only the properties for the cases it wants to recognise, and every
    /// handler returns an IMaybe&lt;T&gt;.
    /// </summary>
    public class DefaultApplicationReader<T> : ApplicationReader<IMaybe<T>>
    {
        /// <summary>
        /// Each property is nullable and starts unset. Which delegate runs is decided by the base
        /// Read, not by the order in which properties are assigned.
        /// </summary>
        public Func<IStructTerm, T>? Extract { get; set; }
        public Func<ILambdaTerm, T>? Return { get; set; }
        public Func<ILambdaTerm, T>? Not { get; set; }
        public Func<IArrayTerm, T>? Sum { get; set; }
        public Func<IArrayTerm, T>? Product { get; set; }
        public Func<IArrayTerm, T>? Disjunction { get; set; }
        public Func<IArrayTerm, T>? Conjunction { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? Subtract { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? Divide { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? Modulus { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? LessThan { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? LessThanOrEqualTo { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? GreaterThan { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? GreaterThanOrEqualTo { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? Equal { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, T>? NotEqual { get; set; }
        public Func<ILambdaTerm, ILambdaTerm, ILambdaTerm, T>? If { get; set; }
        public Func<IVariableTerm, T>? Application { get; set; }
        public Func<T>? Invocation { get; set; }

        /// <summary>
        /// Every handler follows the same pattern. It hands its delegate to Maybe.WhenNotNull and
        /// maps it with Select onto the operands Read extracted, so the delegate itself only ever
        /// sees the typed operands.
        /// </summary>
        public override IMaybe<T> IsExtract(IStructTerm str)
        {
            return Maybe.WhenNotNull(Extract).Select(f => f(str));
        }

        public override IMaybe<T> IsReturn(ILambdaTerm lambdaTerm)
        {
             return Maybe.WhenNotNull(Return).Select(f => f(lambdaTerm));
        }

        public override IMaybe<T> IsNot(ILambdaTerm lambdaTerm)
        {
             return Maybe.WhenNotNull(Not).Select(f => f(lambdaTerm));
        }

        public override IMaybe<T> IsSum(IArrayTerm array)
        {
             return Maybe.WhenNotNull(Sum).Select(f => f(array));
        }

        public override IMaybe<T> IsProduct(IArrayTerm array)
        {
             return Maybe.WhenNotNull(Product).Select(f => f(array));
        }

        public override IMaybe<T> IsDisjunction(IArrayTerm array)
        {
             return Maybe.WhenNotNull(Disjunction).Select(f => f(array));
        }

        public override IMaybe<T> IsConjunction(IArrayTerm array)
        {
             return Maybe.WhenNotNull(Conjunction).Select(f => f(array));
        }

        public override IMaybe<T> IsSubtract(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
             return Maybe.WhenNotNull(Subtract).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsDivide(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
             return Maybe.WhenNotNull(Divide).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsModulus(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return Maybe.WhenNotNull(Modulus).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsLessThan(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return Maybe.WhenNotNull(LessThan).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsLessThanOrEqualTo(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
             return Maybe.WhenNotNull(LessThanOrEqualTo).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsGreaterThan(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
             return Maybe.WhenNotNull(GreaterThan).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsGreaterThanOrEqualTo(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
             return Maybe.WhenNotNull(GreaterThanOrEqualTo).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsEqual(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
             return Maybe.WhenNotNull(Equal).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsNotEqual(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
             return Maybe.WhenNotNull(NotEqual).Select(f => f(lambdaTerm1, lambdaTerm2));
        }

        public override IMaybe<T> IsIf(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2, ILambdaTerm lambdaTerm3)
        {
             return Maybe.WhenNotNull(If).Select(f => f(lambdaTerm1, lambdaTerm2, lambdaTerm3));
        }

        /// <summary>
        /// Receives the function variable of an unrecognised application, not its arguments. A
        /// delegate here cannot inspect the operands.
        /// </summary>
        public override IMaybe<T> IsApplication(IVariableTerm var)
        {
             return Maybe.WhenNotNull(Application).Select(f => f(var));
        }

        /// <summary>
        /// Takes no operands, because Read only reaches this case when the function is not a
        /// variable term.
        /// </summary>
        public override IMaybe<T> IsInvocation()
        {
             return Maybe.WhenNotNull(Invocation).Select(f => f());
        }
    }

    /// <summary>
    /// Extension helpers that build a one-off DefaultApplicationReader for a single question about
    /// a term.
    /// </summary>
    public static class ApplicationReader
    {
        /// <summary>
        /// The order is fixed: a fresh reader is created, the caller's setReader assigns delegates,
        /// and only then does Read run. Delegates set in one call therefore never carry over into
        /// another.
        /// </summary>
        public static IMaybe<T> QuickRead<T>(this IApplicationTerm app, Action<DefaultApplicationReader<T>> setReader)
        {
            var reader = new DefaultApplicationReader<T>();
            setReader(reader);
            return reader.Read(app);
        }

        public static IMaybe<IStructTerm> ReadExtract(this IApplicationTerm app)
        {
            return app.QuickRead<IStructTerm>(reader =>
            {
                reader.Extract = str => str;
            });
        }

        public static IMaybe<(ILambdaTerm, ILambdaTerm)> ReadSubtract(this IApplicationTerm app)
        {
            return app.QuickRead<(ILambdaTerm, ILambdaTerm)>(reader =>
            {
                reader.Subtract = (t1, t2) => (t1, t2);
            });
        }
    }

    /// <summary>
    /// Label reader that returns a display string for every case directly, without IMaybe. Each
    /// built-in operator gets a fixed word or symbol, while named applications use the variable's
    /// own label.
    /// </summary>
    public class ApplicationLabelApplicationReader : ApplicationReader<string>
    {
        readonly IApplicationTerm Term;

        public ApplicationLabelApplicationReader(IApplicationTerm term)
        {
            Term = term;
        }

        /// <summary>
        /// Unrecognised named applications, including built-in names with the wrong arity or
        /// operand type, are labelled with the variable's Label rather than an operator symbol.
        /// </summary>
        public override string IsApplication(IVariableTerm var)
        {
            return var.Label;
        }

        public override string IsConjunction(IArrayTerm array)
        {
            return "and";
        }

        public override string IsDisjunction(IArrayTerm array)
        {
            return "or";
        }

        public override string IsDivide(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return "/";
        }

        public override string IsEqual(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return "=";
        }

        public override string IsExtract(IStructTerm str)
        {
            return "extract";
        }

        public override string IsGreaterThan(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return ">";
        }

        public override string IsGreaterThanOrEqualTo(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return ">=";
        }

        public override string IsIf(ILambdaTerm cond, ILambdaTerm ifTrue, ILambdaTerm ifFalse)
        {
            return "if";
        }

        /// <summary>
        /// Used when the applied function is not a variable term, so there is no name to show.
        /// </summary>
        public override string IsInvocation()
        {
            return "invoke";
        }

        public override string IsLessThan(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return "<";
        }

        public override string IsLessThanOrEqualTo(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return "<=";
        }

        public override string IsModulus(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return "%";
        }

        public override string IsNot(ILambdaTerm lambdaTerm)
        {
            return "not";
        }

        /// <summary>
        /// Inequality is rendered as "&lt;&gt;" rather than "!=", while equality is a single "=".
        /// </summary>
        public override string IsNotEqual(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return "<>";
        }

        /// <summary>
        /// List operators are labelled by their binary symbol: the product of an array shows as "*"
        /// and the sum as "+", whatever the array's length.
        /// </summary>
        public override string IsProduct(IArrayTerm array)
        {
            return "*";
        }

        public override string IsReturn(ILambdaTerm lambdaTerm)
        {
            return "return";
        }

        public override string IsSubtract(ILambdaTerm lambdaTerm1, ILambdaTerm lambdaTerm2)
        {
            return "-";
        }

        public override string IsSum(IArrayTerm array)
        {
            return "+";
        }
    }
}
