using System;

//------------------------------------------------------------------------------
namespace FastVSL.Core.Data
//------------------------------------------------------------------------------
{
    #region Base class of container listeners

    /// <summary>
    /// A container listener that ignores every notification. Subclasses override the ones they
    /// need.
    /// </summary>
    public class BasicContainerListener : IContainerListener
    //------------------------------------------------------------------------------
    {
        #region IContainerListener Interface Implementation
        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public virtual void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value)
        {
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public virtual void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value)
        {
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public virtual void ObjectWasRemoved<TKey>(object sender, TKey key, Type type)
        {
        }

        //------------------------------------------------------------------------------
        /// <inheritdoc />
        //------------------------------------------------------------------------------
        public virtual void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type)
        {
        }
        #endregion
    } //End of class
    #endregion
} //End of namespace
