/*
 * Holds an operation's success flag, error code and message; the generic subclass adds a typed
 * Result.
 */
using Sage.PL.Puchatek.Core;

namespace Sage.PL.SmfDrive
{
	public class OperationResult : IOperationResult
	{
		public bool Success { get; set; }
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class OperationResult<T> : OperationResult
	{
		public T Result { get; set; }
	}
}
