/*
 * Runs one dialogue line while the state machine sits on a DialogueNode. On entry it starts typing
 * the node's text, hands the speaker to AvatarMgr, and shows or hides the name panel according to
 * the player's language. Each frame it advances the typing and shows the continue pointer only
 * once the text has ended. It turns Return, Space or a left click into either a skip or a move to
 * the next node.
 */
using NewPlayText.GraphSpace;
using Telvelor.BaseSystem;
using Telvelor.Framework;
using System;
using UnityEngine;

namespace NewPlayText
{
    [Serializable]
    public class DialogState : FSMState
    {
        public PlayText playText;
        DialogueNode dialogueNode;
        /// <summary>
        /// Created once and reused for every line; OnEnter calls Setup again each time.
        /// </summary>
        TextDisplayer textDisplayer = new TextDisplayer();

        public override void OnEnter(FSMState prevState)
        {
            // PlayText enters this state only when currNode is a DialogueNode, so the cast is not
            // null here.
            dialogueNode = playText.currNode as DialogueNode;

            //Playing Text
            textDisplayer.Setup(playText.DisplayText, playText.TypingSpeed);
            textDisplayer.StartPlayText(dialogueNode.currDialogText, () => { });

            //角色设置
            playText.AvatarMgr.SetCurrentDialogTalkingPerson(dialogueNode.TalkingPerson);

            //Name相关
            if (dialogueNode.TalkingPerson.IsShowName)
            {
                playText.NameDisplay.alpha = 1f;
                // A language other than these two cases leaves NameText showing its previous
                // string while the panel stays visible.
                switch (GameManager.curSettings.Language)
                {
                    case PlayerSettings.LanguageEnum.English:
                        playText.NameText.text = dialogueNode.TalkingPerson.Name_enUS;
                        break;
                    case PlayerSettings.LanguageEnum.ChineseSimplified:
                        playText.NameText.text = dialogueNode.TalkingPerson.Name_zhCN;
                        break;
                }
            }
            else
            {
                playText.NameDisplay.alpha = 0f;
            }
        }

        public override void OnExit(FSMState nextState)
        {
            playText.PointerCanvas.alpha = 0f;
        }

        public override void Update()
        {
            textDisplayer.UpdateTick(Time.deltaTime);
            if (textDisplayer.status == TextDisplayer.Status.TextEnd)
            {
                playText.PointerCanvas.alpha = 1f;
            }
            else
            {
                playText.PointerCanvas.alpha = 0f;
            }

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
            {
                OnUserInput();
            }
        }

        void OnUserInput()
        {
            // The first press while text is still typing only skips ahead; a press after the text
            // has ended calls GoNextNode.
            if (textDisplayer.status == TextDisplayer.Status.TextEnd)
            {
                playText.GoNextNode();
            }
            else
            {
                textDisplayer.StartSkipping();
            }
        }
    }
}
