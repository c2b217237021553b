/*
 * Defines a command that can also move its object to a System.Drawing.Point.
 */
using System.Drawing;

namespace TubeContracts.Pattern
{
    public interface IMoveableObjectCommand : ICommand
    {
        void Move(Point p);
    }
}
