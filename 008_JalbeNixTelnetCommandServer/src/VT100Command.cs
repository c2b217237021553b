/*
 * Names the kinds of terminal input: text, newline, editing keys and arrow keys.
 */
using System;

namespace JalbeNix.TelnetCommandServer
{
    public enum VT100Command
    {
        Nothing,
        String,
        NewLine,
        Backspace,
        Delete,
        Up,
        Down,
        Right,
        Left
    }
}
