/*
 * Mirrors the image in the camera through the ImageFormatControl reverse flags and reads those
 * flags back for the getters.
 */
using mv.impact.acquire;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.MV.BlueFox;

internal partial class MirroringByCamera : IMirroringControl
{
    public MirroringByCamera(CameraSettings settings)
    {
        this.settings = settings;
    }

    private Camera Camera => settings.camera;

    /// <summary>
    /// Reports only the hardware flag, not the software mirror mode.
    /// </summary>
    public bool GetLeftRight()
    {
        var reverseX = Camera.ImageFormatControl.reverseX;
        return reverseX.read() == TBoolean.bTrue;
    }

    public bool GetUpDown()
    {
        var reverseY = Camera.ImageFormatControl.reverseY;
        return reverseY.read() == TBoolean.bTrue;
    }

    /// <summary>
    /// The global software mirror mode is switched off first, so only the camera's reverse flag
    /// mirrors the image; SetUpDown does the same for reverseY.
    /// </summary>
    public void SetLeftRight(bool isMirrored)
    {
        Camera camera = Camera;
        camera.ImageProcessing.mirrorModeGlobal.write(TMirrorMode.mmOff);
        camera.ImageFormatControl.reverseX.write(isMirrored ? TBoolean.bTrue : TBoolean.bFalse);
    }

    public void SetUpDown(bool isMirrored)
    {
        Camera camera = Camera;
        camera.ImageProcessing.mirrorModeGlobal.write(TMirrorMode.mmOff);
        camera.ImageFormatControl.reverseY.write(isMirrored ? TBoolean.bTrue : TBoolean.bFalse);
    }
}
