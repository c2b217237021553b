/*
 * Inclusive index range; Length counts both ends, so 3..5 gives 3.
 */
using TubeContracts.Inspection.RollCounter;

namespace RollCounter.Objects
{
	public class Interval : IInterval
	{

		public int Start { get; set; }
		public int Stop { get; set; }

		public int Length => Stop + 1 - Start;
	}
}
