/*
 * Shows the message when the popup starts, then destroys its own GameObject after lifeTime
 * seconds, using a coroutine that waits in scaled game time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineSlidesList
{
    public class PopupTimeError : MonoBehaviour
    {
        [SerializeField] private Text textObject;
        [SerializeField] private float lifeTime = 2.0f;
        [SerializeField] private string message = "Incorrect time!";

        private void Start()
        {
            textObject.text = message;

            StartCoroutine(DestroyPopup());
        }

        private IEnumerator DestroyPopup()
        {
            yield return new WaitForSeconds(lifeTime);
            Destroy(gameObject);
        }
    }
}
