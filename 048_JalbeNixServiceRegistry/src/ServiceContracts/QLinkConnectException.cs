/*
 * Exception type with the standard constructors for an optional message and inner cause.
 */
using System;
namespace JalbeNix.ServiceRegistry.ServiceContracts {
	public class QLinkConnectException : Exception {
		public QLinkConnectException() { }
		public QLinkConnectException(string message) : base(message) { }
		public QLinkConnectException(string message, Exception inner) : base(message, inner) { }
	}
}
