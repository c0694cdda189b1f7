/*
 * A piece of code tagged with its module.
 */
using System;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Test
{
    public interface ICodeSource
    {
        String Module { get; }
        String Code { get; }
    }
}
