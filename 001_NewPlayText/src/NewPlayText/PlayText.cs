/*
 * Drives playback of a dialogue graph as a scene singleton. StartPlayGraph picks the start node
 * for the current language, and GoNextNode then moves currNode one link at a time. Nodes that need
 * the player or outside code hand control to a state on board and wait there. Avatar, BGM,
 * background and audio nodes act at once and recurse. A null next node ends the graph and fires
 * OnGraphFinished. JumpToNode instead replays the background, BGM and avatar changes found on the
 * way back to the start, then resumes at the chosen node.
 */
using DG.Tweening;
using NewPlayText.GraphSpace;
using Telvelor.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using XNode;
using Telvelor.BaseSystem;

namespace NewPlayText
{
    public class PlayText : SingletonBaseInScene<PlayText>
    {
        #region Fields
        public DialogueProfile dialogueProfile;

        //------------REFERENCE
        [Header("Level Reference")]
        public string MiniGameLevel_01 = string.Empty;

        //------------DISPLAY
        [Header("Display")]
        public CanvasGroup AllDialogRelated;
        public CanvasGroup BubbleGroup;
        public RectTransform BubbleHolder;
        public TMPro.TMP_Text DisplayText;
        public AvatarMgr AvatarMgr;
        public BackgroundMgr bgMgr;
        public CanvasGroup blackScreenGroup;

        public CanvasGroup NameDisplay;
        public TMPro.TMP_Text NameText;

        [Header("Pointer")]
        public AnimationCurve PointerCurve;
        public CanvasGroup PointerCanvas;
        public RectTransform Pointer;
        public float PointerDownHeight;

        [Header("Option")]
        public CanvasGroup OptionGroup;
        public RectTransform OptionHolder;
        public AssetReference OptionItem;

        [Header("Typing")]
        public float TypingSpeed;
        public const float SkippingTypingSpeed = 5000;

        [HideInInspector]
        //记录当前Graph
        public DialogueGraph currGraph;
        /// <summary>
        /// The node being played; it becomes null once the graph has run out of links.
        /// </summary>
        public Node currNode;

        /// <summary>
        /// Key handed to GetStartPoint; it is set once in Awake.
        /// </summary>
        public string Language { get; private set; }

        public PlayTextFSMBoard board = new PlayTextFSMBoard();

        /// <summary>
        /// Each callback starts as a no-op lambda, which stays inside the delegate chain after
        /// every added handler is removed, so Invoke never meets null.
        /// </summary>
        private Action OnCustomEvent = () => { };
        private Action OnGraphFinished = () => { };
        private Action OnPlayerInput = () => { };

        /// <summary>
        /// The pointer's resting y, captured in Awake before Update starts moving it.
        /// </summary>
        float OriginalPointerHeight;

        Tween PunchBuubleTween;

        Tween BlackscreenTween;

        #endregion

        #region On Event

        void Awake()
        {
            OriginalPointerHeight = Pointer.anchoredPosition.y;

            if(GameManager.curSettings.Language == PlayerSettings.LanguageEnum.ChineseSimplified)
            {
                Language = "中文";
            }
            else
            {
                Language = "English";
            }

            // The dialogue UI begins hidden and unclickable until a graph moves the board out of
            // OFF.
            AllDialogRelated.DOFade(0, .5f);
            AllDialogRelated.blocksRaycasts = false;
            AllDialogRelated.interactable = false;

            board.Setup(this);
        }

        void Update()
        {
            board.UpdateTick();

            // The curve is sampled at seconds since level load, so its shape sets the bob. Lerp
            // clamps t, so with OriginalPointerHeight 20 and PointerDownHeight -10, t 0.5 gives 15
            // and t 1 or more gives 10.
            float t = PointerCurve.Evaluate(Time.timeSinceLevelLoad);
            float y = Mathf.Lerp(OriginalPointerHeight, OriginalPointerHeight + PointerDownHeight, t);
            Pointer.anchoredPosition = new Vector2(Pointer.anchoredPosition.x, y);
        }

        public void AddOnCustomEventAction(Action onCustomEvent)
        {
            OnCustomEvent += onCustomEvent;
        }

        public void RemoveOnCustomEventAction(Action onCustomEvent)
        {
            OnCustomEvent -= onCustomEvent;
        }

        public void ClearOnCustomEvent()
        {
            OnCustomEvent = () => { };
        }

        public void AddOnGraphFinishedAction(Action onGraphFinished)
        {
            OnGraphFinished += onGraphFinished;
        }

        public void RemoveOnGraphFinishedAction(Action onGraphFinished)
        {
            OnGraphFinished -= onGraphFinished;
        }

        public void ClearOnGraphFinished()
        {
            OnGraphFinished = () => { };
        }

        #endregion

        #region Util
        public void StartPlayGraph(DialogueGraph graph)
        {
            currGraph = graph;
            // The profile must be loaded before SettingUpProfile writes into it.
            dialogueProfile = currGraph.GetProfile();

            SettingUpProfile();

            currNode = currGraph.GetStartPoint(this.Language);
            // GoNextNode first moves off the start node, so the start node itself is never
            // executed.
            GoNextNode();
        }

        public void PunchBubble(float Intensity, float Time)
        {
            if(PunchBuubleTween != null)
            {
                // Completing the running shake snaps BubbleHolder to the tween's end position
                // before a new one starts, so shakes do not stack their offsets.
                PunchBuubleTween.Complete();
            }
            PunchBuubleTween = BubbleHolder.DOShakePosition(Time, Intensity);
        }

        /// <summary>
        /// optionInex only matters when currNode is an OptionNode; every other node ignores it,
        /// hence the default of 0.
        /// </summary>
        public void GoNextNode(int optionInex = 0)
        {
            MoveNext(optionInex);

            if (currNode == null )
            {
                OnGraphFinished?.Invoke();
                return;
            }
            else
            {
                ExecuteCurrentNode();
            }
        }

        /// <summary>
        /// Dispatches on the node's concrete type because each node class defines its own MoveNext;
        /// OptionNode is the only one that takes the chosen index.
        /// </summary>
        void MoveNext(int index) 
        {
            if(currNode is OptionNode)
            {
                currNode = (currNode as OptionNode).MoveNext(index);
            }
            else if(currNode is DialogueNode)
            {
                currNode = (currNode as DialogueNode).MoveNext();
            }
            else if(currNode is EventNode)
            {
                currNode = (currNode as EventNode).MoveNext();
            }
            else if(currNode is StartNode)
            {
                currNode = (currNode as StartNode).MoveNext();
            }
            else if(currNode is SetAvatarNode)
            {
                currNode = (currNode as SetAvatarNode).MoveNext();
            }
            else if(currNode is SetBGMNode)
            {
                currNode = (currNode as SetBGMNode).MoveNext();
            }
            else if(currNode is SetBackgroundNode)
            {
                currNode = (currNode as SetBackgroundNode).MoveNext();
            }
            else if(currNode is PlayAudioNode)
            {
                currNode = (currNode as PlayAudioNode).MoveNext();
            }
            else if (currNode is WaitNode)
            {
                currNode = (currNode as WaitNode).MoveNext();
            }
            else if (currNode is ReceiveFromCode)
            {
                currNode = (currNode as ReceiveFromCode).MoveNext();
            }
            else if (currNode is JumpToMiniGameNode)
            {
                currNode = (currNode as JumpToMiniGameNode).MoveNext();
            }
        }

        //Execute "Normal Node" 执行【正常Node】里的逻辑
        void ExecuteCurrentNode()
        {
            // A null node turns the UI off; none of the branches below match null, so nothing else
            // runs.
            if(currNode == null)
            {
                board.SetCurrState(board.oFFState, false);
            }

            // The next four node types hold playback in a board state; PlayText does not advance
            // past them on its own.
            if (currNode is OptionNode)
            {
                board.SetCurrState(board.optionState, true);
            }
            else if (currNode is DialogueNode)
            {
                board.SetCurrState(board.dialogState, true);
            }
            else if (currNode is EventNode)
            {
                board.SetCurrState(board.eventState, true);
                // Handlers run after the state switch, so a handler that calls GoNextNode advances
                // from an EventNode whose state has already been entered.
                OnCustomEvent.Invoke();
            }
            else if (currNode is ReceiveFromCode)
            {
                board.SetCurrState(board.receiveFromCodeState, true);
            }

            #region Normal Node
            //Set Avatar
            else if (currNode is SetAvatarNode)
            {
                // These nodes take effect at once and recurse into GoNextNode, so a run of them is
                // applied within one call until a waiting node or the end is reached.
                SwichAvatar(currNode as SetAvatarNode);
                GoNextNode();
            }
            else if (currNode is SetBGMNode)
            {
                SwitchBGM(currNode as SetBGMNode);
                GoNextNode();
            }
            else if(currNode is SetBackgroundNode)
            {
                SwitchBackground(currNode as SetBackgroundNode);
                GoNextNode();
            }
            else if(currNode is JumpToGraphNode)
            {
                // No GoNextNode here: JumpGraph starts the new graph itself, either directly or
                // after the fade.
                JumpGraph(currNode as JumpToGraphNode);
            }
            else if(currNode is PlayAudioNode)
            {
                PlayAudio(currNode as PlayAudioNode);
                GoNextNode();
            }
            else if (currNode is WaitNode)
            {
                // WaitTime sets up WaitState, which calls GoNextNode when the time is up.
                WaitTime(currNode as WaitNode);
            }
            else if(currNode is JumpToMiniGameNode)
            {
                JumpToMiniGame(currNode as JumpToMiniGameNode);
            }
            #endregion
        }

        void SwichAvatar(SetAvatarNode setAvatarNode, bool isFastForward = false)
        {
            // Find returns null when no expression has the node's name, and that null is passed on
            // to ShowAvatar.
            ExpressionData expressionData = setAvatarNode.talkingPerson.expressions.Find(x => x.Name == setAvatarNode.Expression);
            if (setAvatarNode.avatarControlType == SetAvatarNode.AvatarControlType.Show)
            {
                // isFastForward is true only when SyncBackward replays avatar changes.
                AvatarMgr.ShowAvatar(setAvatarNode.talkingPerson, expressionData, setAvatarNode.avatarPosition, setAvatarNode.animation, isFastForward);
            }
            else
            {
                AvatarMgr.HideAvatar(setAvatarNode.talkingPerson, isFastForward);
            }
        }

        void SwitchBGM(SetBGMNode setBGMNode)
        {
            // Any control type other than Play stops the BGM; StopImmediately passes true and
            // every other stop type passes false.
            if(setBGMNode.controlType == BGMNodeControlType.Play)
            {
                //AudioMgr
                SingletonBase<AudioMgr>.I().PlayBGM(setBGMNode.BGM);
            }
            else
            {
                //AudioMgr
                SingletonBase<AudioMgr>.I().StopBGM(setBGMNode.controlType == BGMNodeControlType.StopImmediately);
            }
        }

        void PlayAudio(PlayAudioNode node)
        {
            SingletonBase<AudioMgr>.I().Play(node.Audio);
        }

        void WaitTime(WaitNode wait)
        {
            // The deadline is in level time: a WaitTime of 1.5 entered at 10.0 fires on the first
            // frame after 11.5.
            board.waitState.WaitUntilTime = Time.timeSinceLevelLoad + wait.WaitTime;
            board.waitState.OnWaitFinish = () =>
            {
                GoNextNode();
            };
            board.SetCurrState(board.waitState, false);
        }

        void SwitchBackground(SetBackgroundNode setBackgroundNode)
        {
            bgMgr.SetImg(setBackgroundNode.BackgroundImg);
        }

        void JumpGraph(JumpToGraphNode jumpNode)
        {
            if(jumpNode.jumpType == JumpToGraphNode.JumpType.DirectlyJump)
            {
                StartPlayGraph(jumpNode.NextGraph);
            }
            else
            {
                // The fade path runs as a coroutine so that the new graph can start while the
                // screen is black.
                StartCoroutine(BlackScreen(jumpNode.NextGraph));
            }
        }

        IEnumerator BlackScreen(DialogueGraph nextGraph)
        {
            // Moves the board to WaitState so the previous state stops reacting to input while the
            // screen fades to black.
            board.waitState.WaitUntilTime = Time.timeSinceLevelLoad + 2f;
            board.SetCurrState(board.waitState, false);
            if(BlackscreenTween != null)
            {
                BlackscreenTween.Kill();
            }
            BlackscreenTween = blackScreenGroup.DOFade(1, 1f).SetEase(Ease.InQuart);
            yield return new WaitForSeconds(1);
            // Avatars are cleared while the screen is fully black, before the next graph can show
            // its own.
            AvatarMgr.ClearAvatar();
            StartPlayGraph(nextGraph);
            // This short pause gives the new graph's first nodes a moment to run before the screen
            // fades back in.
            yield return new WaitForSeconds(0.1f);
            if (BlackscreenTween != null)
            {
                BlackscreenTween.Kill();
            }
            BlackscreenTween = blackScreenGroup.DOFade(0, 1f).SetEase(Ease.OutQuart);
        }
        #endregion

        #region 一些额外的方法
        //下面为一些额外的方法

        public void JumpToNode(Node node)
        {
            // JumpToNode can start in any graph, because SyncBackward takes the graph from the
            // node itself.
            SyncBackward(node);
        }

        void SyncBackward(Node fromNode)
        {
            // A local walker that shadows the field; the field is only set at the end, through
            // this.currNode.
            Node currNode = fromNode;

            SetBackgroundNode backgroundNode = null;
            SetBGMNode bgmNode = null;
            List<SetAvatarNode> setAvatarNodes = new List<SetAvatarNode>();
            // Walks Input links toward the StartNode; the loop ends on reaching it or on an
            // unlinked Input, where MoveBack returns null.
            while (currNode != null)
            {
                if (currNode is OptionNode)
                {
                    currNode = (currNode as OptionNode).MoveBack();
                }
                else if(currNode is DialogueNode)
                {
                    currNode = (currNode as DialogueNode).MoveBack();
                }
                else if(currNode is EventNode)
                {
                    currNode = (currNode as EventNode).MoveBack();
                }
                else if(currNode is PlayAudioNode)
                {
                    currNode = (currNode as PlayAudioNode).MoveBack();
                }
                else if(currNode is WaitNode)
                {
                    currNode = (currNode as WaitNode).MoveBack();
                }
                else if(currNode is ReceiveFromCode)
                {
                    currNode = (currNode as ReceiveFromCode).MoveBack();
                }
                else if(currNode is JumpToGraphNode)
                {
                    currNode = (currNode as JumpToGraphNode).MoveBack();
                }
                else if(currNode is JumpToMiniGameNode)
                {
                    currNode = (currNode as JumpToMiniGameNode).MoveBack();
                }

                //若是Avatar Node情绪先暂存
                else if(currNode is SetAvatarNode)
                {
                    // Avatar nodes are collected nearest-first while walking back.
                    setAvatarNodes.Add(currNode as SetAvatarNode);
                    currNode = (currNode as SetAvatarNode).MoveBack();
                }

                //若为BGMNODE，仅仅提取最近的BGM
                else if(currNode is SetBGMNode)
                {
                    // The first BGM node met while walking back is the last one played before
                    // fromNode, so later finds are ignored.
                    if(bgmNode == null)
                    {
                        bgmNode = currNode as SetBGMNode;
                    }
                    currNode = (currNode as SetBGMNode).MoveBack();
                }

                //若为Background NODE 仅仅提取最近的Background
                else if (currNode is SetBackgroundNode)
                {
                    // The same rule applies here: only the background nearest to fromNode is kept.
                    if(backgroundNode == null)
                    {
                        backgroundNode = currNode as SetBackgroundNode;
                    }

                    currNode = (currNode as SetBackgroundNode).MoveBack();
                }

                //Back to Start point
                else if(currNode is StartNode)
                {
                    currNode = null;
                }
            }
            // Reversed so that avatar changes replay in the order they were played: collected as
            // hide A, show B, show A, they replay as show A, show B, hide A.
            setAvatarNodes.Reverse();

            //同步
            if(backgroundNode != null)
            {
                SwitchBackground(backgroundNode);
            }
            if(bgmNode != null)
            {
                SwitchBGM(bgmNode);
            }
            foreach(var node in setAvatarNodes)
            {
                SwichAvatar(node, true);
            }

            //jump目标
            currGraph = fromNode.graph as DialogueGraph;
            this.currNode = fromNode;
            dialogueProfile = currGraph.GetProfile();
            SettingUpProfile();
            // Executes fromNode itself rather than moving past it, unlike StartPlayGraph.
            ExecuteCurrentNode();
        }



        void JumpToMiniGame(JumpToMiniGameNode miniGame)
        {
            // Only HackingMinGame has a case: it loads MiniGameLevel_01 as an additive scene and
            // turns the dialogue UI off. Other types change nothing.
            if(miniGame.MiniGameType == MiniGameType.HackingMinGame)
            {
                InGameSceneMgr.I().LoadAdditiveScene(MiniGameLevel_01);
                board.SetCurrState(board.oFFState, false);
            }
        }
        #endregion

        private void SettingUpProfile()
        {
            // Stores the OS account name as the profile variable UserName under the "中文" key, and
            // logs it before and after.
            Debug.Log(System.Environment.UserName);
            dialogueProfile.SetValue("UserName", System.Environment.UserName, "中文");
            Debug.Log(dialogueProfile.GetValue("UserName", "中文"));
        }
    }
}
