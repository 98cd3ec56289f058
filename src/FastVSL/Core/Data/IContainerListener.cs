using System;

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data
//------------------------------------------------------------------------------
{
    #region Interface of a container listener

    /// <summary>
    /// Receives the changes of the types it subscribed to (ISubscriberManager.Subscribe), on the
    /// main thread. The sender is the container that stored the value.
    /// </summary>
    public interface IContainerListener
    //------------------------------------------------------------------------------
    {
        void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value);

        void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value);

        void ObjectWasRemoved<TKey>(object sender, TKey key, Type type);

        void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type);
    } //End of interface
    #endregion
} //End of namespace
