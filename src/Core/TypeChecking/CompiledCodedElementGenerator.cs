/*
 * Provides the compiled code-generation element for a term source: it builds a
 * CompiledLambdaTermGenerator from the source, exposes that source back through the generator, and
 * shares one top-level generator instance.
 */
using System;
using TreeLanguage.Utils;
using TreeLanguage.Core.LambdaEnvironment;
using TreeLanguage.Core.Runtime;


namespace TreeLanguage.Core.TypeChecking
{    
    public class CompiledCodedElementGenerator : ICodedElementGenerator
    {
        public ITermSource Source => Term.Source;
        public ILambdaTermGenerator Term { get; }        
        public ITopElementGenerator Top => CompiledTopElementGenerator.Instance;

        public CompiledCodedElementGenerator(ITermSource source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            Term = new CompiledLambdaTermGenerator(source);
        }
    }
}
