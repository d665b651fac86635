namespace R3.Avalanche.Types
{
    /// <summary>
    /// Something that can capture audio and stream that audio to
    /// an IMicDataSink
    /// </summary>
    public interface IRecordingDevice
    {
        /// <summary>
        /// Start and Stop name the sink, so one device can feed several sinks; PauseAll and
        /// ResumeAll act on all of them.
        /// </summary>
        void Start(IMicDataSink micDataSink);
        void Stop(IMicDataSink micDataSink);
        void PauseAll();
        void ResumeAll();
    }
}
