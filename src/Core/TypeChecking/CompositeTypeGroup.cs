using System;
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Core.LambdaEnvironment;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    /// <summary>
    /// A group of composite origins.
    /// </summary>
    public class CompositeTypeGroup
    {
        /// <summary>
        /// The list of composite origins.
        /// </summary>
        public readonly ICountable<ICompositeOriginElement> Elements;

        /// <summary>
        /// Creates a group with the specified origins.
        /// </summary>
        public CompositeTypeGroup(IEnumerable<ICompositeOriginElement> elements)
        {
            // Materialised once, so later calls always see the same origins, in the same order,
            // even if the source sequence changes.
            Elements = elements.ToCountable();
        }

        /// <summary>
        /// Sorts this list such that all the items where isFirst is true are first.
        /// 
        /// Useful for turning an explicit origin at the top of the list.
        /// </summary>
        public ICountable<T> BooleanSort<T>(IEnumerable<T> list, Func<T, bool> isFirst)
        {
            //Split the list.
            var firstList = new List<T>();
            // Relative order inside each half is preserved, so this is a stable partition. For
            // example, with e1 explicit and e0 not, [e0, e1, e2] becomes [e1, e0, e2].
            var secondList = new List<T>();
            foreach (var item in list)
            {
                if (isFirst(item)) firstList.Add(item);
                else secondList.Add(item);
            }

            //Return both lists combined.
            return firstList.AsCountable().LazyConcat(secondList.AsCountable());
        }

        /// <summary>
        /// Gets the maximal list of attribute groups that can be accessed shared between these origins.
        ///
        /// Just means take the first n attribute groups in each attribute list and combine them.
        /// Lists shorter than n can't be accessed.
        ///
        /// The optional prioritizeExplicit option makes the names prefer to use the names of explicit origins.
        /// </summary>
        public IMaybe<IEnumerable<GroupedAttributeSet>> GetAttributeGroups(bool prioritizeExplicit)
        {
            //Optionally sort the list to prioritize explicit origins.
            var origins = prioritizeExplicit ? BooleanSort(Elements, e => e is ExplicitOrigin) : Elements;

            // With no origins there is nothing to name, and GetRawNames falls back to the
            // generated names.
            if (origins.Count > 0)
            {
                // The first origin's attribute count sets how many groups there are. ZipAndCache
                // is expected to stop at the shorter list, so a shorter origin list reduces what
                // can be accessed.
                var attributeCount = origins[0].Attributes.Count;

                // One empty list is started per attribute position. Consing adds each origin in
                // turn, so the last origin in the aggregation ends up at the head of each list.
                var initial = Countable.Range(0, attributeCount).SelectLazy(i => LinkedList.Empty<AttributeSet>());

                return Maybe.Just(
                    origins.Aggregate(initial,
                        (countable, element) => countable.ZipAndCache(element.Attributes, (linkedList, attrSet) => LinkedList.Cons(attrSet, linkedList))).SelectLazy(AttributeSet.GroupAttributes));
            }

            return Maybe.Nothing<IEnumerable<GroupedAttributeSet>>();
        }

        /// <summary>
        /// Gets the raw names of each parameter, giving a default lambda parameter name if there's no available name.
        /// </summary>
        public ICountable<string> GetRawNames(int paramCount)
        {
            // Names come from the attribute groups when any origins exist. Only with no origins
            // are they generated as param1 to paramN, for example paramCount 2 gives "param1" and
            // "param2".
            return GetAttributeGroups(true).Select(groups => groups.Select(group => group.GetFirstName()).ToCountable())
                .Else(
                    () =>
                        Countable.Range(0, paramCount).SelectLazy(i => string.Format("{0}{1}", "param", i+1)));
        }

        /// <summary>
        /// Gets the names to use for each parameter given a naming convention.
        /// 
        /// The optional prioritizeExplicit option makes the names prefer to use the names of explicit origins
        /// and the optional namesInScope makes sure the names don't conflict with existing names.
        /// </summary>
        public ICountable<string> GetDistinctNames(int paramCount, NameFixing nameFixing, IEnumerable<string> namesInScope = null)
        {
            return ParameterElement.MakeDistinctNames(GetRawNames(paramCount), nameFixing, namesInScope);
        }

        /// <summary>
        /// Returns true if all origins are editable and tied to the current envPage.
        /// </summary>
        public bool IsEditable(EnvironmentManager.Page<ICodedTopElement> envPage)
        {
            // envPage is not consulted here; the result depends only on each origin's own CanEdit
            // flag. An empty group returns true.
            return Elements.All(e => e is IEditableCompositeOrigin && ((IEditableCompositeOrigin)e).CanEdit);
        }

        /// <summary>
        /// Retrives a value representing all editable origins if they are all editable, or nothing if they are not.
        /// 
        /// Maybe be used multiple times safely.
        /// </summary>
        public IMaybe<IntegratedEditableOrigin> WhenEditable(EnvironmentManager.Page<ICodedTopElement> envPage)
        {
            // Lazy: the query is evaluated during the loop below, which lets the loop stop at the
            // first origin that is not editable.
            var maybeList =
                Elements.SelectLazy(
                    element => Maybe.If(element.WhenAs<IEditableCompositeOrigin>(), ed => ed.CanEdit));

            // A set, so the same origin listed twice is edited only once.
            var editables = new HashSet<IEditableCompositeOrigin>();
            foreach (var maybe in maybeList)
            {
                //If we have a value add it to the set.
                if (maybe.HasValue) editables.Add(maybe.Value);

                //If we don't have the value then we can't edit this so abort.
                else
                    return Maybe.Nothing<IntegratedEditableOrigin>();
            }

            //We didn't abort, so return these.
            return Maybe.Just(new IntegratedEditableOrigin(envPage, editables));
        }

        /// <summary>
        /// Retrieves an editable object assuming that all origins are editable, and throws an exception if they are not.
        /// 
        /// Can safely be used more than once.
        /// </summary>
        public IntegratedEditableOrigin GetEditable(EnvironmentManager.Page<ICodedTopElement> envPage)
        {
            // Throws when any origin is built-in or otherwise not editable. No partial editable
            // set is ever returned.
            return WhenEditable(envPage).ElseThrow(() => new CompositeOriginException("Cannot edit this item because it is bound to one or more built-in objects."));
        }
    }

    /// <summary>
    /// An object used to edit all coded origins placed within this space,
    /// 
    /// This takes all coded elements with the same CompositeOrigin and
    /// does batch edits on them.
    /// </summary>
    public class IntegratedEditableOrigin
    {
        private readonly EnvironmentManager.Page<ICodedTopElement> EnvPage;

        /// <summary>
        /// Create an editable group for all origins within this page.
        /// </summary>
        public IntegratedEditableOrigin(EnvironmentManager.Page<ICodedTopElement> envPage, IEnumerable<IEditableCompositeOrigin> elements)
        {
            EnvPage = envPage;
            Origins = elements.AsCountable();
        }

        /// <summary>
        /// The origins.
        /// </summary>
        public readonly ICountable<IEditableCompositeOrigin> Origins;

        /// <summary>
        /// The default parameter name to use for new parameters.
        /// </summary>
        public const string DefaultParameterName = "parameter";

        /// <summary>
        /// Gets a mapping of origins ordered by assignment.
        /// 
        /// Used before batch editing to make it simpler to apply the same
        /// changes globally on each assignment, rather than handle them
        /// one by one.
        /// </summary>
        private List<KeyValuePair<ICodedTopElement, List<IEditableCompositeOrigin>>> GetOriginsPerAssignment()
        {
            //Convert our list of origins to a set we can remove from.
            var originsSet = new HashSet<IEditableCompositeOrigin>(Origins);

            // Every top element in the page is searched. Removing an origin from the set both
            // filters the matches and records that it was found, so an origin reachable from two
            // tops is claimed only by the first one visited.
            var originsPerTop =
            EnvPage.Select(
                        codedTop =>
                            new KeyValuePair<ICodedTopElement, List<IEditableCompositeOrigin>>(
                                codedTop,
                                    codedTop.Descendants()
                                        .Select(
                                        coded =>
                                            Maybe.If(coded.WhenAs<IEditableCompositeOrigin>(), originsSet.Remove))
                                        .Purge()
                                        .ToList())
                    )
                    //Purge assignments with no changes.
                    .Where(kvp => kvp.Value.Count > 0)
                    .ToList();

            // Anything left over was not found in any top element on this page, so it cannot be
            // rewritten there and the whole edit is refused before any change is made.
            if (originsSet.Count > 0)
            {
                throw new Exception("Built-in code cannot be edited.");
            }

            return originsPerTop;
        }

        /// <summary>
        /// Applies the given edit to every origin, replacing each origin
        /// with the edited element in one transaction.
        /// </summary>
        void EditOrigins(Func<IEditableCompositeOrigin, ICodedElement> editOrigin)
        {
            //Get our origins sorted.
            var originsPerAssignment = GetOriginsPerAssignment();

            //Batch edit each assignment.
            if (originsPerAssignment.Count > 0)
                EnvPage.PerformTransaction(
                    () =>
                    {
                        //Get each assignment and all the elements tied to these origins.
                        foreach (var kvp in originsPerAssignment)
                        {
                            // All the tops are replaced inside one transaction, so the linked
                            // definitions change together.
                            var codedTop = kvp.Key;
                            var origins = kvp.Value;

                            //Create mappings
                            var replacement =
                                origins.ToDictionary(origin => (ICodedElement)origin, origin => editOrigin(origin));

                            //Edit each origin in turn.
                            EnvPage.Replace(codedTop, (ICodedTopElement)EnvPage.Generator.DeepReplaceChildren(codedTop, replacement));
                        }
                    });
        }

        /// <summary>
        /// Removes the parameter at the given index.
        /// </summary>
        public void RemoveAt(int index)
        {
            // The same index is applied to every origin, so all the linked definitions stay
            // aligned parameter for parameter.
            EditOrigins(origin => origin.RemoveAt(index));
        }

        /// <summary>
        /// Inserts a new parameter at the given index.
        /// </summary>
        public void Insert(int index)
        {
            EditOrigins(origin => origin.Insert(index));
        }

        /// <summary>
        /// Moves a parameter at oldIndex to newIndex.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            EditOrigins(origin => origin.Move(oldIndex, newIndex));
        }

        /// <summary>
        /// Moves a single parameter index at index forward if forward is true and backward if it's not.
        /// </summary>
        public void MoveStep(int index, bool forward)
        {
            // No bounds check is made here, so an index of 0 moving backward gives -1, and the
            // origin's Move must deal with it.
            Move(index, forward ? index + 1 : index - 1);
        }
    }

    public static class EditableCompositeOrigin
    {
        /// <summary>
        /// Gets the integrated editable origin for this element.
        ///
        /// Can safely be called multiple times.
        /// </summary>
        public static IntegratedEditableOrigin GetIntegratedEditable(this EnvironmentManager.Page<ICodedTopElement> envPage, ICompositeOriginElement element)
        {
            // Throws CompositeOriginException when any origin in the element's group is not
            // editable. Use CanEdit to test first.
            return envPage.EnvManager.Environment.ExtraInfo.GetTypeGroup(element).GetEditable(envPage);
        }

        /// <summary>
        /// Returns true if this origin can be edited.
        /// </summary>
        public static bool CanEdit(this EnvironmentManager.Page<ICodedTopElement> envPage, ICompositeOriginElement element)
        {
            return envPage.EnvManager.Environment.ExtraInfo.GetTypeGroup(element).IsEditable(envPage);
        }
    }
}
