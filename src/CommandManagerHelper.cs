namespace LicenseManagerViewModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    #endregion

    /// <summary>
    /// Keeps the CanExecuteChanged handlers of the commands as weak references, so that a
    /// command does not keep its subscribers alive.
    /// </summary>
    internal static class CommandManagerHelper
    {
        #region Internal Methods

        /// <summary>
        /// Invokes every handler of the list that is still alive.
        /// </summary>
        /// <param name="handlers">The weak handler list.</param>
        internal static void CallWeakReferenceHandlers(List<WeakReference> handlers)
        {
            foreach (EventHandler handler in LiveHandlers(handlers))
            {
                handler(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Subscribes the live handlers of the list to CommandManager.RequerySuggested.
        /// </summary>
        /// <param name="handlers">The weak handler list.</param>
        internal static void AddHandlersToRequerySuggested(List<WeakReference> handlers)
        {
            foreach (EventHandler handler in LiveHandlers(handlers))
            {
                CommandManager.RequerySuggested += handler;
            }
        }

        /// <summary>
        /// Unsubscribes the live handlers of the list from CommandManager.RequerySuggested.
        /// </summary>
        /// <param name="handlers">The weak handler list.</param>
        internal static void RemoveHandlersFromRequerySuggested(List<WeakReference> handlers)
        {
            foreach (EventHandler handler in LiveHandlers(handlers))
            {
                CommandManager.RequerySuggested -= handler;
            }
        }

        /// <summary>
        /// Adds a weak reference to the handler, creating the list when it is null.
        /// </summary>
        /// <param name="handlers">The weak handler list.</param>
        /// <param name="handler">The handler to add.</param>
        /// <param name="defaultListSize">The first capacity of a new list.</param>
        internal static void AddWeakReferenceHandler(ref List<WeakReference> handlers, EventHandler handler, int defaultListSize)
        {
            if (handlers == null)
            {
                handlers = new List<WeakReference>(defaultListSize);
            }

            handlers.Add(new WeakReference(handler));
        }

        /// <summary>
        /// Removes the handler, and every reference that is no longer alive, from the list.
        /// </summary>
        /// <param name="handlers">The weak handler list.</param>
        /// <param name="handler">The handler to remove.</param>
        internal static void RemoveWeakReferenceHandler(List<WeakReference> handlers, EventHandler handler)
        {
            if (handlers != null)
            {
                handlers.RemoveAll(reference => reference.Target == null || (EventHandler)reference.Target == handler);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes a snapshot of the handlers that are still alive, dropping the dead references.
        /// </summary>
        /// <param name="handlers">The weak handler list.</param>
        /// <returns>The live handlers.</returns>
        private static List<EventHandler> LiveHandlers(List<WeakReference> handlers)
        {
            List<EventHandler> live = new List<EventHandler>();
            if (handlers != null)
            {
                handlers.RemoveAll(reference => reference.Target == null);
                foreach (WeakReference reference in handlers)
                {
                    EventHandler handler = reference.Target as EventHandler;
                    if (handler != null)
                    {
                        live.Add(handler);
                    }
                }
            }

            return live;
        }

        #endregion
    }
}
