/*
 * A loading bar panel. The image's fill shows the progress, and each Show starts the bar again
 * from empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telvelor.BaseSystem
{
    public class LoadingMgrPanel : MonoBehaviour
    {
        public Image progressImage;

        /// <summary>
        /// Leaves the panel hidden with an empty bar.
        /// </summary>
        public void Init()
        {
            UpdateProgress(0);
            Hide();
        }

        public void Show()
        {
            UpdateProgress(0);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public void UpdateProgress(float progress)
        {
            // fillAmount only shows when the image's type is Filled.
            progressImage.fillAmount = progress;
        }
    }
}
