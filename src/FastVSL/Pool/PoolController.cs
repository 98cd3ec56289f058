/*
 * Recycles GameObjects in first-in, first-out order. GetObject reuses a returned object or asks
 * the creator for a new cell, and ReturnObject queues an object and moves it under the root
 * transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

namespace FastVSL.Pool
{
    [System.Serializable]
    public class PoolController
    {
        private readonly Queue<GameObject> _pool;
        private readonly Transform _rootTransform;
        private readonly ICreatorOfPoolObject _parent;

        public PoolController([NotNull] ICreatorOfPoolObject parent, [NotNull] Transform rootTransform)
        {
            _pool = new Queue<GameObject>();
            _parent = parent;
            _rootTransform = rootTransform;
        }

        public virtual GameObject GetObject(int indexOfObject)
        {
            // indexOfObject is not used; which object comes back depends only on queue order.
            return _pool.Count > 0 ? _pool.Dequeue() : _parent.CreateListViewCell();
        }

        public virtual void ReturnObject(Transform objectTransform)
        {
            _pool.Enqueue(objectTransform.gameObject);
            // Passing false keeps the local position, rotation and scale values rather than the
            // world ones.
            objectTransform.SetParent(_rootTransform, false);
        }
    }
}
