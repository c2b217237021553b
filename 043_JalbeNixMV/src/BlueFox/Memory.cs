/*
 * Manages user-supplied image memory for the camera's driver requests. CreateCaptureBuffers first
 * frees any existing user buffers, then allocates one heap buffer per request, wraps each in a
 * CameraStripe, attaches it, and publishes the set as camera.StripeBuffers. FreeCaptureBuffers
 * detaches the buffers and resets that array to empty. CheckCaptureBufferAddress is a console
 * diagnostic that compares a returned request's data pointer with those buffers, and ZeroBuffers
 * clears the image data of requests still holding a user buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using mv.impact.acquire.helper;
using NLog;

namespace JalbeNix.MV.BlueFox;

internal static class Memory
{
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Prints to the console only; nothing is thrown or changed. A request's memory mode must match
    /// camera.HasBuffersInUse, and its imageData pointer must equal the pointer of one of the
    /// stripe buffers.
    /// </summary>
    public static void CheckCaptureBufferAddress(Request request, Camera camera)
    {
        bool hasUserBuffers = camera.HasBuffersInUse;
        CameraStripe[] buffers = camera.StripeBuffers;
        if (hasUserBuffers && request.imageMemoryMode.read() != TRequestImageMemoryMode.rimmUser)
        {
            Console.WriteLine("Request number {0} is supposed to contain user supplied memory, but claims that it doesn't.", request.number);
        }
        if (!hasUserBuffers)
        {
            if (request.imageMemoryMode.read() == TRequestImageMemoryMode.rimmUser)
            {
                Console.WriteLine("Request number {0} is supposed NOT to contain user supplied memory, but claims that it does.", request.number);
            }
            return;
        }

        IntPtr pBuf = (IntPtr)request.imageData.read();
        bool isFound = false;
        for (int i = 0; i < buffers.Length; i++)
        {
            if (pBuf == (IntPtr)buffers[i].Buffer.pointer)
            {
                isFound = true;
                break;
            }
        }

        if (!isFound)
        {
            StringBuilder errStr = new StringBuilder();
            // Lists every allocated buffer pointer so the mismatching address can be compared by
            // hand.
            errStr.AppendFormat($"ERROR: A buffer has been returned, that doesn't match any of the buffers assigned as user memory in request number {request.number}. Buffer got: {pBuf}\nbuffers allocated:\n");
            for (int i = 0; i < buffers.Length; i++)
            {
                errStr.AppendFormat("[{0}]: 0x{1}\n", i, buffers[i].Buffer.pointer);
            }
            Console.WriteLine(errStr.ToString());
        }
    }

    /// <summary>
    /// StripeBuffers is assigned only after every request has its buffer attached; on any failure
    /// FreeCaptureBuffers leaves it empty instead.
    /// </summary>
    public static void CreateCaptureBuffers(Camera camera, int bufferSize, int bufferAlignment = 0)
    {
        List<CameraStripe> buffers = new List<CameraStripe>();
        FunctionInterface fi = camera.FunctionInterface;

        FreeCaptureBuffers(camera);

        int requestCount = fi.requestCount;
        for (int i = 0; i < requestCount; i++)
        {
            UserSuppliedHeapBuffer buffer = null;
            CameraStripe stripe = null;
            try
            {
                buffer = new UserSuppliedHeapBuffer(bufferSize, bufferAlignment);
                stripe = new CameraStripe(camera, buffer, i);
                buffers.Add(stripe);

                // The following call informs the API that the driver shall use the user buffer

                TDMR_ERROR result = (TDMR_ERROR)stripe.Request.attachUserBuffer(buffer.pointer, buffer.size);
                // The exception thrown here is caught by the catch below, which frees the buffers
                // again and wraps it in a second MVCameraException.
                if (result != TDMR_ERROR.DMR_NO_ERROR)
                {
                    FreeCaptureBuffers(camera);
                    throw new MVCameraException($"An error occurred while attaching a buffer to request number {stripe.Request.number}: {result} for camera '{camera.SerialNumber}'!", null);
                }
            }
            catch (Exception e)
            {
                FreeCaptureBuffers(camera);
                throw new MVCameraException("Error while trying to create capture buffers for camera '" + camera.SerialNumber + "'!",
                    e);
            }
        }

        camera.StripeBuffers = buffers.ToArray();
    }

    /// <summary>
    /// Requests not in user memory mode are skipped. A detach refused with
    /// DEV_REQUEST_ALREADY_IN_USE leads to an unlock and a second detach, and requests that cannot
    /// be unlocked are skipped without a warning.
    /// </summary>
    public static void FreeCaptureBuffers(Camera camera)
    {
        FunctionInterface fi = camera.FunctionInterface;

        int requestCount = fi.requestCount;
        for (int i = 0; i < requestCount; i++)
        {
            try
            {
                Request request = fi.getRequest(i);
                if (request.imageMemoryMode.read() != TRequestImageMemoryMode.rimmUser)
                {
                    continue;
                }

                TDMR_ERROR result = (TDMR_ERROR)request.detachUserBuffer();
                if (result == TDMR_ERROR.DEV_REQUEST_ALREADY_IN_USE)
                {
                    result = (TDMR_ERROR)request.unlock();
                    if (result == TDMR_ERROR.DEV_REQUEST_CANT_BE_UNLOCKED) // Request is in use, skip it
                    {
                        continue;
                    }

                    if (result == TDMR_ERROR.DMR_NO_ERROR)
                    {
                        result = (TDMR_ERROR)request.detachUserBuffer();
                    }
                }
                // DEV_NO_FREE_REQUEST_AVAILABLE is accepted like success; any other result is
                // logged, and freeing continues with the next request.
                if (result != TDMR_ERROR.DMR_NO_ERROR &&
                    result != TDMR_ERROR.DEV_NO_FREE_REQUEST_AVAILABLE) // Some requests might be skipped while freeing, because of providing less/no buffers
                {
                    log.Warn($"Failed to detach buffer for request {request.number}");
                }
            }
            catch (ImpactAcquireException e)
            {
                // Only ImpactAcquireException stops the loop; StripeBuffers is then not reset.
                throw new MVCameraException("Exception while trying to detach user buffers of camera '" +
                                                                 camera.SerialNumber + "!", e);
            }
        }
        camera.StripeBuffers = Array.Empty<CameraStripe>();
    }

    /// <summary>
    /// Only requests whose detach reports DEV_REQUEST_ALREADY_IN_USE are unlocked and zeroed. A
    /// detach that returns any other result is not handled further, and a failing unlock throws.
    /// </summary>
    public static unsafe void ZeroBuffers(Camera camera)
    {
        FunctionInterface fi = camera.FunctionInterface;

        int requestCount = fi.requestCount;
        for (int i = 0; i < requestCount; i++)
        {
            try
            {
                Request request = fi.getRequest(i);
                if (request.imageMemoryMode.read() != TRequestImageMemoryMode.rimmUser)
                {
                    continue;
                }

                TDMR_ERROR result = (TDMR_ERROR)request.detachUserBuffer();
                if (result == TDMR_ERROR.DEV_REQUEST_ALREADY_IN_USE)
                {
                    result = (TDMR_ERROR)request.unlock();
                    if (result != TDMR_ERROR.DMR_NO_ERROR)
                    {
                        throw new MVCameraException((int)result, camera.SerialNumber, "Failed to reset at least one camera buffer from camera '" + camera.SerialNumber + "!");
                    }

                    // The cleared size is width times height in bytes, starting at the request's
                    // imageData pointer; e.g. 1280x1024 clears 1,310,720 bytes.
                    UInt32 imageBufferSize = Convert.ToUInt32(request.imageWidthTotal.read()) * Convert.ToUInt32(request.imageHeightTotal.read());
                    byte* zeroArray = ((byte*)((IntPtr)request.imageData.read()));
                    System.Runtime.CompilerServices.Unsafe.InitBlock(zeroArray, 0, imageBufferSize);
                }
            }
            catch (ImpactAcquireException e)
            {
                throw new MVCameraException("Exception while trying to reset user buffers of camera '" +
                                                                 camera.SerialNumber + "!", e);
            }
        }
    }
}
