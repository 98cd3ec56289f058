/*
 * Slides a settings button in or out by animating the right padding of a HorizontalLayoutGroup
 * between -50 (hidden) and 0 (shown), moving by moveStep each frame. ShowSettingsButton and
 * HideSettingsButton only set the target direction. _isRunning keeps it to one coroutine, and that
 * coroutine reads _moveType on every step, so a call made mid-animation reverses it instead of
 * starting a second one.
 */
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace FastVSL.UI.Dashboard
{
    public class ProjectElementControllButton : MonoBehaviour
    {
        private const float _SHOW_OFFSET = 0.0f;
        private const float _HIDE_OFFSET = -50f;
        
        [SerializeField]
        private HorizontalLayoutGroup horizontalLayoutGroup;
        
        [SerializeField]
        private RectTransform settingButtonTransform;
        
        [SerializeField]
        private float moveStep = 5.5f;
        
        private bool _isRunning;
        private SettingsButtonMoveType _moveType;
        
        [UsedImplicitly]
        public void ShowSettingsButton()
        {
            _moveType = SettingsButtonMoveType.Show;
            if (!_isRunning)
            {
                StartCoroutine(ShowHideSettingButton());
            }
        }
        [UsedImplicitly]
        public void HideSettingsButton()
        {   
            _moveType = SettingsButtonMoveType.Hide;
            if (!_isRunning)
            {
                StartCoroutine(ShowHideSettingButton());
            }
        }

        private System.Collections.IEnumerator ShowHideSettingButton()
        {
            _isRunning = true;

            bool finishMove = false;
            yield return new WaitForEndOfFrame();
            
            // The animation starts from the current padding, so a reversal continues from wherever
            // the button is.
            float offset = horizontalLayoutGroup.padding.right;
            
            while (!finishMove)
            {
                if (_moveType == SettingsButtonMoveType.Show && offset < _SHOW_OFFSET)
                {
                    // Example: hiding from 0 with a step of 5.5 reaches -50 after 10 frames,
                    // because MoveTowards clamps the last step. The padding is an int, so each
                    // value is rounded.
                    offset = Mathf.MoveTowards (offset, _SHOW_OFFSET, moveStep);
                    yield return new WaitForEndOfFrame();
                    horizontalLayoutGroup.padding.right = Mathf.RoundToInt(offset);
                    // The padding change appears only after the layout is rebuilt.
                    LayoutRebuilder.MarkLayoutForRebuild(settingButtonTransform);
                }
				else if (_moveType == SettingsButtonMoveType.Hide && offset > _HIDE_OFFSET) {

                    offset = Mathf.MoveTowards (offset, _HIDE_OFFSET, moveStep);
                    yield return new WaitForEndOfFrame();
					horizontalLayoutGroup.padding.right = Mathf.RoundToInt(offset);
					LayoutRebuilder.MarkLayoutForRebuild (settingButtonTransform);
				}
            else
                {
                    // The loop ends once the padding reaches the target for the current direction.
                    // A later Show or Hide call starts a new coroutine.
                    finishMove = true;
                }
            }
            _isRunning = false;
        }

        private enum SettingsButtonMoveType
        {
            Show,
            Hide
        }
    }
}
