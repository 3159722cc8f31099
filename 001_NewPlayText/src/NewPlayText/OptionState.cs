/*
 * Shows the choices of the current OptionNode. Entry fades the option group in over 0.2 s and
 * fetches one pooled button per option from CachePool, each labelled with its text and index. A
 * click passes that index to PlayText.GoNextNode. Exit returns every button to the pool and fades
 * the group out.
 */
using DG.Tweening;
using NewPlayText.GraphSpace;
using Telvelor.Framework;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace NewPlayText
{
    public class OptionState : FSMState
    {
        public PlayText playText;

        OptionNode optionNode;
        Tween fadeTween = null;

        /// <summary>
        /// Tracks the pooled buttons so that OnExit can give every one back.
        /// </summary>
        List<GameObject> optionObjs = new List<GameObject>();

        public override void OnEnter(FSMState prevState)
        {
            
            optionNode = playText.currNode as OptionNode;

            if(fadeTween != null)
            {
                fadeTween.Kill();
            }

            fadeTween = playText.OptionGroup.DOFade(1, .2f);
            playText.OptionGroup.interactable = true;
            playText.OptionGroup.blocksRaycasts = true;

            for (int i = 0; i < optionNode.Options.Count; i++)
            {
                // A per-iteration copy is needed because the pool callback may run later and would
                // otherwise see the loop's final value of i.
                int holdingIndex = i;
                string optionText = optionNode.Options[i].Text;

                SingletonBase<CachePool>.I().GetObject(playText.OptionItem, (obj) =>
                {
                    obj.transform.SetParent(playText.OptionHolder, false);
                    obj.GetComponent<OptionButton>().Display(optionText, holdingIndex, (x) => OnOptionButtonClick(x));
                    // Places the button at its option index among OptionHolder's children so that
                    // the on-screen order follows Options.
                    obj.transform.SetSiblingIndex(holdingIndex);
                    optionObjs.Add(obj);
                });
            }
        }

        public override void OnExit(FSMState nextState)
        {
            foreach (GameObject obj in optionObjs)
            {
                SingletonBase<CachePool>.I().PutObject(playText.OptionItem, obj);
            }
            optionObjs.Clear();
            if (fadeTween != null)
            {
                fadeTween.Kill();
            }
            playText.OptionGroup.DOFade(0, .2f);
            playText.OptionGroup.interactable = false;
            playText.OptionGroup.blocksRaycasts = false;
        }

        public override void Update()
        {
            
        }

        void OnOptionButtonClick(int optionIndex)
        {
            //选择选项_后，播放对应的对话
            Debug.Log("Go Next");
            playText.GoNextNode(optionIndex);
        }
    }
    public class OptionDisplayer
    {

    }
}
