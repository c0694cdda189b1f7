/*
 * Plain data holders that pair a source file's last-write time with the assignments read from it.
 * Each assignment keeps its name, its parsed element and its open type, so a caller can compare
 * the time stamp and reuse these entries instead of re-reading the file.
 */
using System;
using System.Collections.Generic;

using Utilities;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
    public class CachedAssignment
    {
        public readonly string Name;
        public readonly IAssignmentElement Assignment;
        public readonly OpenType Type;

        public CachedAssignment(
            string name,
            IAssignmentElement assignment,
            OpenType type)
        {
            Name = name;
            Assignment = assignment;
            Type = type;
        }
    }

    public class CachedSourceFile
    {
        public readonly DateTime LastWrite;
        public readonly ICountable<CachedAssignment> Assignments;

        public CachedSourceFile(DateTime lastWrite, IEnumerable<CachedAssignment> assignments)
        {
            LastWrite = lastWrite;
            Assignments = assignments.AsCountable();
        }
    }
}
