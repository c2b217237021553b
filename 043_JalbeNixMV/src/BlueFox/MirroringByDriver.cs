/*
 * Sets and reads image mirroring through the driver's global mirror mode rather than the camera's
 * reverse flags. Each setter first writes false to its axis's reverse flag, then reads the current
 * mode and changes only its own axis. Each getter tests a single flag, so the two axes report
 * independently.
 */
using mv.impact.acquire;
using JalbeNix.Vision.Contracts;

namespace JalbeNix.MV.BlueFox {
    internal partial class MirroringByDriver : IMirroringControl {
        private Camera Camera => settings.camera;

        public MirroringByDriver( CameraSettings settings ) {
            this.settings = settings;
        }

        public bool GetLeftRight() {
            return Camera.ImageProcessing.mirrorModeGlobal.read().HasFlag( TMirrorMode.mmLeftRight );
        }

        public bool GetUpDown() {
            return Camera.ImageProcessing.mirrorModeGlobal.read().HasFlag( TMirrorMode.mmTopDown );
        }

        public void SetLeftRight( bool isMirrored ) {
            Camera camera = Camera;
            camera.ImageFormatControl.reverseX.write( TBoolean.bFalse ); // handle handle thru driver
            var mode = camera.ImageProcessing.mirrorModeGlobal.read();
            // Setting ORs the flag into the current mode. Clearing keeps only the other axis if it
            // was set, e.g. left-right plus top-down becomes top-down; otherwise the result is
            // off.
            var newMode = isMirrored
                ? mode | TMirrorMode.mmLeftRight
                : mode.HasFlag( TMirrorMode.mmTopDown )
                    ? TMirrorMode.mmTopDown
                    : TMirrorMode.mmOff;
            camera.ImageProcessing.mirrorModeGlobal.write( newMode );
        }

        public void SetUpDown( bool isMirrored ) {
            Camera camera = Camera;
            camera.ImageFormatControl.reverseY.write( TBoolean.bFalse ); // handle handle thru driver
            var mode = camera.ImageProcessing.mirrorModeGlobal.read();
            // Same rule as SetLeftRight with the axes swapped, so clearing top-down on a mode with
            // both flags leaves left-right.
            var newMode = isMirrored
                ? mode | TMirrorMode.mmTopDown
                : mode.HasFlag( TMirrorMode.mmLeftRight )
                    ? TMirrorMode.mmLeftRight
                    : TMirrorMode.mmOff;
            camera.ImageProcessing.mirrorModeGlobal.write( newMode );
        }
    }
}
