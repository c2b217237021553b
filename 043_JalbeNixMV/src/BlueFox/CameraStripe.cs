using System;
using mv.impact.acquire;
using mv.impact.acquire.helper;
using NLog;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.MV.BlueFox;

/// <summary>
/// Structure containing information about an image that has been captured to a user-supplied buffer
/// </summary>
public class CameraStripe : ICameraStripe, ISimpleCameraStripe
{
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    private readonly Camera m_Camera;

    /// <summary>
    /// Creates a new camera stripe object by a new request from FunctionInterface
    /// </summary>
    /// <param name="camera">The related camera</param>
    /// <param name="buffer">The buffer</param>
    /// <param name="requestID">The request id</param>
    public CameraStripe(Camera camera, UserSuppliedHeapBuffer buffer, int requestID)
    {
        // Keeps the owning camera so Unlock can report driver errors to it and hand it a request
        // to re-queue.
        m_Camera = camera;
        ID = requestID;
        Buffer = buffer;
        // The request is looked up by the same index as the buffer, so stripe i always pairs with
        // request i.
        Request = camera.FunctionInterface.getRequest(requestID);
        if (Request == null)
        {
            throw new ArgumentNullException("Request");
        }
    }

    /// <summary>
    /// Pass a negative lastFrameID for the first frame; the result is meant to be fed back as
    /// lastFrameID on the next call.
    /// </summary>
    public long Update(long lastFrameID)
    {
        // we will read out the data value only in the right moment, when the live data is frozen, so for doesn't change - and we will get no threading issues.
        Data = Request.imageData.read();
        // The driver's timestamp is in microseconds and one TimeSpan tick is 100 ns, so
        // multiplying by 10 converts it, e.g. 1500 us becomes 15000 ticks.
        TimeStamp = TimeSpan.FromTicks(Request.infoTimeStamp_us.read() * 10);
        FrameID = Request.infoFrameID.read();
        // Consecutive IDs give zero, e.g. last 7 and current 10 give 2 missed frames; a counter
        // that goes backwards gives a negative value.
        MissedFrames = (lastFrameID < 0) ? 0 : (int)(FrameID - lastFrameID - 1);
        return FrameID;
    }

    public override string ToString()
    {
        return (MissedFrames > 0)
            ? $"Stripe: TimeStamp={TimeStamp.Ticks}, FrameID={FrameID}, MissedFrames={MissedFrames}, Data={Data}, ID={ID}"
            : $"Stripe: TimeStamp={TimeStamp.Ticks}, FrameID={FrameID}, Data={Data}, ID={ID}";
    }

    /// <summary>
    /// The request.
    /// </summary>
    public Request Request { get; private set; }

    /// <summary>
    /// System memory pointer to the data.
    /// </summary>
    public nint Data { get; set; }

    /// <summary>
    /// Timestamp.
    /// </summary>
    public TimeSpan TimeStamp { get; set; }

    /// <summary>
    /// Framewrapper id.
    /// </summary>
    public long FrameID { get; set; }

    /// <summary>
    /// Number of missed frames.
    /// </summary>
    public int MissedFrames { get; set; }

    /// <summary>
    /// The buffer.
    /// </summary>
    public UserSuppliedHeapBuffer Buffer { get; }

    /// <summary>
    /// The request id.
    /// </summary>
    public int ID { get; }

    /// <summary>
    /// Calls the unlock() method on the request.
    /// </summary>
    public void Unlock(string reason)
    {
        // The pointer is cleared before unlocking, so it is never left pointing at memory the
        // driver may refill.
        Data = IntPtr.Zero;
        try
        {
            TRequestState state = Request.requestState.read();
            // "normal" request
            if (state == TRequestState.rsReady)
            {
                // A request that cannot be unlocked is treated as an expected outcome and is not
                // reported as a driver error.
                TDMR_ERROR result = (TDMR_ERROR)Request.unlock();
                if (result != TDMR_ERROR.DMR_NO_ERROR && result != TDMR_ERROR.DEV_REQUEST_CANT_BE_UNLOCKED)
                {
                    m_Camera.HandleDriverError(result);
                    log.Warn("{0}: {1}", MVCameraException.GetErrorText((int)result, m_Camera.SerialNumber), reason);
                }
            }
            else if (state == TRequestState.rsBeingConfigured || state == TRequestState.rsWaiting)
            {
                // if this happens it could indicate that the camera hasn't deliver any frames since the start of the application or after repairing the buffers
                log.Warn("Ignoring unlock request in state {0}: {1}", state, reason);
            }
        }
        catch (Exception ex)
        {
            log.Warn(ex, "Couldn't unlock stripe for camera {0}", m_Camera.SerialNumber);
        }

        // Runs even when the unlock failed or threw, so a request is always handed back to the
        // camera.
        m_Camera.AttachSingleRequest();
    }

    public void ToBitmap(string fileName)
    {
        if (Request != null)
        {
            RequestBitmapData image = Request.bitmapData;
            // Reading the bitmapData property is what attaches the image, so it must be read
            // before Save.
            image.bitmap.Save(fileName); // image was already attached by call image = Request.bitmapData due to property's LazyLoad
            image.Dispose();
        }
    }
}
