/*
 * Receives the three _ICLaunchEvents callbacks and forwards each one to the delegate in its
 * matching public field, skipping the call when that field is null.
 */
using System.Runtime.InteropServices;

namespace COMACCESSLib
{
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _ICLaunchEvents_SinkHelper : _ICLaunchEvents
    {
        public _ICLaunchEvents_InitializeEventHandler m_InitializeDelegate;
        public _ICLaunchEvents_TerminateEventHandler m_TerminateDelegate;
        public _ICLaunchEvents_TextChangeEventHandler m_TextChangeDelegate;
        public int m_dwCookie;
        public void Initialize()
        {
            // A null field means no handler is attached, so the callback returns without effect
            // instead of throwing.
            if (m_InitializeDelegate != null)
            {
                m_InitializeDelegate();
                return;
            }
        }

        public void Terminate()
        {
            if (m_TerminateDelegate != null)
            {
                m_TerminateDelegate();
                return;
            }
        }

        public void TextChange()
        {
            if (m_TextChangeDelegate != null)
            {
                m_TextChangeDelegate();
                return;
            }
        }

        /// <summary>
        /// The internal constructor keeps creation inside this assembly and starts with every
        /// delegate null and m_dwCookie at 0.
        /// </summary>
        internal _ICLaunchEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_InitializeDelegate = null;
            m_TerminateDelegate = null;
            m_TextChangeDelegate = null;
        }
    }
}
