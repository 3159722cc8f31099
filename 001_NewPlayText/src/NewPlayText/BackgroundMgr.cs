/*
 * Swaps the background through black: a 0.3s tint to black, then on completion the new sprite and
 * a 0.3s tint back to white. A null sprite leaves it black.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NewPlayText {
    public class BackgroundMgr : MonoBehaviour {
        public Image BackgroundImg;
        private Tween fadeTween;
        public void SetImg(Sprite sprite) {
            if (fadeTween != null)
                fadeTween.Kill();
            fadeTween = BackgroundImg.DOColor(Color.black, 0.3f);
            fadeTween.onComplete = () => {
                if (sprite != null) {
                    BackgroundImg.sprite = sprite;
                    fadeTween = BackgroundImg.DOColor(Color.white, 0.3f);
                }
            };
        }
    }
}
