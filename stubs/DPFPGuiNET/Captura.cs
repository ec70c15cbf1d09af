// Stand-in for the fingerprint reader SDK's capture (namespace DPFP.Capture): the reader is a device that is
// not here, so a capture started here waits for a reader that never comes and raises no event.
namespace DPFP.Capture
{
    /// <summary>
    /// Receives what a reader reports during a capture.
    /// </summary>
    public interface EventHandler
    {
        void OnComplete(object Capture, string ReaderSerialNumber, Sample Sample);
        void OnFingerGone(object Capture, string ReaderSerialNumber);
        void OnFingerTouch(object Capture, string ReaderSerialNumber);
        void OnReaderConnect(object Capture, string ReaderSerialNumber);
        void OnReaderDisconnect(object Capture, string ReaderSerialNumber);
        void OnSampleQuality(object Capture, string ReaderSerialNumber, CaptureFeedback CaptureFeedback);
    }

    public enum CaptureFeedback
    {
        None,
        Good
    }

    /// <summary>
    /// A capture from the readers attached. None is attached, so EventHandler is never called.
    /// </summary>
    public class Capture : System.IDisposable
    {
        public EventHandler EventHandler { get; set; }

        // No reader is attached: there is nothing to start or stop.
        public void StartCapture()
        {
        }

        public void StopCapture()
        {
        }

        public void Dispose()
        {
            EventHandler = null;
        }
    }
}
