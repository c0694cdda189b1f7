using System;

namespace TreeLanguage.Core
{
	/// <summary>
	/// Represents the exceptions thrown by transactions in the <see cref="EnvironmentManagerBase"/>.
	/// </summary>
	public class TransactionException : Exception
	{
		/// <inheritdoc/>
		public TransactionException(Exception innerException) : base(innerException.Message, innerException)
		{
		}
	}

	/// <summary>
	/// Represents the exceptions thrown when a critical transaction in <see cref="EnvironmentManagerBase"/> fails.
	/// </summary>
	public class CriticalTransactionException : Exception
	{
		/// <inheritdoc/>
		public CriticalTransactionException(Exception innerException) : base($"Failed to react to an environment change. The program is in an invalid state and cannot be recovered. See inner exception for details.", innerException)
		{
		}
	}
}
