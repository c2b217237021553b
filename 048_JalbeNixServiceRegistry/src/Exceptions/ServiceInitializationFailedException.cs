/*
 * Exception type that only passes its message to Exception.
 */
using System;

namespace JalbeNix.ServiceRegistry.Exceptions
{
  public class ServiceInitializationFailedException : Exception
  {
    public ServiceInitializationFailedException(string message) : base(message)
    {
    }
  }
}
