using UnityEngine;

namespace FastVSL.Pool
{
    /// <summary>
    /// Makes a new object when the pool is empty.
    /// </summary>
    public interface ICreatorOfPoolObject
    {
        GameObject CreateListViewCell();
    }
}
