/*
 * Exception for lambda evaluation failures, optionally wrapping the underlying exception that
 * caused them.
 */
using System;

namespace TreeLanguage.Core.Runtime
{
	public class LambdaEvaluationException : Exception
	{
		public LambdaEvaluationException(string message) : base(message)
		{

		}

		public LambdaEvaluationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
