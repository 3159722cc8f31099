/*
 * Follows GameManager.OnShowGameMenuUI while enabled and switches a CanvasGroup's alpha, raycast
 * blocking and interactivity together.
 */
using UnityEngine;
using UnityEngine.UI;
//Show/Hide the InGame Menu
namespace Telvelor.BaseSystem
{
    public class InGameMenuUICTRL : MonoBehaviour
    {
        public CanvasGroup canvasGroup = null;

        /// <summary>
        /// Unsubscribing in OnDisable keeps the static delegate from calling a disabled or
        /// destroyed controller.
        /// </summary>
        private void OnEnable()
        {
            GameManager.OnShowGameMenuUI += OnShowGameMenuUI;
        }

        private void OnDisable()
        {
            GameManager.OnShowGameMenuUI -= OnShowGameMenuUI;
        }

        /// <summary>
        /// Toggling the CanvasGroup instead of the GameObject keeps this component enabled, and so
        /// still subscribed.
        /// </summary>
        void OnShowGameMenuUI(bool isShow)
        {
            if (isShow)
            {
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
            }
            else
            {
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
            }
        }
    }
}
