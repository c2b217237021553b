/*
 * Delegate that yields one byte through c and returns a Boolean result.
 */
using System;

namespace JalbeNix.Controller.V4
{
    public delegate Boolean ReadChar(out byte c);
}
