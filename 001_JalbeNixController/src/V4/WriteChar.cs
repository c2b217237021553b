/*
 * Delegate that takes a single byte and returns no result.
 */
using System;

namespace JalbeNix.Controller.V4
{
    public delegate void WriteChar(Byte c);
}
