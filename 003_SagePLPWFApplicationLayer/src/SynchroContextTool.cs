/*
 * Routes event handlers and actions to one stored SynchronizationContext when there is one, and
 * otherwise runs them directly or starts them asynchronously from the caller. Initialize installs
 * the context on the calling thread and stores the session parameters. Deinitialize clears the
 * stored context and the calling thread's context. The two dispatch methods read this shared
 * static state under the same lock and swallow any exception thrown while dispatching.
 */
using System;
using System.Threading;
using Sage.PL.PWF.Defs;

namespace Sage.PL.PWF.ApplicationLayer
{
    /// <summary>
    /// Narzędzie ustawiające/odczytujące wewnętrzne zmienne oraz wykonujące metodę w wygenerowanym w Web synchroniczny sposób 
    /// </summary>
    public static class SynchroContextTool
    {
        private static SessionParameters sessionParameters = null;
        /// <summary>
        /// Set only when Initialize installs the context itself. If the calling thread already had
        /// a context, this stays null and all dispatch takes the direct path.
        /// </summary>
        private static SynchronizationContext m_synchronizationContext = null;
        private static object lockObj = new object();

        /// <summary>
        /// Inicjalizacja parametrami sesjii kontekstem synchronizacyjnym
        /// </summary>
        /// <param name="syncContext">Kontekst synchronizacyjny</param>
        /// <param name="sessionParameters">Parametry sesji</param>
        public static void Initialize(SynchronizationContext syncContext, SessionParameters sessionParameters)
        {
            lock (lockObj)
            {
                if (syncContext == null)
                    return;

                // A second Initialize with a non-null context throws while this field is set,
                // until Deinitialize clears it.
                if (m_synchronizationContext != null)
                    throw new Exception("Kontekst synchronizacji został już utworzony");

                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(syncContext);
                    m_synchronizationContext = SynchronizationContext.Current;
                }

                // Stored even when no context was captured, so the fallback path in
                // BeginInvokeHandlers can still pass the session id.
                SynchroContextTool.sessionParameters = sessionParameters;
            }
        }

        /// <summary>
        /// Bezpieczne "wyrejestrowanie" się z procesowania eventów na rzecz wątku zaginiętej w Web sesji
        /// </summary>
        public static void Deinitialize()
        {
            lock (lockObj)
            {
                m_synchronizationContext = null;
                // Only the calling thread's context is cleared; other threads keep whatever
                // context they have.
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        /// <summary>
        /// Anonimowe wywołanie eventu w pasujących do eventu wątkach
        /// </summary>
        /// <param name="handler">Lista procedur procesujących zdarzenie</param>
        public static void BeginInvokeHandlers<T>(this EventHandler<T> handler, T eventArgs) where T : EventArgs
        {
            if (handler == null || eventArgs == null)
                return;

            try
            {
                // With a context, the whole multicast handler is posted once, with the context as
                // sender. Without one, each subscriber is started on its own through BeginInvoke,
                // with the session id as sender, or Int32.MinValue when no session parameters were
                // given.
                lock (lockObj)
                    if (m_synchronizationContext != null)
                        m_synchronizationContext.Post(a_state => handler(m_synchronizationContext, eventArgs), null);
                    else
                        foreach (EventHandler<T> one in handler.GetInvocationList())
                            one.BeginInvoke(sessionParameters == null ? Int32.MinValue : sessionParameters.SessionId, eventArgs, null, null);
            }
            catch
            { }
        }

        public static void InvokeAction(Action act)
        {
            if (act == null) { return; }
            try
            {
                // Without a context, the action runs synchronously on the caller's thread while
                // the lock is held.
                lock (lockObj)
                    if (m_synchronizationContext != null)
                        m_synchronizationContext.Post(a_state => { act(); }, null);
                    else
                        act();
            }
            catch { }
        }
    }
}
