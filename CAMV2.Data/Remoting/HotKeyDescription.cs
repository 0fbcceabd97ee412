/*
 * Serializable set of four Windows Forms key assignments plus a Shift flag, each property passing
 * straight through to its own field without validation.
 */
using System;
using System.Windows.Forms;

namespace CAMV2.Data.Remoting
{
    [Serializable]
    public class HotKeyDescription
    {
        /// <summary>
        /// Shift is kept as a separate flag rather than combined into the Keys values below.
        /// </summary>
        private bool _useShift;
        /// <summary>
        /// Unassigned keys stay Keys.None, the enum's zero value, and nothing stops two actions
        /// sharing one key.
        /// </summary>
        private Keys _overlayHotKey;
        private Keys _positionHotKey;
        private Keys _screenCaptureHotKey;
        private Keys _frameTimeHotKey;

        public bool UseShift
        {
            get => _useShift;
            set => _useShift = value;
        }

        public Keys Overlay
        {
            get => _overlayHotKey;
            set => _overlayHotKey = value;
        }
        public Keys Position
        {
            get => _positionHotKey;
            set => _positionHotKey = value;
        }
        public Keys ScreenCapture
        {
            get => _screenCaptureHotKey;
            set => _screenCaptureHotKey = value;
        }
        public Keys FrameTime
        {
            get => _frameTimeHotKey;
            set => _frameTimeHotKey = value;
        }
    }
}
