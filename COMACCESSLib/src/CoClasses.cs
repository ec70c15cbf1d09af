namespace COMACCESSLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interfaces: each carries the GUID of the default interface it extends, and CoClass
    /// tells the runtime which class "new DataFile()" creates.
    /// </summary>
    [ComImport, Guid("23226DE5-C3FA-11D5-84D5-10C204000000"), CoClass(typeof(DataFileClass))]
    public interface DataFile : IDataFile
    {
    }

    [ComImport, Guid("23226DE8-C3FA-11D5-84D5-10C204000000"), CoClass(typeof(DataRecordClass))]
    public interface DataRecord : IDataRecord
    {
    }

    [ComImport, Guid("23226DEA-C3FA-11D5-84D5-10C204000000"), CoClass(typeof(DataFieldClass))]
    public interface DataField : IDataField
    {
    }

    [ComImport, Guid("BBFBF873-D6B9-4165-8F93-C74D80E15AF4"), CoClass(typeof(CLaunchClass))]
    public interface CLaunch : ICLaunch, _ICLaunchEvents_Event
    {
    }

    /// <summary>
    /// The .NET side of the source interface _ICLaunchEvents: the event provider connects each
    /// handler to the component's connection point.
    /// </summary>
    [ComEventInterface(typeof(_ICLaunchEvents), typeof(_ICLaunchEvents_EventProvider)), ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _ICLaunchEvents_Event
    {
        event _ICLaunchEvents_InitializeEventHandler Initialize;
        event _ICLaunchEvents_TerminateEventHandler Terminate;
        event _ICLaunchEvents_TextChangeEventHandler TextChange;
    }

    /// <summary>
    /// The events of the coclass; the runtime hands each add and remove to the event provider.
    /// </summary>
    public partial class CLaunchClass
    {
        public virtual extern event _ICLaunchEvents_InitializeEventHandler Initialize;
        public virtual extern event _ICLaunchEvents_TerminateEventHandler Terminate;
        public virtual extern event _ICLaunchEvents_TextChangeEventHandler TextChange;
    }

#pragma warning disable CS0465 // the generated Dispose calls Finalize by name
    internal sealed partial class _ICLaunchEvents_EventProvider
    {
        /// <summary>
        /// Withdraws every sink still advised and releases the connection point.
        /// </summary>
        void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    return;
                foreach (_ICLaunchEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
#pragma warning restore CS0465
}
