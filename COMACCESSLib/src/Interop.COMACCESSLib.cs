/*
 * Bridges COM connection-point events to three .NET events: Initialize, Terminate and TextChange.
 * The constructor only stores the container, and the first subscription calls Init to look up the
 * connection point and create the sink list. Each add advises its own sink helper and keeps the
 * cookie it gets back. Each remove unadvises the first helper with an equal delegate, and if that
 * helper was the last one it releases the connection point, so a later add runs Init again. Every
 * accessor locks on the instance while it touches the shared fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.Permissions;

namespace COMACCESSLib
{
    // ----------------------------------
    // Summary:
    //     Provides access to the member that raises an event.
    [ComVisible(false)]
    internal sealed partial class _ICLaunchEvents_EventProvider : _ICLaunchEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once by the constructor and used only by Init to look up the connection point.
        /// </summary>
        IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// Holds one sink helper for each subscribed delegate, across all three events; it is null
        /// before the first add and again after the last remove.
        /// </summary>
        System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Null means no subscription is active; each add accessor tests it to decide whether Init
        /// must run first.
        /// </summary>
        IConnectionPoint m_ConnectionPoint;

        void Init()
        {
            IConnectionPoint pCP;
            // These 16 bytes form the interface identifier that FindConnectionPoint is asked for.
            Guid eventsGuid = new Guid(new byte[] {0xc1, 0xd0,
                        0x56, 0xd9,
                        0x3c, 0x81,
                        0xf0, 0x47,
                        0x84, 0x6f,
                        0x66, 0x21,
                        0x15, 0xa9,
                        0x14, 0xe5});
            // m_ConnectionPoint is assigned only after this call returns.
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out pCP);
            m_ConnectionPoint = pCP;
            // A fresh list is made each time Init runs, because removing the last helper sets the
            // list to null.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public event COMACCESSLib._ICLaunchEvents_InitializeEventHandler Initialize
        {
            add
            {
                lock (this)
                {
                    _ICLaunchEvents_SinkHelper sinkHelper;
                    int cookie;
                    // Attaches to the source on the first subscription, or on the first one after
                    // every helper has been removed.
                    if (m_ConnectionPoint == null)
                        Init();
                    sinkHelper = new _ICLaunchEvents_SinkHelper();
                    cookie = 0;
                    // Every add advises a separate helper, so subscribing the same delegate twice
                    // yields two helpers and two cookies.
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    // The cookie is the only handle that remove has for Unadvise.
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_InitializeDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers != null)
                    {
                        int count;
                        count = m_aEventSinkHelpers.Count;
                        // count is read before the loop, and the break after RemoveAt stops the
                        // loop from reading the indexes that the removal shifted.
                        for (int i = 0; i < count; ++i)
                        {
                            _ICLaunchEvents_SinkHelper sinkHelper;
                            sinkHelper = (_ICLaunchEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // Each call removes only the first matching helper, so a delegate
                            // added twice needs two removes.
                            if (sinkHelper.m_InitializeDelegate != null && sinkHelper.m_InitializeDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // count is the size before removal, so 1 means the list is now
                                // empty. For example, with Initialize and TextChange each
                                // subscribed once, removing Initialize sees count 2 and the
                                // connection stays open; removing TextChange afterwards sees count
                                // 1 and releases it.
                                if (count == 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        public event COMACCESSLib._ICLaunchEvents_TerminateEventHandler Terminate
        {
            add
            {
                lock (this)
                {
                    // Same steps as Initialize's add, but the delegate goes into the Terminate
                    // slot of a new helper.
                    _ICLaunchEvents_SinkHelper sinkHelper;
                    int cookie;
                    if (m_ConnectionPoint == null)
                        Init();
                    sinkHelper = new _ICLaunchEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_TerminateDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    // Removal checks only helpers whose Terminate slot is set, so an equal
                    // delegate subscribed to another event is left alone.
                    if (m_aEventSinkHelpers != null)
                    {
                        int count;
                        count = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; ++i)
                        {
                            _ICLaunchEvents_SinkHelper sinkHelper;
                            sinkHelper = (_ICLaunchEvents_SinkHelper)m_aEventSinkHelpers[i];
                            if (sinkHelper.m_TerminateDelegate != null && sinkHelper.m_TerminateDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (count == 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        public event COMACCESSLib._ICLaunchEvents_TextChangeEventHandler TextChange
        {
            add
            {
                lock (this)
                {
                    // Same steps as Initialize's add, storing the delegate in the TextChange slot.
                    _ICLaunchEvents_SinkHelper sinkHelper;
                    int cookie;
                    if (m_ConnectionPoint == null)
                        Init();
                    sinkHelper = new _ICLaunchEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_TextChangeDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers != null)
                    {
                        int count;
                        count = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; ++i)
                        {
                            _ICLaunchEvents_SinkHelper sinkHelper;
                            sinkHelper = (_ICLaunchEvents_SinkHelper)m_aEventSinkHelpers[i];
                            // Matching uses delegate equality, so a new delegate for the same
                            // method and target also matches.
                            if (sinkHelper.m_TextChangeDelegate != null && sinkHelper.m_TextChangeDelegate.Equals(value))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (count == 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        // ----------------------------------
        // Summary:
        //     Instantiates a new instance of the calling object.
        // 
        // Parameters:
        //   cc:
        //     A top-level interface that manages a connection-point container object.
        public _ICLaunchEvents_EventProvider(object cc)
        {
            // The cast throws if cc does not implement IConnectionPointContainer; no connection is
            // made until the first add.
            m_ConnectionPointContainer = (IConnectionPointContainer)cc;
        }

        // ----------------------------------
        // Summary:
        //     Advises the component to release resources.
        public void Dispose()
        {
            // Calls Finalize directly, then GC.SuppressFinalize keeps the runtime from calling it
            // again later.
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
