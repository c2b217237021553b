/*
 * Camera error helpers: CompletionCodeChecker classifies a CompletionCode by comparing it with
 * Success alone, and the two exception types build messages that separate initialization failures
 * from operation failures. Each exception can carry plain text only, or a numeric code with
 * optional extra text.
 */
using System;
using JalbeNix.Controller.Contracts;

namespace TubeHardware
{
    /// <summary>
    /// Helper class for camera return code routine
    /// </summary>
    public static class CompletionCodeChecker
    {
        /// <summary>
        /// Every value other than Success counts as failure, so the two methods always return
        /// opposite results for the same input.
        /// </summary>
        public static bool Failed(CompletionCode completionCode)
        {
            return completionCode != CompletionCode.Success;
        }

        public static bool Succeeded(CompletionCode completionCode)
        {
            return completionCode == CompletionCode.Success;
        }
    }

    /// <summary>
    /// Exception of camera initialization
    /// </summary>
    public class CameraInitializationException : Exception
    {
        public CameraInitializationException(string message)
            : base($"An error is occured during camera initialisation. Message is {message}")
        { }

        /// <summary>
        /// With no message the text stops after the code sentence, e.g. code 5 gives only the
        /// code-5 sentence; a message is appended after "Message is".
        /// </summary>
        public CameraInitializationException(int code, string message = null)
            : base(message == null ? $"An error with code {code} is occured during camera initialisation." : $"An error with code {code} is occured during camera initialisation. Message is {message}")
        { }
    }

    /// <summary>
    /// Exception of camera operation
    /// </summary>
    public class CameraOperationException : Exception
    {
        public CameraOperationException(string message)
            : base($"An error is occured during camera operation. Message is {message}")
        { }

        /// <summary>
        /// Same message scheme as the initialization exception, but worded for operation errors.
        /// </summary>
        public CameraOperationException(int code, string message = null)
            : base(message == null ? $"An error with code {code} is occured during camera operation." : $"An error with code {code} is occured during camera operation. Message is {message}")
        { }
    }
}
