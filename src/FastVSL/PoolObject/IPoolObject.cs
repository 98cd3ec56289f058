namespace FastVSL.PoolObject
{
    /// <summary>
    /// An object a PoolManager keeps in the group named by Group.
    /// </summary>
    public interface IPoolObject<TKey>
    {
        TKey Group { get; }

        void Create();

        void OnPush();

        void FailedPush();
    }
}
