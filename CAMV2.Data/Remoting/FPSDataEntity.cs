/*
 * Holds one frame-rate sample as a serializable record: the game, raw, average, minimum and
 * maximum frame rates, display settings, resolution, an instance identifier and when it was
 * recorded. Every property reads and writes its backing field directly, with no checks.
 */
using System;

namespace CAMV2.Data.Remoting
{
    /// <summary>
    /// Serialization of this kind stores the private fields rather than the properties, so renaming
    /// a field changes the stored form.
    /// </summary>
    [Serializable]
    public class FPSDataEntity
    {
        private string _gameName;
        private double _rawFPS;
        private double _averageFPS;
        private double _minFPS;
        private double _maxFPS;
        /// <summary>
        /// VSync and MSAA are kept as plain ints; nothing here limits their range.
        /// </summary>
        private int _vsync;
        private int _msaa;
        private string _resolution;
        private string _instanceId;
        /// <summary>
        /// Stays DateTime.MinValue until assigned.
        /// </summary>
        private DateTime _recordTime;

        public string GameName { get => _gameName; set => _gameName = value; }
        public double RawFPS { get => _rawFPS; set => _rawFPS = value; }
        public double AverageFPS { get => _averageFPS; set => _averageFPS = value; }
        public double MinFPS { get => _minFPS; set => _minFPS = value; }
        public double MaxFPS { get => _maxFPS; set => _maxFPS = value; }
        public int VSync { get => _vsync; set => _vsync = value; }
        public int MSAA { get => _msaa; set => _msaa = value; }
        public string Resolution { get => _resolution; set => _resolution = value; }
        public string InstanceID { get => _instanceId; set => _instanceId = value; }
        public DateTime RecordTime { get => _recordTime; set => _recordTime = value; }
    }
}
