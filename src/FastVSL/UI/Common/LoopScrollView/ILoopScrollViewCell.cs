using UnityEngine;

namespace FastVSL.UI.Common.LoopScrollView
{
    /// <summary>
    /// A cell of a LoopScrollViewController; cells with the same ReuseIdentifier share a pool (null
    /// is the default pool).
    /// </summary>
    public interface ILoopScrollViewCell
    {
        Transform View { get; }
        string ReuseIdentifier { get; }
        LoopScrollViewController Controller { get; set; }
    }
}
