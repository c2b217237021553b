/*
 * Carries camera errors whose text names the camera serial and either a raw error code or a driver
 * request result, with any caller message on the following line. Raw codes are turned into names
 * by checking two driver error enums, and a plain message constructor wraps an optional inner
 * exception. The static text builders are public, so other code can format the same messages.
 */
using mv.impact.acquire;
using System;

namespace JalbeNix.MV
{
    public class MVCameraException : Exception
    {
        public MVCameraException(string message, Exception innerException = null) : base(message, innerException){ }

        public MVCameraException(int errorCode, string serialNumber, string message) : base(GetErrorText(errorCode, serialNumber)+"\n" + message) { }

        public MVCameraException(TRequestResult requestResult, string serialNumber, string message):base(GetErrorText(requestResult, serialNumber) + "\n" + message) { }

        public MVCameraException(TRequestResult requestResult, string serialNumber) : base(GetErrorText(requestResult, serialNumber)) { }

        public static string GetErrorText(int errorCode, string serialNumber)
        {
            string result = ErrorTextFromCode(errorCode);
            // An empty result means neither enum defines the code, so the text omits the
            // parenthesised name, for example "Received error code N from camera 'S'!)".
            if (string.IsNullOrEmpty(result))
            {
                return $"Received error code {errorCode} from camera '{serialNumber}'!)";
            }
            else
            {
                return $"Received error code {errorCode} ({result}) from camera '{serialNumber}'!)";

            }
        }

        public static string GetErrorText(TRequestResult requestResult, string serialNumber)
        {
            // The message gives both the numeric value of the request result and its enum name.
            return $"Received error code {(int)requestResult} ({requestResult.ToString()}) from camera '{serialNumber}'!)";

        }

        public static string GetErrorText(TDeviceState deviceState, string serialNumber)
        {
            return $"Received device status error {(int)deviceState} ({deviceState.ToString()}) for camera '{serialNumber}'!)";

        }

        private static string ErrorTextFromCode(int errorCode)
        {
            // TDMR_ERROR is tested first, so a code defined in both enums gets its TDMR_ERROR
            // name.
            if (Enum.IsDefined(typeof(TDMR_ERROR), errorCode))
            {
                return ((TDMR_ERROR)errorCode).ToString();
            }
            if (Enum.IsDefined(typeof(TPROPHANDLING_ERROR), errorCode))
            {
                return ((TPROPHANDLING_ERROR)errorCode).ToString();
            }
            return string.Empty;
        }
    }
}
