/*
 * Runs a console read-eval loop for the tree language, and also acts as the console-backed context
 * that running programs use for input, output and logging. Each input line is compiled into either
 * a named assignment or an expression. A named assignment is kept in a list of definitions. An
 * expression is prepared against the built-in environment plus those definitions, then converted
 * and written to the console. The list of stored definitions is the only state carried from one
 * line to the next, and the environment is rebuilt from it whenever a definition is added or an
 * expression is run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Utilities;
using TreeLanguage.Core;
using TreeLanguage.Core.Cache;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Parsing;
using TreeLanguage.Utils;

namespace TreeLanguage
{
    public class Instance : IContext, IStackMonadContext, IThreadLogger
    {
        static Instance()
        {
        }

        /// <summary>
        /// Rebuilt from the built-ins and the stored definitions each time a definition is accepted
        /// or an expression is run, so it always reflects the list as it stood at that moment.
        /// </summary>
        private ITypeEnvironment Environment;

        /// <summary>
        /// Definitions accepted so far, in the order they were entered. A redefined name is removed
        /// here, and its new assignment is appended at the end.
        /// </summary>
        private List<IAssignmentElement> _Assignments = new List<IAssignmentElement>();

        private List<IAssignmentElement> Assignments = new List<IAssignmentElement>();

        public Instance()
        {
        }

        public IThreadLogger Logger
        {
            get { return this; }
        }

        private ITypeEnvironment CreateEnvironment()
        {
            // Starts from the built-in environment and adds every stored definition. If this
            // throws, Run puts the previous list of definitions back before reporting the error.
            var builder = BuiltInEnvironment.Instance.ToBuilder();
            builder.AddTopElements(_Assignments);
            return builder;
        }

        public string ErrorDataPath { get; set; }

        /// <summary>
        /// Read-eval loop. Each line is either a named definition or an expression; it stops on
        /// "exit" or at the end of input, where ReadLine returns null.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                var inputText = Console.ReadLine();

                if (inputText == null || inputText == "exit")
                    break;

                // The ':t ' prefix is removed, and the rest of the line is processed like any
                // other input.
                if(inputText.StartsWith(":t "))
                {
                    inputText = inputText.Substring(3);
                }

                try
                {
                    // A standard REPL; we accept one of N options and evaluate the result.
                    LambdaCompiler.CompileAny(InternalTermSource.Generator, inputText).Do(assignment =>
                    {
                        // Look for an earlier assignment with the same name
                        var existing = Maybe.WhenFirst(_Assignments.Where(ass => ass.Name.Equals(assignment.Name)));

                        Maybe.Do(existing, oldAssignment =>
                        {
                            // The name may not be replaced while another assignment still refers to it
                            foreach (var ass in _Assignments)
                            {
                                // A stored assignment whose free variables include the incoming
                                // name blocks the replacement. The throw happens before anything
                                // is removed, so the list is left unchanged and the outer catch
                                // prints it as an ERROR line. Example: with 'a' and 'b = a + 1'
                                // stored, redefining 'a' prints "'a' is being used by 'b'".
                                Maybe.Do(Maybe.WhenFirst(LambdaTerm.FreeVariables(ass.Value, false, false).Keys
                                                                   .Select(key => key.Name)
                                                                   .Where(name => name.Equals(assignment.Name))),
                                         name =>
                                         {
                                             throw new InvalidOperationException(string.Format("'{0}' is being used by '{1}'", name, ass.Name));
                                         });
                            }

                            _Assignments.Remove(oldAssignment);
                        });

                        try
                        {
                            _Assignments.Add(assignment);
                            // Building the environment checks the new set of definitions. If it
                            // throws, the new assignment is removed, the replaced one is appended
                            // back at the end rather than in its old place, and the exception goes
                            // on to the outer handler.
                            Environment = CreateEnvironment();
                        }
                        catch
                        {
                            // Put the replaced assignment back
                            _Assignments.Remove(assignment);
                            Maybe.Do(existing, oldAssignment =>
                            {
                                _Assignments.Add(oldAssignment);
                            });
                            throw;
                        }
                    }, term =>
                    {
                        // Every expression gets a fresh environment of the built-ins and the
                        // stored definitions.
                        Environment = CreateEnvironment();

                        // Set up an environment for this term
                        var prepared = TypeEnvironment.PrepareToRun(Environment, term, false);

                        // Now run it
                        var universalType = Core.LambdaEnvironment.ExtraInfo.GetTermInfo(prepared.ExtraInfo, term).IndependentType;
                        var converter = new PlainLambdaToUniversalConverter();
                        // The writer's layout is built from the converted result type; each level
                        // is indented by three spaces.
                        var writer = new ConsoleDataWriter(this, converter.ConvertType(prepared.Type.Substitutions, prepared.ExtraInfo, universalType), ' ', 3);
                        // The prepared thunk runs with this instance as its context, so its reads,
                        // writes and logs use the console. The success branch does nothing, and
                        // only an error result is printed here.
                        converter.ConvertValue(false, prepared.Type.Substitutions, universalType, prepared.Thunk, writer).RunUnsafe(this).Do(val =>
                        {
                        }, err =>
                        {
                            Console.WriteLine("Error: " + err.Message);
                        });
                    });
                }
                catch (OutOfMemoryException e)
                {
                    Console.WriteLine("ERROR: " + e.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR: " + e.Message);
                }
            }
        }

        public void WaitForInput()
        {
            Console.Read();
        }

        public void Write(string text)
        {
            Console.Write(text);
        }

        /// <summary>
        /// Blocks for one console line. At the end of input ReadLine gives null, and that null is
        /// wrapped as it is.
        /// </summary>
        public IStackAction<ILiteralValue<string>> Read()
        {
            return StackMonad.Complete(new StringValue(Console.ReadLine()));
        }

        public void Clear()
        {
            Console.Clear();
        }

        /// <summary>
        /// Both preparation hooks do no work and return a task that has already completed.
        /// </summary>
        public Task PrepareForExecution()
        {
            return Task.FromResult(false);
        }

        public Task PrepareForEdition()
        {
            return Task.FromResult(false);
        }

        public void Log(LogType type, string status, string message)
        {
            // Normal messages get no label, and other log types are prefixed by their name. A
            // space always comes before the message, no newline is added, and the status argument
            // is not printed. Example: Normal with "done" writes " done".
            Console.Write((type == LogType.Normal ? "" : type.ToString()) + " " + message);
        }
    }
}
