namespace CAMV2.Data.Remoting
{
    /// <summary>
    /// Overlay settings handed to the in-game overlay over .NET Remoting.
    /// </summary>
    [System.Serializable]
    public class OverlaySetting
    {
        /// <summary>
        /// FPS samples are kept only while this is true; the overlay starts enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }
}
