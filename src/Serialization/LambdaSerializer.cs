/*
 * Converts core language values, lambda terms, do-block items, top elements and type versions into
 * serializable counterparts through extension methods named Serialize. Composite values are
 * handled by recursion: a term's children, a do-block item's next link and an element's members
 * are serialized before the parent object is built, and collections become arrays. Dispatch over
 * the different kinds goes through LambdaTerm.Read, ReadTop and ReadCoded or a Switch, each given
 * one lambda per kind in a fixed order.
 */
using System;
using System.Linq;
using TreeLanguage.Core;
using Utilities;

namespace TreeLanguage.Serialization
{
    public static class LambdaSerializer
    {
        /// <summary>
        /// Flattens a union into a flag plus both slots: a value gives (true, value, default of E)
        /// and an error gives (false, default of T, error), so readers must check the flag before
        /// using either slot.
        /// </summary>
        public static SerializableUnion<T, E> Serialize<T, E>(this IUnion<T, E> union)
        {
            return union.Leave<T, E, SerializableUnion<T, E>>(
                val => new SerializableUnion<T, E>(true, val, default(E)),
                err => new SerializableUnion<T, E>(false, default(T), err));
        }

        public static SerializableNamedPair<T> Serialize<T>(this INamedPair<T> pair)
        {
            return new SerializableNamedPair<T>(pair.Name, pair.Value);
        }

        /// <summary>
        /// The empty case carries Utilities.Void, which is dropped; the result is (false, default
        /// of T), so an empty maybe of int and a present 0 differ only by the flag.
        /// </summary>
        public static SerializableMaybe<T> Serialize<T>(this IMaybe<T> maybe)
        {
            return maybe.Leave<T, Utilities.Void, SerializableMaybe<T>>(
                val => new SerializableMaybe<T>(true, val),
                err => new SerializableMaybe<T>(false, default(T)));
        }

        /// <summary>
        /// The lambdas must stay in the order LambdaTerm.Read expects, one per term kind; children
        /// are serialized recursively, so the term's nesting depth is also the recursion depth
        /// here. Placeholders carry no data, and a do block keeps only its first item, the rest
        /// being reached through each item's Next.
        /// </summary>
        public static SerializableLambdaTerm Serialize(this ILambdaTerm term)
        {
            return LambdaTerm.Read<SerializableLambdaTerm>(
                term,
                str => new SerializableString(str.Value),
                num => new SerializableNumber(num.Value),
                bol => new SerializableBoolean(bol.Value),
                var => var.Serialize(),
                abs => new SerializableAbstraction(abs.ApplyToStruct, abs.Parameters.Select(p => p.Serialize()).ToArray(), abs.Body.Serialize()),
                app => new SerializableApplication(app.Function.Serialize(), app.Arguments.Select(a => a.Serialize()).ToArray()),
                arr => new SerializableArray(arr.Items.Select(i => i.Serialize()).ToArray()),
                dbt => new SerializableDoBlockTerm(dbt.FirstItem.Serialize()),
                typ => new SerializableTypeOf(typ.Argument.Serialize()),
                pla => new SerializablePlaceholer(),
                sct => new SerializableStruct(sct.Members.Select(m => m.Serialize()).ToArray()),
                cst => new SerializableCastTerm(cst.Mode, cst.Term.Serialize()));
        }

        /// <summary>
        /// Private because within this class it is reached only from the top-element serializer
        /// below; the given type is copied as is while the value is serialized as a term.
        /// </summary>
        private static SerializableAssignmentElement Serialize(this IAssignmentElement ass)
        {
            return new SerializableAssignmentElement(ass.Name, ass.Value.Serialize(), ass.GivenType);
        }
        public static SerializableParameterElement Serialize(this ParameterElement parameter)
        {
            return new SerializableParameterElement(parameter.Name.Serialize(), parameter.EvaluationMode);
        }
        public static SerializableVariable Serialize(this IVariableTerm term)
        {
            return new SerializableVariable(term.Name);
        }

        public static SerializableDoBlockItem Serialize(this IDoBlockItem item)
        {
            // Computed before the switch since every item kind, including region ends, stores the
            // serialized next link: the optional next item is serialized recursively and then
            // wrapped as a SerializableMaybe, which has a false flag and a default item at the end
            // of the chain.
            var next = item.Next.Select(t => t.Serialize()).Serialize();

            return item.Switch<SerializableDoBlockItem>(
                none => new SerializableNoneDoBlockItem(none.Bind.Serialize(), none.Term.Serialize(), next),
                single => new SerializableSingleDoBlockItem(single.Bind.Serialize(), single.Term.Serialize(), single.Parameter.Serialize(), next),
                many => new SerializableManyDoBlockItem(many.Bind.Serialize(), many.Term.Serialize(), many.Parameters.Select(p => p.Serialize()).ToArray(), next),
                rs => new SerializableRegionStartDoBlockItem(rs.Data, next),
                re => new SerializableRegionEndDoBlockItem(next));
        }
        /// <summary>
        /// An assignment reuses the private assignment serializer; a class keeps its optional
        /// default as a SerializableMaybe and its constraints and members as arrays.
        /// </summary>
        public static SerializableTopElement Serialize(this ICodedTopElement topElement)
        {
            return LambdaTerm.ReadTop<SerializableTopElement>(
                topElement,
                ass => ass.Serialize(),
                cls => new SerializableClass(cls.Name, cls.TypeVariable, cls.Constraints.ToArray(), cls.Default.Select(tv => tv.Serialize()).Serialize(), cls.Members.Select(m => m.Serialize()).ToArray()),
                typ => new SerializableType(typ.TypeName, typ.EquivalenceType, typ.Assignments.Select(ass => ass.Serialize()).ToArray()),
                imp => new SerializableImplementation(imp.ClassName, imp.TypeVersion.Serialize(), imp.Assignments.Select(ass => ass.Serialize()).ToArray()));
        }
        public static SerializableStructMember Serialize(this IStructMember member)
        {
            return new SerializableStructMember(member.Parameter.Serialize(), member.Value.Serialize());
        }
        public static ISerializableCodedElement Serialize(this ICodedElement element)
        {
            // Routes each kind of coded element to its own serializer; the parameter case builds
            // the SerializableParameterElement directly with the same fields that
            // Serialize(ParameterElement) uses.
            return LambdaTerm.ReadCoded<ISerializableCodedElement>(
                element,
                top => top.Serialize(),
                trm => trm.Serialize(),
                dbi => dbi.Serialize(),
                par => new SerializableParameterElement(par.Name.Serialize(), par.EvaluationMode),
                stm => stm.Serialize());
        }
        public static SerializableTypeVersion Serialize(this Core.TypeVersion typeVersion)
        {
            return new SerializableTypeVersion(typeVersion.Name, typeVersion.Sizes.ToArray());
        }
        /// <summary>
        /// Three nesting levels become a jagged array, so constraints [[{a,b}],[{c}]] become
        /// [[[a,b]],[[c]]].
        /// </summary>
        public static SerializableConstrainedTypeVersion Serialize(this Core.ConstrainedTypeVersion typeVersion)
        {
            return new SerializableConstrainedTypeVersion(typeVersion.Name,
                    typeVersion.Constraints.Select(list => list.Select(set => set.ToArray()).ToArray()).ToArray());
        }
    }
}
