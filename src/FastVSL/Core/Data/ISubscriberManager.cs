using System;

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data
//------------------------------------------------------------------------------
{
    #region Interface of a subscriber manager

    /// <summary>
    /// Keeps the listeners of a container per value type and dispatches the container's
    /// notifications to them on the main thread.
    /// </summary>
    public interface ISubscriberManager
    //------------------------------------------------------------------------------
    {
        void Subscribe<TValue>(IContainerListener listener);

        void Unsubcribe<TValue>(IContainerListener listener);

        void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value, Type type);

        void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value, Type type);

        void ObjectWasRemoved<TKey>(object sender, TKey key, Type type);

        void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type);
    } //End of interface
    #endregion
} //End of namespace
