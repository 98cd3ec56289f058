//------------------------------------------------------------------------------
namespace FastVSL.Core.Data
//------------------------------------------------------------------------------
{
    #region Interface of a container delegate

    /// <summary>
    /// Supplies models a container is asked for but does not hold.
    /// </summary>
    public interface IContainerDelegate
    //------------------------------------------------------------------------------
    {
        /// <summary>
        /// Asked to supply a model of type TValue to the sender (for example by asking the user).
        /// Returns true when it will answer.
        /// </summary>
        bool RequestModel<TValue>(IContainer sender);
    } //End of interface
    #endregion
} //End of namespace
