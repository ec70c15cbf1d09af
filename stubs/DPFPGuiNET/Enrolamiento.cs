// Stand-in for the fingerprint reader SDK's enrollment control (namespaces DPFP.Gui and DPFP.Gui.Enrollment),
// hosted by winMaster in a WindowsFormsHost. The reader is a device that is not here, so this is a plain
// WinForms control that says so and lists the fingers already enrolled; it raises none of its events by itself.
using System.Collections.Generic;
using System.Windows.Forms;

namespace DPFP.Gui
{
    /// <summary>
    /// What an OnEnroll/OnDelete handler reports back to the control.
    /// </summary>
    public enum EventHandlerStatus
    {
        Success,
        Failure
    }
}

namespace DPFP.Gui.Enrollment
{
    public delegate void EnrollEventHandler(object Control, int Finger, Template Template, ref EventHandlerStatus EventHandlerStatus);
    public delegate void DeleteEventHandler(object Control, int Finger, ref EventHandlerStatus EventHandlerStatus);
    public delegate void FingerEventHandler(object Control, string ReaderSerialNumber, int Finger);
    public delegate void SampleQualityEventHandler(object Control, string ReaderSerialNumber, int Finger, Capture.CaptureFeedback CaptureFeedback);

    public class EnrollmentControl : UserControl
    {
        private readonly Label lblEstado = new Label { Dock = DockStyle.Fill };
        private int mascara;

        public EnrollmentControl()
        {
            Controls.Add(lblEstado);
            MostrarEstado();
        }

#pragma warning disable 0067 // only a reader raises these
        public event EnrollEventHandler OnEnroll;
        public event DeleteEventHandler OnDelete;
        public event FingerEventHandler OnComplete;
        public event FingerEventHandler OnCancelEnroll;
        public event FingerEventHandler OnReaderConnect;
        public event FingerEventHandler OnReaderDisconnect;
        public event FingerEventHandler OnStartEnroll;
        public event FingerEventHandler OnFingerRemove;
        public event FingerEventHandler OnFingerTouch;
        public event SampleQualityEventHandler OnSampleQuality;
#pragma warning restore 0067

        /// <summary>
        /// One bit per enrolled finger: finger 1 is bit 0, finger 10 is bit 9.
        /// </summary>
        public int EnrolledFingerMask
        {
            get { return mascara; }
            set
            {
                mascara = value;
                MostrarEstado();
            }
        }

        public int MaxEnrollFingerCount { get; set; }

        private void MostrarEstado()
        {
            List<string> dedos = new List<string>();
            for (int dedo = 1; dedo <= 10; dedo++)
                if ((mascara & (1 << (dedo - 1))) != 0)
                    dedos.Add(dedo.ToString());
            lblEstado.Text = "No hay lector de huellas conectado." + System.Environment.NewLine
                + "Dedos registrados: " + (dedos.Count == 0 ? "ninguno" : string.Join(", ", dedos));
        }
    }
}
