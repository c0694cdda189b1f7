/*
 * Tests the editor operations on compiled terms. These cover which candidate terms are offered for
 * a placeholder, editing the parameter lists of abstractions and structs, and grouping, moving and
 * editing regions inside do blocks. Candidates compiles a definition with one placeholder into a
 * builder over the built-in environment and asks the generator what type-checks in that hole.
 * Edits return new terms. The tests check both the results and, for the parameter edits, that the
 * source term keeps its parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TreeLanguage.Core;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Editable;
using TreeLanguage.Parsing;
using Utilities;
using Xunit;

namespace TreeLanguage.Tests
{
    public class EditorTests
    {
        private static readonly ILambdaTermGenerator Generator = InternalTermSource.Generator.Term;

        /// <summary>
        /// Lists every descendant depth first, each child ahead of its own descendants, without the
        /// element itself.
        /// </summary>
        private static IEnumerable<ICodedElement> Descendants(ICodedElement element)
            => element.Children.SelectMany(child => Descendants(child).Prepend(child));

        /// <summary>
        /// Collapses every whitespace run into one space, so code compares the same whatever its
        /// layout.
        /// </summary>
        private static string Flat(string code) => Regex.Replace(code, @"\s+", " ");

        private static ILambdaTerm Compile(string code) => LambdaCompiler.CompileTerm(InternalTermSource.Generator, code);

        /// <summary>
        /// Adds the definition to the built-in environment and returns the candidates offered for
        /// its only placeholder, as flat code.
        /// </summary>
        private static List<string> Candidates(string definition, CandidateType candidateTypes)
        {
            var assignment = LambdaCompiler.CompileAssignment(InternalTermSource.Generator, definition);
            var environment = BuiltInEnvironment.Instance.ToBuilder();
            environment.AddTopElements(new[] { assignment });
            // Single throws unless the definition holds exactly one placeholder.
            var hole = Descendants(assignment.Value).OfType<IPlaceholderTerm>().Single();
            // Candidates come back as terms and are flattened to code text for comparison.
            return Generator.PlaceholderCandidates(environment, environment.ExtraInfo, hole, candidateTypes).Select(term => Flat(term.Code)).ToList();
        }

        private static string Parameters(ICodedElement parameterized) => string.Join(" ", ((IParameterzedEdiable)parameterized).Parameters.Select(p => p.Code));

        [Fact]
        public void PlaceholderCandidatesAreTheOnesThatTypeCheckInTheHole()
        {
            // In (n + ?) the hole needs a number. So 0 and n are offered, while s, the empty
            // string, False, structs, do blocks and Core.Unit returns are not.
            var candidates = Candidates("F = \\n s.((n + ?) + (String.Length s))",
                CandidateType.Variable | CandidateType.Number | CandidateType.String | CandidateType.Bool | CandidateType.DoBlock | CandidateType.Struct | CandidateType.Return | CandidateType.Extract);

            Assert.Contains("0", candidates);
            Assert.Contains("n", candidates);
            Assert.DoesNotContain("s", candidates);
            Assert.DoesNotContain("\"\"", candidates);
            Assert.DoesNotContain("False", candidates);
            Assert.DoesNotContain(candidates, code => code.StartsWith("{") || code.StartsWith("#") || code.StartsWith("(@Core.Unit"));
        }

        [Theory]
        [InlineData("F = (@.If True #{x: 1 y: \"a\"} ?)", CandidateType.Struct, "#{ x: { … } y: { … } }")]
        [InlineData("F = ((@.If True ? \\\\x y.(x + (String.Length y))) #{x: 1 y: \"a\"})", CandidateType.Reader, "\\\\x y.{ … }")]
        [InlineData("F = \\n.(Pair.Create ? n)", CandidateType.Struct, "#{ …: { … } }")]
        [InlineData("F = \\n.(Pair.Create ? n)", CandidateType.DoBlock, "{ … }")]
        [InlineData("F = \\n.(Pair.Create ? n)", CandidateType.Reader, "\\\\….{ … }")]
        public void StructsReadersAndDoBlocksAreShapedByTheHole(string definition, CandidateType candidateType, string candidate)
        {
            // Each row expects one candidate shaped by the hole's type. The object type gives a
            // struct with a placeholder per member, and the reader gets parameters x and y. In the
            // Pair.Create rows, member and parameter names are left as ….
            Assert.Equal(new[] { candidate }, Candidates(definition, candidateType));
        }

        [Fact]
        public void ACandidateOfTheWrongTypeReportsItsError()
        {
            var assignment = LambdaCompiler.CompileAssignment(InternalTermSource.Generator, "F = (1 + ?)");
            var environment = BuiltInEnvironment.Instance.ToBuilder();
            environment.AddTopElements(new[] { assignment });
            var info = environment.ExtraInfo.GetTermInfo(Descendants(assignment.Value).OfType<IPlaceholderTerm>().Single());

            // For the number hole in (1 + ?), GetCandidateError explains why a string does not
            // fit. TestCandidate gives the same verdict as a bool and accepts the number 2.
            Assert.Contains("cannot be unified", Intellisense.GetCandidateError(environment, info, Generator.CreateString("x")).Message);
            Assert.False(Intellisense.TestCandidate(environment, info, Generator.CreateString("x")));
            Assert.True(Intellisense.TestCandidate(environment, info, Generator.CreateNumber(2)));
        }

        [Fact]
        public void InnerPlaceholderCandidatesAreCheckedInsideTheReplacement()
        {
            var assignment = LambdaCompiler.CompileAssignment(InternalTermSource.Generator, "F = (1 + ?)");
            var environment = BuiltInEnvironment.Instance.ToBuilder();
            environment.AddTopElements(new[] { assignment });
            var hole = Descendants(assignment.Value).OfType<IPlaceholderTerm>().Single();
            var replacement = Compile("(String.Length ?)");
            var innerHole = Descendants(replacement).OfType<IPlaceholderTerm>().Single();

            // The inner hole sits inside (String.Length ?) placed in the outer hole. The empty
            // string is offered because String.Length takes a string, although the outer hole
            // needs a number.
            var candidates = Generator.InnerPlaceholderCandidates(environment, environment.ExtraInfo, hole, replacement, innerHole, CandidateType.Number | CandidateType.String);

            Assert.Contains("\"\"", candidates.Select(term => term.Code));
        }

        [Fact]
        public void EditingAbstractionParametersGivesNewTermsWithUniqueNames()
        {
            var abstraction = (CompiledAbstractionTerm)Compile("\\x y z.(x + z)");

            // Insert(1) adds a … parameter at index 1. RemoveAt(1) gives x z, and Move(0, 2) gives
            // y z x.
            Assert.Equal("x … y z", Parameters(abstraction.Insert(1)));
            Assert.Equal("x z", Parameters(abstraction.RemoveAt(1)));
            Assert.Equal("y z x", Parameters(abstraction.Move(0, 2)));
            // y is unused, so it may be renamed, but not to a name already taken.
            Assert.Equal("x x2 z", Parameters(abstraction.Replace(1, abstraction.Parameters[1], new ParameterElement("x"))));
            Assert.Equal("x w z", Parameters(abstraction.Replace(1, abstraction.Parameters[1], new ParameterElement("w"))));
            // x is used by the body, so it keeps its name.
            Assert.Equal("x y z", Parameters(abstraction.Replace(0, abstraction.Parameters[0], new ParameterElement("w"))));
            // AssertCanRemoveParameter throws for x, which the body uses, and passes for y. None
            // of the edits above changed the original x y z.
            Assert.Throws<CompositeOriginException>(() => abstraction.AssertCanRemoveParameter("x"));
            abstraction.AssertCanRemoveParameter("y");
            Assert.Equal("x y z", Parameters(abstraction));
        }

        [Fact]
        public void RenamingAParameterDoesNotCaptureAnOuterVariable()
        {
            var inner = (CompiledAbstractionTerm)((IAbstractionTerm)Compile("\\a.\\b.a")).Body;
            // In \a.\b.a the inner body refers to the outer a, so renaming b to a would capture
            // it, and the parameter is named a2 instead.
            Assert.Equal("a2", Parameters(inner.Replace(0, inner.Parameters[0], new ParameterElement("a"))));
        }

        [Fact]
        public void EditingStructMembersGivesNewStructsWithUniqueNames()
        {
            var structTerm = (CompiledStructTerm)Compile("#{x: 1 y: 2}");

            // Renaming x to the taken name y gives y2, and the member keeps its value 1.
            Assert.Equal("y2 y", Parameters(structTerm.Replace(0, structTerm.Parameters[0], new ParameterElement("y"))));
            Assert.Equal("1", ((IStructTerm)structTerm.Replace(0, structTerm.Parameters[0], new ParameterElement("y"))).Members[0].Value.Code);
            var inserted = (IStructTerm)structTerm.Insert(1);
            // The inserted member is named … and gets a do block as its value.
            Assert.Equal("x … y", Parameters(inserted));
            Assert.IsAssignableFrom<IDoBlockTerm>(inserted.Members[1].Value);
            Assert.Equal("y x", Parameters(structTerm.Move(1, 0)));
            Assert.Equal("2", ((IStructTerm)structTerm.RemoveAt(0)).Members.Single().Value.Code);
        }

        private static void AssertOutOfRange(Action edit)
        {
            var error = Assert.ThrowsAny<SystemException>(edit);
            // Either of the two range exceptions passes; if another type is thrown, its text shows
            // in the failure.
            Assert.True(error is ArgumentOutOfRangeException || error is IndexOutOfRangeException, error.ToString());
        }

        [Theory]
        [InlineData("\\x y.(x + y)")]
        [InlineData("#{x: 1 y: 2}")]
        public void AnIndexOutOfRangeIsRefused(string code)
        {
            var editable = (IEditableCompositeOrigin)Compile(code);
            // Both terms have two members, so index 2 is out of range for removal, moving and
            // replacing, and 3 for insertion. None of the refused edits changes the term.
            AssertOutOfRange(() => editable.RemoveAt(2));
            AssertOutOfRange(() => editable.Insert(3));
            AssertOutOfRange(() => editable.Move(2, 0));
            AssertOutOfRange(() => editable.Replace(2, new ParameterElement("a"), new ParameterElement("b")));
            Assert.Equal("x y", Parameters(editable));
        }

        /// <summary>
        /// A do block whose region, with the JSON data naming it R, holds the first two returns,
        /// followed by a third return outside it.
        /// </summary>
        private const string RegionBlock = "{ $regionstart \"{\\\"Name\\\":\\\"R\\\"}\" (Action.Return 1) (Action.Return 2) $regionend (Action.Return 3) }";

        /// <summary>
        /// Each entry is either a whole region or a single item outside any region.
        /// </summary>
        private static List<IUnion<DoBlockRegion, ITermDoBlockItem>> Regions(IDoBlockTerm doBlock) => doBlock.FirstItem.Items().GetRegions();

        /// <summary>
        /// Gives the region at that index, or null when the entry is a plain item.
        /// </summary>
        private static DoBlockRegion RegionAt(List<IUnion<DoBlockRegion, ITermDoBlockItem>> regions, int index)
        {
            DoBlockRegion region = null;
            regions[index].Do(r => region = r, _ => { });
            return region;
        }

        /// <summary>
        /// Shows region markers as start and end and every other item as its flattened code.
        /// </summary>
        private static string Items(IDoBlockTerm doBlock) => string.Join(" ", doBlock.FirstItem.Items().Select(item => item.Mode == DoBlockItemParameterMode.RegionStart ? "start" : item.Mode == DoBlockItemParameterMode.RegionEnd ? "end" : Flat(item.Code).Trim()));

        [Fact]
        public void RegionsGroupDoBlockItemsAndMoveKeepingTheirCollapsedData()
        {
            var doBlock = (IDoBlockTerm)Compile(RegionBlock);
            var regions = Regions(doBlock);
            // The region and the trailing return make two entries; the region holds two items and
            // starts expanded.
            Assert.Equal(2, regions.Count);
            var region = RegionAt(regions, 0);
            Assert.Equal("R", region.GetData().Name);
            Assert.False(region.GetData().Collapsed);
            Assert.Equal(2, region.Contents.Count);

            // Collapsing replaces entry 0 with its collapsed form, and MoveRegion then puts it
            // after the third return.
            var collapsed = Generator.ReplaceRegion(doBlock, 0, region.SetCollapsed(true).GetRegion(), true);
            var moved = Generator.MoveRegion(collapsed, 0, true, true);

            Assert.Equal("(Action.Return 3) start (Action.Return 1) (Action.Return 2) end", Items(moved));
            var movedRegion = RegionAt(Regions(moved), 1);
            Assert.True(movedRegion.GetData().Collapsed);
            Assert.Equal("R", movedRegion.GetData().Name);
            // The moved region keeps its name and collapsed flag, and ToggleCollapsed flips the
            // flag back.
            Assert.False(movedRegion.ToggleCollapsed().GetRegion().GetData().Collapsed);
        }

        [Theory]
        [InlineData("R")]
        [InlineData("42")]
        public void ARegionWithPlainTextDataCollapsesAndExpandsAsACommentRegion(string text)
        {
            var doBlock = (IDoBlockTerm)Compile("{ $regionstart \"" + text + "\" (Action.Return 1) $regionend (Action.Return 2) }");
            var collapsed = RegionAt(Regions(doBlock), 0).ToggleCollapsed().GetRegion();

            Assert.True(collapsed.GetData().Collapsed);
            Assert.Equal(text, collapsed.GetData().Name);
            // Data that is plain text, or even 42, which is valid JSON but not an object, becomes
            // the name of a comment region.
            Assert.Equal(RegionType.Comment, collapsed.GetData().Type);
            Assert.False(collapsed.ToggleCollapsed().GetRegion().GetData().Collapsed);
        }

        [Fact]
        public void RegionOperationsInsertClearReplaceAndRemoveRegions()
        {
            var doBlock = (IDoBlockTerm)Compile(RegionBlock);

            // On RegionBlock, InsertRegion puts a … item ahead of entry 0, and ClearRegion swaps
            // the region for a … item. RemoveRegion(1) drops the trailing return, and
            // ReplaceRegion with the region's own contents unwraps it.
            Assert.Equal("… start (Action.Return 1) (Action.Return 2) end (Action.Return 3)", Items(Generator.InsertRegion(doBlock, 0, true)));
            Assert.Equal("… (Action.Return 3)", Items(Generator.ClearRegion(doBlock, 0, true)));
            Assert.Equal("start (Action.Return 1) (Action.Return 2) end", Items(Generator.RemoveRegion(doBlock, 1, true)));
            Assert.Equal("(Action.Return 1) (Action.Return 2) (Action.Return 3)", Items(Generator.ReplaceRegion(doBlock, 0, RegionAt(Regions(doBlock), 0).Contents.Cast<IDoBlockItem>(), true)));
            var region = RegionAt(Regions(doBlock), 0);
            // Unlock yields the region's items without markers, followed by the item after the
            // region. GenerateItem yields only the region with its markers.
            Assert.Equal("(Action.Return 1) (Action.Return 2) (Action.Return 3)", Flat(Generator.CreateDoBlock(region.Unlock()).Code).Trim('{', '}', ' '));
            Assert.Equal("start (Action.Return 1) (Action.Return 2) end", Items(Generator.CreateDoBlock(region.GenerateItem())));
            // The typable term is the region's last item, and the runnable term type-checks as
            // ACTION NUM.
            Assert.Equal("(Action.Return 2)", region.GetTypableTerm().Code);
            Assert.Equal("(ACTION NUM)", TypeEnvironment.PrepareToRun(BuiltInEnvironment.Instance, region.GetRunnableTerm()).Type.ToString());
        }

        [Fact]
        public void RegionOperationsRefuseWhatWouldBreakTheDoBlock()
        {
            var doBlock = (IDoBlockTerm)Compile(RegionBlock);
            var single = (IDoBlockTerm)Compile("{ (Action.Return 1) }");

            // Removing the only entry of a do block fails type checking. With the arguments that
            // moved entry 0 past entry 1, entry 1 has nothing to pass, and index 2 is past both
            // entries.
            Assert.Throws<TypeCheckingException>(() => Generator.RemoveRegion(single, 0, true));
            Assert.Throws<ArgumentOutOfRangeException>(() => Generator.MoveRegion(doBlock, 1, true, true));
            Assert.Throws<ArgumentOutOfRangeException>(() => Generator.RemoveRegion(doBlock, 2, true));
            // GetRegions refuses a start inside a region, a start followed only by a blank item, a
            // region with no items, and an end with no start.
            Assert.Throws<TypeCheckingException>(() => new IDoBlockItem[] { Generator.CreateRegionStart("R"), Generator.CreateRegionStart("S") }.GetRegions());
            Assert.Throws<TypeCheckingException>(() => new IDoBlockItem[] { Generator.CreateRegionStart("R"), Generator.CreateBlankDoBlockItem() }.GetRegions());
            Assert.Throws<TypeCheckingException>(() => new IDoBlockItem[] { Generator.CreateRegionStart("R"), Generator.CreateRegionEnd() }.GetRegions());
            Assert.Throws<TypeCheckingException>(() => new IDoBlockItem[] { Generator.CreateRegionEnd() }.GetRegions());
        }
    }
}
