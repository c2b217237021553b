/*
 * Outcome of a repeated run: failure state and message, iteration count, total and average time,
 * and formatted text.
 */
using System;

namespace TubeContracts.Inspection
{
    public interface IExecutionResult
    {
        bool HasFailed { get; }
        int Iterations { get; }
        TimeSpan AverageExecutionTime { get; }
        TimeSpan TotalExecutionTime { get; }
        string FailureMessage { get; }
        string ToFormattedString();
    }
}
