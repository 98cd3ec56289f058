/*
 * Keeps a list of container listeners for each type and passes container events on to them.
 * Subscribe and Unsubcribe key the lists by the generic TValue, but each event method looks
 * listeners up by its Type argument. A listener therefore hears an event only when that argument
 * is exactly the type it subscribed with. Notify copies the matching list and hands the loop to
 * Utils.TaskUtil.RunInMainThread, which calls the wrapped event method on every copied listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data.Containers.Detail
//------------------------------------------------------------------------------
{
    #region Sealed class implementing ISubscriberManager interface

    /// <summary>
    /// Class implementing ISubscriberManager interface.
    /// It stores subscribers and send them notifications by the Notify method.
    /// </summary>
    public sealed class SubscriberManager : ISubscriberManager
    {
        #region Private Fields
        //------------------------------------------------------------------------------
        private readonly Hashtable _subscribers = new Hashtable();
        #endregion

        #region External Methods
        //------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriberManager"/> class.
        /// </summary>
        //------------------------------------------------------------------------------
        public SubscriberManager()
        {
        }
        #endregion

        #region ISubscriberManager Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Subscribe<TValue>(IContainerListener listener)
        {
            // The Hashtable indexer gives null for a type nobody has subscribed to, and the
            // as-cast keeps it null, so the first subscriber for a type creates that type's list.
            IList<IContainerListener> listeners = _subscribers[typeof(TValue)] as IList<IContainerListener>;
            if (listeners == null)
            {
                listeners = new List<IContainerListener>();
                _subscribers[typeof(TValue)] = listeners;
            }
            // There is no duplicate check, so a listener subscribed twice is stored twice and gets
            // each event twice.
            listeners.Add(listener);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void Unsubcribe<TValue>(IContainerListener listener)
        {
            IList<IContainerListener> listeners = _subscribers[typeof(TValue)] as IList<IContainerListener>;
            if (listeners != null)
            {
                // List.Remove drops only the first matching entry and does nothing when the
                // listener is absent, so a listener subscribed twice needs two calls.
                listeners.Remove(listener);
            }
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value, Type type)
        {
            // Only sender, key and value reach the listener; type only picks which list is
            // notified.
            Notify((listener) => listener.ObjectWasAdded(sender, key, value), type);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value, Type type)
        {
            #region Precondition Assertions
            #endregion
            Notify((listener) => listener.ObjectWasModified(sender, key, value), type);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void ObjectWasRemoved<TKey>(object sender, TKey key, Type type)
        {
            // Unlike the added and modified events, the removal event passes type on to the
            // listener as well.
            Notify((listener) => listener.ObjectWasRemoved(sender, key, type), type);
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type)
        {
            Notify((listener) => listener.ObjectDidError(sender, key, error, type), type);
        }
        #endregion

        #region Private Methods
        //------------------------------------------------------------------------------
        private void Notify(Action<IContainerListener> action, Type type)
        {
            // An event for a type with no subscribers returns here without scheduling anything.
            IList<IContainerListener> listeners = _subscribers[type] as IList<IContainerListener>;
            if (listeners == null)
            {
                return;
            }

            //Clone the list in case something wants to unsubscibe during notification loop
            List<IContainerListener> clonedList = listeners.ToList();
            // The copy is made on the calling thread, so a listener subscribed or removed after
            // this point does not change who receives this event.
            Utils.TaskUtil.RunInMainThread(() => clonedList.ForEach(action.Invoke));
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
