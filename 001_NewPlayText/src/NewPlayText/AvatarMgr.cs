/*
 * Drives character portraits in a dialogue UI, with DOTween handling every fade and slide. Each
 * AvatarReference is a fixed slot set up in the inspector. Awake indexes the slots by position,
 * and a second dictionary tracks which speaker holds which slot. ShowAvatar swaps a shown
 * speaker's sprite, moves them to another slot, or fades a new speaker in and evicts the slot's
 * previous holder. HideAvatar and ClearAvatar fade speakers out, and SetCurrentDialogTalkingPerson
 * tints the portraits to mark who is speaking.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using NewPlayText.GraphSpace;
using UnityEngine;
using UnityEngine.UI;

namespace NewPlayText {
    public class AvatarMgr : MonoBehaviour {
        public List<AvatarReference> avatarSetups = new List<AvatarReference>();
        public Color DarkColor = Color.grey;
        private Dictionary<AvatarPosition, AvatarReference> posReferences = new Dictionary<AvatarPosition, AvatarReference>();
        /// <summary>
        /// Speaker to slot; FreeSlot runs before every Add, so no slot is held by two speakers.
        /// </summary>
        private Dictionary<TalkingPerson, AvatarReference> talkingPersonPairAvatar = new Dictionary<TalkingPerson, AvatarReference>();

        void Awake() {
            // A duplicate position in avatarSetups makes Dictionary.Add throw here.
            foreach (var sector in avatarSetups)
                posReferences.Add(sector.position, sector);
        }

        public void SetCurrentDialogTalkingPerson(TalkingPerson talkingPerson) {
            foreach (var talking in talkingPersonPairAvatar.Keys) {
                if (talkingPersonPairAvatar[talking].darkFilterTween != null)
                    talkingPersonPairAvatar[talking].darkFilterTween.Kill();
                // Each mapped portrait gets a 0.3s tint, white for the given speaker and DarkColor
                // for the rest, so a speaker not on screen darkens them all. The earlier tint is
                // killed first so two tweens never fight over the color.
                talkingPersonPairAvatar[talking].darkFilterTween = talkingPersonPairAvatar[talking].avatarImg.DOColor(talking == talkingPerson ? Color.white : DarkColor, 0.3f);
            }
        }

        // Avatar
        public void ShowAvatar(TalkingPerson tPerson, ExpressionData expression, AvatarPosition avatarPosition, AvatarAnimation avatarAnimation, bool isFastForward) {
            //same speaker different pos
            if (talkingPersonPairAvatar.ContainsKey(tPerson) && talkingPersonPairAvatar[tPerson].position != avatarPosition) {
                ShiftAndMove(tPerson, talkingPersonPairAvatar[tPerson], posReferences[avatarPosition], expression.avatarSprite, isFastForward);
                return;
            }
            //same speaker same pos
            if (talkingPersonPairAvatar.ContainsKey(tPerson)) {
                talkingPersonPairAvatar[tPerson].avatarImg.sprite = expression.avatarSprite;
                return;
            }
            var newPlaceAvatar = posReferences[avatarPosition];
            // Killing here cancels any fade-out left by HideAvatar, which drops the mapping before
            // its fade ends.
            if (newPlaceAvatar.fadeInTween != null)
                newPlaceAvatar.fadeInTween.Kill();
            if (isFastForward)
                newPlaceAvatar.canvasGroup.alpha = 1;
            else {
                newPlaceAvatar.fadeInTween = newPlaceAvatar.canvasGroup.DOFade(1, 0.4f);
                if (avatarAnimation == AvatarAnimation.FadeLeft)
                    MoveFrom(false, newPlaceAvatar);
                else if (avatarAnimation == AvatarAnimation.FadeRight)
                    MoveFrom(true, newPlaceAvatar);
            }
            newPlaceAvatar.avatarImg.sprite = expression.avatarSprite;
            // Evicts whoever held this slot; the evicted speaker is no longer tracked and their
            // portrait is simply replaced.
            FreeSlot(newPlaceAvatar);
            talkingPersonPairAvatar.Add(tPerson, newPlaceAvatar);
        }

        private void MoveFrom(bool isFromRight, AvatarReference reference) {
            // Completing first snaps the rect to its resting spot, so pos is the real home and not
            // a mid-slide point. For example, with home x at 500, a slide from the right starts at
            // 700 and tweens back to 500 over 0.5s.
            if (reference.moveTween != null)
                reference.moveTween.Complete();
            var pos = reference.avatarRect.position;
            reference.avatarRect.position = new Vector3(reference.avatarRect.position.x + (isFromRight ? 200 : -200), reference.avatarRect.position.y, reference.avatarRect.position.z);
            reference.moveTween = reference.avatarRect.DOMove(pos, 0.5f);
        }

        private void ShiftAndMove(TalkingPerson tPerson, AvatarReference oldPlace, AvatarReference newPlace, Sprite sprite, bool isFastForward) {
            // Finishing the old slot's tweens leaves its alpha and rect at their end values before
            // they are overwritten.
            if (talkingPersonPairAvatar[tPerson].fadeInTween != null)
                talkingPersonPairAvatar[tPerson].fadeInTween.Complete();
            if (talkingPersonPairAvatar[tPerson].moveTween != null)
                talkingPersonPairAvatar[tPerson].moveTween.Complete();
            talkingPersonPairAvatar.Remove(tPerson);
            FreeSlot(newPlace);
            if (newPlace.moveTween != null)
                newPlace.moveTween.Complete();
            // A hide still fading this slot out would otherwise take the moved avatar down with it.
            if (newPlace.fadeInTween != null)
                newPlace.fadeInTween.Kill();
            oldPlace.canvasGroup.alpha = 0;
            newPlace.avatarImg.sprite = sprite;
            newPlace.canvasGroup.alpha = 1;
            if (!isFastForward) {
                // The move was completed above, so pos is this slot's home, and the portrait
                // slides there from the old slot's spot.
                var pos = newPlace.avatarRect.position;
                newPlace.avatarRect.position = oldPlace.avatarRect.position;
                newPlace.moveTween = newPlace.avatarRect.DOMove(pos, 0.5f);
            }
            talkingPersonPairAvatar.Add(tPerson, newPlace);
        }

        // The speaker who held the slot gives it up to the one taking it.
        private void FreeSlot(AvatarReference slot) {
            // The keys are copied because removing from a dictionary while enumerating it throws.
            foreach (var key in new List<TalkingPerson>(talkingPersonPairAvatar.Keys))
                if (talkingPersonPairAvatar[key] == slot)
                    talkingPersonPairAvatar.Remove(key);
        }

        public void HideAvatar(TalkingPerson tPerson, bool isFastForward) {
            if (!talkingPersonPairAvatar.ContainsKey(tPerson))
                return;
            var hideAvatar = talkingPersonPairAvatar[tPerson];
            if (hideAvatar.fadeInTween != null)
                hideAvatar.fadeInTween.Kill();
            if (isFastForward)
                hideAvatar.canvasGroup.alpha = 0;
            else
                hideAvatar.fadeInTween = hideAvatar.canvasGroup.DOFade(0, 0.4f);
            // The entry is removed at once while the 0.4s fade runs, and fadeInTween still holds
            // that fade-out.
            talkingPersonPairAvatar.Remove(tPerson);
        }

        public void ClearAvatar() {
            // Keys are copied since HideAvatar removes entries, and every speaker is hidden
            // instantly.
            foreach (var key in new List<TalkingPerson>(talkingPersonPairAvatar.Keys))
                HideAvatar(key, true);
        }
    }

    [Serializable]
    public class AvatarReference {
        public AvatarPosition position;
        public RectTransform avatarRect;
        public Image avatarImg;
        public CanvasGroup canvasGroup;
        /// <summary>
        /// Runtime tween handles for this slot, kept so a new tween can kill or complete the last
        /// one.
        /// </summary>
        [HideInInspector] public Tween darkFilterTween;
        [HideInInspector] public Tween moveTween;
        [HideInInspector] public Tween fadeInTween;
    }
}
