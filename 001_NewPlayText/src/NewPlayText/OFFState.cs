/*
 * Hides the whole dialogue UI while no node is playing: entry fades AllDialogRelated to 0 over 0.5
 * s and blocks clicks and interaction, and exit fades it back to 1 and restores both.
 */
using DG.Tweening;
using Telvelor.Framework;
using UnityEngine;

namespace NewPlayText
{
    public class OFFState : FSMState
    {
        public PlayText playText;

        Tween AllRelatedFadeTween;
        public override void OnEnter(FSMState prevState)
        {
            // Killing a still-running fade first keeps the opposite fade from fighting it when the
            // state is left and re-entered quickly.
            if(AllRelatedFadeTween != null)
            {
                AllRelatedFadeTween.Kill();
            }

            AllRelatedFadeTween = playText.AllDialogRelated.DOFade(0, .5f);
            playText.AllDialogRelated.blocksRaycasts = false;
            playText.AllDialogRelated.interactable = false;
        }

        public override void OnExit(FSMState nextState)
        {
            if (AllRelatedFadeTween != null)
            {
                AllRelatedFadeTween.Kill();
            }
            AllRelatedFadeTween = playText.AllDialogRelated.DOFade(1, .5f);
            playText.AllDialogRelated.blocksRaycasts = true;
            playText.AllDialogRelated.interactable = true;
        }

        public override void Update()
        {
            
        }

    }
}
