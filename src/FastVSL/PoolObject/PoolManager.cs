using System.Collections.Generic;

namespace FastVSL.PoolObject
{
    /// <summary>
    /// Keeps pushed objects by group, at most maxInstanceCount of them in all; an object pushed
    /// beyond that is refused through FailedPush.
    /// </summary>
    public class PoolManager<TKey, TValue> where TValue : class, IPoolObject<TKey>
    {
        private readonly Dictionary<TKey, Stack<TValue>> _groups = new Dictionary<TKey, Stack<TValue>>();
        private readonly int _maxInstanceCount;
        private int _count;

        public PoolManager(int maxInstanceCount)
        {
            _maxInstanceCount = maxInstanceCount;
        }

        public void Push(TKey group, TValue poolObject)
        {
            if (_count >= _maxInstanceCount)
            {
                poolObject.FailedPush();
                return;
            }

            Stack<TValue> stack;
            if (!_groups.TryGetValue(group, out stack))
            {
                _groups.Add(group, stack = new Stack<TValue>());
            }

            stack.Push(poolObject);
            ++_count;
            poolObject.OnPush();
        }

        /// <summary>
        /// Returns null when the group holds nothing; a popped object is made active again.
        /// </summary>
        public T Pop<T>(TKey group) where T : class, TValue
        {
            Stack<TValue> stack;
            if (!_groups.TryGetValue(group, out stack) || stack.Count == 0)
            {
                return null;
            }

            --_count;
            TValue result = stack.Pop();
            result.Create();
            return result as T;
        }
    }
}
