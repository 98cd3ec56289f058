/*
 * Base component for pooled UI objects: it caches its RectTransform in Awake, uses its GameObject
 * name as its group unless overridden, activates on Create, deactivates on push, and destroys
 * itself when a push fails.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FastVSL.PoolObject
{
    public class UiPoolObject : UIBehaviour, IPoolObject<string>
    {
        protected RectTransform UiTransform;

        public virtual string Group => name;

        protected override void Awake()
        {
            base.Awake();
            UiTransform = GetComponent<RectTransform>();
        }

        public virtual void Create()
        {
            gameObject.SetActive(true);
        }

        public virtual void OnPush()
        {
            gameObject.SetActive(false);
        }

        public void FailedPush()
        {
            Debug.Log("FailedPush");
            Destroy(gameObject);
        }
    }
}
