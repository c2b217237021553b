using System.Diagnostics;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// Measure time of a section of code and report the result into the console
    /// </summary>
    public class PerformanceTracer
    {
        private string name;
        private Stopwatch stopWatch = new Stopwatch();

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceTracer"/> class.
        /// </summary>
        /// <param name="name">The name of the tracer.</param>
        /// <param name="doStart">if set to  <c>true</c> [do start].</param>
        public PerformanceTracer(string name, bool doStart = false)
        {
            this.name = name;
            if (doStart) Restart();
        }

        /// <summary>
        /// Sums every TraceStep interval since the last Restart(true).
        /// </summary>
        public double AccumulatedMilliseconds { get; private set; }

        public void Restart(bool resetAccumulated = false)
        {
            if (resetAccumulated)
                AccumulatedMilliseconds = 0;
            stopWatch.Restart();
        }

        /// <summary>
        /// Stops the watch and adds the elapsed time; call Restart before the next step, or the
        /// following TraceStep adds the same interval again.
        /// </summary>
        public void TraceStep(string processedTask)
        {
            stopWatch.Stop();
            var decimalPlaces = stopWatch.Elapsed.TotalMilliseconds;
            AccumulatedMilliseconds += decimalPlaces;
            InternalTrace.WriteLine(@"[{0}] '{1}' required {2:0.000} ms [sum = {3:0.00} ms]", name, processedTask, decimalPlaces, AccumulatedMilliseconds);
        }
    }
}
