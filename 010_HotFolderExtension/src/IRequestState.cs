/*
 * Runs a request object and reports which request type it accepts.
 */
using System;

namespace HotFolderExtension
{
  internal interface IRequestState
  {
    object Execute(object request);
    Type GetRequestType();
  }
}
