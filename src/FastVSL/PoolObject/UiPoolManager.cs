/*
 * Keeps one scene-wide pool of UI objects, keyed by each object's Group string, and parents all
 * instances under a single container. Awake publishes the static Instance and builds the pool.
 * PopOrCreate reuses a pooled instance of the prefab's group when one exists and otherwise
 * instantiates a new one. Push returns an object to its group and reparents it under the
 * container.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FastVSL.PoolObject
{
    public sealed class UiPoolManager : UIBehaviour
    {
        [SerializeField]
        private RectTransform _container;

        public int MaxInstanceCount = 128;
        public static UiPoolManager Instance { get; private set; }

        private PoolManager<string, UiPoolObject> _poolManagerInstance;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
            // The capacity is read only once here, so MaxInstanceCount has to be set, for example
            // in the inspector, before Awake runs.
            _poolManagerInstance = new PoolManager<string, UiPoolObject>(MaxInstanceCount);
        }

        public void Push(UiPoolObject poolObject)
        {
            Push(poolObject.Group, poolObject);
        }

        private void Push(string groupKey, UiPoolObject poolObject)
        {
            _poolManagerInstance.Push(groupKey, poolObject);
            poolObject.transform.SetParent(_container, false);
        }

        public T PopOrCreate<T>(T prefab) where T : UiPoolObject
        {
            T result = _poolManagerInstance.Pop<T>(prefab.Group);

            if (result == null)
            {
                result = CreateObject(prefab);
                // Create is called only on freshly instantiated objects; an instance taken from
                // the pool is returned as the pool hands it back.
                result.Create();
            }

            return result;
        }

        private T CreateObject<T>(T prefab) where T : UiPoolObject
        {
            GameObject instance = Instantiate(prefab.gameObject, _container, false);
            T result = instance.GetComponent<T>();
            // Copying the prefab's name keeps the default Group, which is the object name, equal
            // to the prefab's group, so the instance is pushed back into the group it was popped
            // from.
            result.name = prefab.name;
            return result;
        }
    }
}
