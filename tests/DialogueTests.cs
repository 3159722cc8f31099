/*
 * Drives the dialogue player end to end through the static World host. Each test loads the
 * dialogue scene or builds a small graph from the helper factories, moves it on with simulated
 * keys, clicks and elapsed time, then checks the visible UI, the FMOD events and the state
 * machine. Nodes are created as ScriptableObject instances and linked behind an English StartNode,
 * and Next presses Return twice so that a typed line is finished and then left. World is static
 * and the assembly turns off parallel runs, so each test starts from a fresh scene load. The one
 * test that changes the language setting puts English back in a finally block.
 */
using System;
using System.Linq;
using FMODUnity;
using NewPlayText;
using NewPlayText.GraphSpace;
using Telvelor.BaseSystem;
using Telvelor.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XNode;
using Example;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class DialogueTests
    {
        /// <summary>
        /// Read through World on every use rather than cached, so it always gives whatever
        /// World.Assets returns at that moment.
        /// </summary>
        static GameAssets Assets => World.Assets;

        /// <summary>
        /// Unity ScriptableObjects must be made through CreateInstance. The optional setup fills
        /// fields before the node is returned, and a null setup leaves the defaults. The node
        /// belongs to no graph until Graph adds it.
        /// </summary>
        static T Node<T>(Action<T> setup = null) where T : Node
        {
            T node = ScriptableObject.CreateInstance<T>();
            setup?.Invoke(node);
            return node;
        }

        /// <summary>
        /// The tuple assignment sets speaker and text in one lambda.
        /// </summary>
        static DialogueNode Line(TalkingPerson person, string text) => Node<DialogueNode>(n => (n.TalkingPerson, n.DialogText) = (person, text));

        /// <summary>
        /// The defaults give a fading Show, so most calls pass only person, expression and
        /// position, and Hide is passed by name.
        /// </summary>
        static SetAvatarNode Avatar(TalkingPerson person, string expression, AvatarPosition position, AvatarAnimation animation = AvatarAnimation.Fade, SetAvatarNode.AvatarControlType control = SetAvatarNode.AvatarControlType.Show) =>
            Node<SetAvatarNode>(n => (n.talkingPerson, n.Expression, n.avatarPosition, n.animation, n.avatarControlType) = (person, expression, position, animation, control));

        /// <summary>
        /// The track defaults to an empty EventReference, which is what the stop controls are
        /// given.
        /// </summary>
        static SetBGMNode Music(BGMNodeControlType control, EventReference track = default) => Node<SetBGMNode>(n => (n.controlType, n.BGM) = (control, track));

        static SetBackgroundNode Background(Sprite sprite) => Node<SetBackgroundNode>(n => n.BackgroundImg = sprite);

        /// <summary>
        /// Each call gets a fresh random GUID. The tests find the resulting instances by Path
        /// through World.Events.
        /// </summary>
        static EventReference Track(string path) => new EventReference { Path = path, Guid = new FMOD.GUID(Guid.NewGuid()) };

        /// <summary>An English graph of the nodes, each led on from the one before.</summary>
        static DialogueGraph Graph(params Node[] nodes)
        {
            var graph = ScriptableObject.CreateInstance<DialogueGraph>();
            // The StartNode goes first, so the graph has an English start point and none for any
            // other language, which the test below checks with GetStartPoint("中文").
            nodes = nodes.Prepend(Node<StartNode>(n => n.Language = "English")).ToArray();
            foreach (var node in nodes)
            {
                // Each node points back at its graph before it joins the graph's list, so both
                // sides of the link are set.
                node.graph = graph;
                graph.nodes.Add(node);
            }
            // Links the nodes in array order, start node included: Graph(a, b) gives start, a, b,
            // which is why graph.nodes[1] is the first node passed in.
            GameAssets.Chain(graph, nodes);
            return graph;
        }

        /// <summary>Finishes the line being typed, then goes on.</summary>
        static void Next()
        {
            // Each World.Key presses Return and steps one frame. The first press completes the
            // typing and the second moves on.
            World.Key();
            World.Key();
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, and pooled buttons are moved
        /// away, so only the options on show are returned.
        /// </summary>
        static Button[] OptionButtons(PlayText playText) => playText.OptionHolder.GetComponentsInChildren<Button>();

        [Fact]
        public void GraphPlaysFromItsLanguagesStartWithTextTypedOut()
        {
            // Loads the main level and returns the PlayText singleton with its starter graph
            // already running.
            var playText = World.Dialogue();
            // The expected line is built with Environment.UserName, the same value the graph fills
            // in when it plays.
            string line = "Hello, " + Environment.UserName + ". The lights went out an hour ago.";
            World.Wait(0.5f);

            Assert.Equal(1f, playText.AllDialogRelated.alpha);
            // Half a second in, only a partial line of 12 to 18 characters is shown; the range
            // leaves room for frame timing.
            Assert.InRange(playText.DisplayText.text.Length, 12, 18);
            // xUnit takes the prefix first, so this checks that the shown text is a prefix of the
            // full line.
            Assert.StartsWith(playText.DisplayText.text, line);
            Assert.Equal(0f, playText.PointerCanvas.alpha);
            Assert.Equal(("Ada", 1f), (playText.NameText.text, playText.NameDisplay.alpha));

            // Space also completes the typing: one frame later the whole line is shown and the
            // continue pointer appears.
            World.Key(KeyCode.Space);
            Host.Step();
            Assert.Equal(line, playText.DisplayText.text);
            Assert.Equal(1f, playText.PointerCanvas.alpha);

            // A left click moves on just as Return does.
            Input.PressMouseButton(0);
            Host.Step();
            World.Wait(0.5f);
            Assert.Equal("Kai", playText.NameText.text);
            Assert.StartsWith(playText.DisplayText.text, "Someone locked the doors from the inside.");
            var avatars = playText.AvatarMgr.avatarSetups;
            // For this line the avatar in slot 0 is tinted DarkColor while slot 2 stays white.
            Assert.Equal(playText.AvatarMgr.DarkColor, avatars[0].avatarImg.color);
            Assert.Equal(Color.white, avatars[2].avatarImg.color);

            // StartPlayGraph replaces the running graph at once. A speaker with IsShowName false
            // hides the name plate with no frame step needed.
            var narrator = ScriptableObject.CreateInstance<TalkingPerson>();
            narrator.IsShowName = false;
            playText.StartPlayGraph(Graph(Line(narrator, "A quiet voice.")));
            Assert.Equal(0f, playText.NameDisplay.alpha);
        }

        [Fact]
        public void ChineseSettingPlaysTheChineseStartWithNamesAndVariablesInChinese()
        {
            // This setting is static and shared by every test, so the finally block must put
            // English back or later tests would start in Chinese.
            GameManager.curSettings.Language = PlayerSettings.LanguageEnum.ChineseSimplified;
            try
            {
                var playText = World.Dialogue();
                // One Return completes the typing, so the whole Chinese line with the user name is
                // shown after the next frame.
                World.Key();
                Host.Step();
                Assert.Equal("你好，" + Environment.UserName + "。", playText.DisplayText.text);
                Assert.Equal("艾达", playText.NameText.text);
                // Each of the three graphs must also offer a Chinese start point.
                Assert.All(new[] { Assets.HackIntro, Assets.LevelOpening, Assets.GoBack }, graph => Assert.NotNull(graph.GetStartPoint("中文")));
            }
            finally
            {
                GameManager.curSettings.Language = PlayerSettings.LanguageEnum.English;
            }
        }

        [Fact]
        public void ProfileFallsBackToTheFirstLanguageWithAValue()
        {
            // With only a Chinese value stored, asking for English falls back to it. Once English
            // is set, each language returns its own value, and an unknown key returns null.
            var profile = new DialogueProfile();
            profile.SetValue("Name", "安", "中文");
            Assert.Equal("安", profile.GetValue("Name", "English"));

            profile.SetValue("Name", "Ann", "English");
            Assert.Equal(("Ann", "安"), (profile.GetValue("Name", "English"), profile.GetValue("Name", "中文")));
            Assert.Null(profile.GetValue("Unknown", "English"));
        }

        [Fact]
        public void OptionsShowAsPooledButtonsAndFollowTheChosenBranch()
        {
            var playText = World.Dialogue();
            // The two Nexts pass the two opening lines. The graph then holds at a wait node for
            // about a second (see the music test), so 1.2 s reaches the options.
            Next();
            Next();
            World.Wait(1.2f);

            Assert.IsType<OptionNode>(playText.currNode);
            var buttons = OptionButtons(playText);
            Assert.Equal(new[] { "Open the terminal", "Look around first" }, buttons.Select(b => b.GetComponent<OptionButton>().optionText.text));
            // Each spawned button carries the pool key as its object name.
            Assert.All(buttons, b => Assert.Equal(Example.GameScenes.OptionButtonKey, b.gameObject.name));

            // The click follows the chosen branch at once, with no frame step.
            buttons[1].onClick.Invoke();

            Assert.Equal("Fine, a short walk.", ((DialogueNode)playText.currNode).DialogText);
            Assert.Empty(OptionButtons(playText));
            // The old buttons are deactivated and put under the CachePool object, so the same
            // objects can be handed out again.
            Assert.All(buttons, b => Assert.Equal((false, CachePool.I().transform), (b.gameObject.activeSelf, b.transform.parent)));
        }

        [Fact]
        public void AvatarsFadeInFromTheSideChangeExpressionMoveAndHide()
        {
            var playText = World.Dialogue();
            var slots = playText.AvatarMgr.avatarSetups;
            var (middle, right) = (slots[1], slots[2]);
            var eve = ScriptableObject.CreateInstance<TalkingPerson>();
            eve.expressions.Add(new ExpressionData { Name = "normal", avatarSprite = new Sprite("Eve_normal") });
            eve.expressions.Add(new ExpressionData { Name = "smile", avatarSprite = new Sprite("Eve_smile") });
            playText.StartPlayGraph(Graph(
                Avatar(eve, "normal", AvatarPosition.Middle, AvatarAnimation.FadeRight), Line(eve, "One."),
                Avatar(eve, "smile", AvatarPosition.Middle), Line(eve, "Two."),
                Avatar(eve, "smile", AvatarPosition.Right), Line(eve, "Three."),
                Avatar(eve, "smile", AvatarPosition.Right, control: SetAvatarNode.AvatarControlType.Hide), Line(eve, "Four.")));
            World.Wait(0.2f);
            // FadeRight starts the avatar right of the middle slot's x of 800 and slides it in. At
            // 0.2 s, x is between 801 and 999 and alpha is partway.
            Assert.InRange(middle.avatarRect.position.x, 801, 999);
            Assert.InRange(middle.canvasGroup.alpha, 0.1f, 0.9f);
            World.Wait(0.4f);
            // By 0.6 s the fade has ended at x 800 with full alpha.
            Assert.Equal(("Eve_normal", 800f, 1f), (middle.avatarImg.sprite.name, middle.avatarRect.position.x, middle.canvasGroup.alpha));

            Next();
            // A new expression in the same slot swaps the sprite while alpha stays at 1.
            Assert.Equal(("Eve_smile", 1f), (middle.avatarImg.sprite.name, middle.canvasGroup.alpha));

            Next();
            World.Wait(0.2f);
            // Moving the person to Right puts the right slot on its way to 1200, so at 0.2 s its x
            // is between 801 and 1199.
            Assert.InRange(right.avatarRect.position.x, 801, 1199);
            World.Wait(0.4f);
            // At 0.6 s the move is done: the middle slot is faded out and the right slot is fully
            // shown.
            Assert.Equal((0f, 1f, "Eve_smile", 1200f), (middle.canvasGroup.alpha, right.canvasGroup.alpha, right.avatarImg.sprite.name, right.avatarRect.position.x));

            Next();
            World.Wait(0.5f);
            // Hide fades the right slot to zero within half a second.
            Assert.Equal(0f, right.canvasGroup.alpha);

            var bob = ScriptableObject.CreateInstance<TalkingPerson>();
            bob.expressions.Add(new ExpressionData { Name = "normal", avatarSprite = new Sprite("Bob_normal") });
            var hide = SetAvatarNode.AvatarControlType.Hide;
            // Order matters here. Another person takes Middle while the first is still there, and
            // hiding the first person afterwards must leave the newcomer in the slot. In the
            // second half, the first person goes Right, the newcomer is hidden, and the first
            // person comes back to Middle.
            playText.StartPlayGraph(Graph(
                Avatar(eve, "normal", AvatarPosition.Middle), Avatar(bob, "normal", AvatarPosition.Middle), Avatar(eve, "normal", AvatarPosition.Middle, control: hide), Line(bob, "Mine now."),
                Avatar(eve, "smile", AvatarPosition.Right), Avatar(bob, "normal", AvatarPosition.Middle, control: hide), Avatar(eve, "smile", AvatarPosition.Middle), Line(eve, "Back.")));
            World.Wait(0.5f);
            Assert.Equal(("Bob_normal", 1f), (middle.avatarImg.sprite.name, middle.canvasGroup.alpha));

            Next();
            World.Wait(0.6f);
            // After the return, Middle shows the smile sprite and Right is empty.
            Assert.Equal(("Eve_smile", 1f, 0f), (middle.avatarImg.sprite.name, middle.canvasGroup.alpha, right.canvasGroup.alpha));
        }

        [Fact]
        public void BackgroundFadesThroughBlackToTheNewPicture()
        {
            var playText = World.Dialogue();
            var image = playText.bgMgr.BackgroundImg;
            playText.StartPlayGraph(Graph(Background(Assets.ServerHall), Line(Assets.Ada, "Here."), Background(null), Line(Assets.Ada, "Dark.")));
            World.Wait(0.2f);
            // At 0.2 s the transition is in its dark phase: the image is dimmed below half red and
            // does not yet show the new sprite.
            Assert.NotEqual(Assets.ServerHall, image.sprite);
            Assert.True(image.color.r < 0.5f);
            World.Wait(0.5f);
            Assert.Equal(("ServerHall", Color.white), (image.sprite.name, image.color));

            Next();
            World.Wait(1f);
            // A null sprite keeps the old picture but fades it to black.
            Assert.Equal(("ServerHall", Color.black), (image.sprite.name, image.color));
        }

        [Fact]
        public void MusicSoundAndWaitNodesPlayStopAndHold()
        {
            var playText = World.Dialogue();
            // RuntimeManager keeps every instance created across tests, so the last one on the
            // music path is the one this scene load started.
            var music = World.Events(GameAssets.DialogueMusic.Path).Last();
            Assert.True(World.Playing(music));
            Next();
            Next();
            Assert.True(World.Playing(World.Events(GameAssets.KeyboardSFX.Path).Last()));
            // After the opening lines the keyboard sound is playing and the board sits in
            // WaitState.
            Assert.IsType<WaitState>(playText.board.currState);
            // The wait node holds between 0.9 and 1.1 seconds before the options appear.
            World.Wait(0.9f);
            Assert.IsType<WaitNode>(playText.currNode);
            World.Wait(0.2f);
            Assert.IsType<OptionNode>(playText.currNode);

            var track = Track("event:/Test/Track");
            playText.StartPlayGraph(Graph(Music(BGMNodeControlType.Play, track), Line(Assets.Ada, "Music."), Music(BGMNodeControlType.StopImmediately), Line(Assets.Ada, "Quiet.")));
            // Starting a graph whose first node plays music stops the earlier music with fade-out,
            // and exactly one instance of the new track plays.
            Assert.Equal(FMOD.Studio.STOP_MODE.ALLOWFADEOUT, music.StopMode);
            Assert.True(World.Playing(World.Events(track.Path).Single()));
            Next();
            // StopImmediately stops the track with no fade.
            Assert.Equal(FMOD.Studio.STOP_MODE.IMMEDIATE, World.Events(track.Path).Single().StopMode);
        }

        [Fact]
        public void JumpsStartTheNextGraphAtOnceOrBehindABlackScreenAndTheMiniGameLoadsBeside()
        {
            var playText = World.Dialogue();
            Next();
            Next();
            World.Wait(1.2f);
            // The second option leads to a line whose following jump starts the LookAround graph
            // as soon as that line is left.
            OptionButtons(playText)[1].onClick.Invoke();
            Next();
            Assert.Equal(Assets.LookAround, playText.currGraph);

            Next();
            // The next jump runs behind a black screen. At 0.9 s the screen is more than half dark
            // and the graph is unchanged. By 1.1 s HackIntro is current with every avatar hidden,
            // and 1.2 s later the screen is clear.
            World.Wait(0.9f);
            Assert.Equal(Assets.LookAround, playText.currGraph);
            Assert.True(playText.blackScreenGroup.alpha > 0.5f);
            World.Wait(0.2f);
            Assert.Equal(Assets.HackIntro, playText.currGraph);
            Assert.All(playText.AvatarMgr.avatarSetups, a => Assert.Equal(0f, a.canvasGroup.alpha));
            World.Wait(1.2f);
            Assert.Equal(0f, playText.blackScreenGroup.alpha);

            Next();
            // Leaving HackIntro's line reaches the mini-game jump, which turns the board to
            // OFFState. Level01 loads as a second scene while the main level stays active.
            Assert.IsType<OFFState>(playText.board.currState);
            World.RunUntil(() => SceneManager.sceneCount == 2);
            Assert.Equal(Example.GameScenes.Level01, SceneManager.GetSceneAt(1).path);
            Assert.Equal(Constant.GameMainLevelName, SceneManager.GetActiveScene().path);
        }

        [Fact]
        public void CustomEventHandlersRunAtAnEventNodeAndCodeFreesAReceiveNode()
        {
            var playText = World.Dialogue();
            int calls = 0;
            // An event node waits for code. This handler counts its calls and advances the graph
            // itself.
            Action goOn = () =>
            {
                calls++;
                playText.GoNextNode();
            };
            playText.AddOnCustomEventAction(goOn);
            playText.StartPlayGraph(Assets.GoBack);
            Next();
            // With the handler added, the event node is passed straight through to the next line.
            Assert.Equal((1, "Now, who locked them?"), (calls, ((DialogueNode)playText.currNode).DialogText));

            Next();
            // The next node puts the board in ReceiveFromCodeState, and key presses do not move
            // past it.
            Assert.IsType<ReceiveFromCodeState>(playText.board.currState);
            Next();
            Assert.IsType<ReceiveFromCode>(playText.currNode);
            int finished = 0;
            playText.AddOnGraphFinishedAction(() => finished++);
            // Only GoNextNode frees it. Since it is the last node, the graph ends, currNode
            // becomes null, and the finished handler runs once.
            playText.GoNextNode();
            Assert.Equal((true, 1), (playText.currNode == null, finished));

            // After removal, and again after clearing a re-added handler, the graph stops at the
            // event node and calls stays at 1.
            playText.RemoveOnCustomEventAction(goOn);
            playText.StartPlayGraph(Assets.GoBack);
            Next();
            Assert.IsType<EventNode>(playText.currNode);
            playText.AddOnCustomEventAction(goOn);
            playText.ClearOnCustomEvent();
            playText.StartPlayGraph(Assets.GoBack);
            Next();
            Assert.Equal((1, typeof(EventNode)), (calls, playText.currNode.GetType()));
        }

        [Fact]
        public void FinishedHandlersRunWhenTheGraphEnds()
        {
            var playText = World.Dialogue();
            int finished = 0, removed = 0;
            Action removedHandler = () => removed++;
            playText.AddOnGraphFinishedAction(() => finished++);
            playText.AddOnGraphFinishedAction(removedHandler);
            // The removed handler is never called.
            playText.RemoveOnGraphFinishedAction(removedHandler);

            var last = Line(Assets.Ada, "The end.");
            var graph = Graph(Line(Assets.Ada, "Almost."), last);
            playText.StartPlayGraph(graph);
            Next();
            Assert.Equal(0, finished);
            Next();
            Assert.Equal((1, 0), (finished, removed));

            // Clearing drops every finished handler, so the third graph leaves the count at 1.
            playText.ClearOnGraphFinished();
            playText.StartPlayGraph(Graph(Line(Assets.Ada, "Once more.")));
            Next();
            Assert.Equal(1, finished);
        }

        [Fact]
        public void MovingOnStopsAtNothingAndAtAStartNode()
        {
            // Null and a StartNode are not valid targets for moving on, and a DialogueNode is.
            Assert.False(DialogueGraph.IsVaildNodeForMoveNext(null));
            Assert.False(DialogueGraph.IsVaildNodeForMoveNext(Node<StartNode>()));
            Assert.True(DialogueGraph.IsVaildNodeForMoveNext(Node<DialogueNode>()));

            var graph = Graph(Line(Assets.Ada, "First."));
            Assert.Null(graph.GetStartPoint("中文"));
            Assert.Equal(graph.nodes[1], graph.GetStartPoint("English").MoveNext());
            // The last node's Output port has no connection, so MoveNext returns null.
            Assert.Null(graph.nodes[1].GetOutputPort("Output").Connection);
            Assert.Null(((DialogueNode)graph.nodes[1]).MoveNext());
        }

        [Fact]
        public void JumpToNodeReplaysTheNearestBackgroundAndMusicAndEveryAvatarChangeInOrder()
        {
            var playText = World.Dialogue();
            var (first, second) = (Track("event:/Test/Nearer"), Track("event:/Test/Nearest"));
            var target = Line(Assets.Kai, "Here we are.");
            // Only the links of this graph matter. The background and music nearest before the
            // target win, so the first track never gets an instance, while every avatar change is
            // replayed in order.
            Graph(Background(Assets.Room), Music(BGMNodeControlType.Play, first), Avatar(Assets.Ada, "normal", AvatarPosition.Left),
                Line(Assets.Ada, "Before."), Background(Assets.ServerHall), Music(BGMNodeControlType.Play, second),
                Avatar(Assets.Ada, "smile", AvatarPosition.Right), Avatar(Assets.Kai, "angry", AvatarPosition.Left), target);

            playText.JumpToNode(target);
            World.Wait(0.7f);

            var slots = playText.AvatarMgr.avatarSetups;
            Assert.Equal("ServerHall", playText.bgMgr.BackgroundImg.sprite.name);
            Assert.Empty(World.Events(first.Path));
            Assert.True(World.Playing(World.Events(second.Path).Single()));
            // The avatar shown Left first ends Right with its smile, and a second person takes
            // Left angry. Slot 1 stays empty.
            Assert.Equal(("Kai_angry", "Ada_smile"), (slots[0].avatarImg.sprite.name, slots[2].avatarImg.sprite.name));
            Assert.Equal((1f, 0f, 1f), (slots[0].canvasGroup.alpha, slots[1].canvasGroup.alpha, slots[2].canvasGroup.alpha));
            // The target becomes current and its full text is shown after 0.7 s.
            Assert.Equal((target, "Here we are."), (playText.currNode, playText.DisplayText.text));

            var receive = Node<ReceiveFromCode>();
            Graph(Background(Assets.Room), Line(Assets.Ada, "Wait here."), receive);
            // Jumping to a ReceiveFromCode node enters its waiting state at once.
            playText.JumpToNode(receive);
            Assert.Equal((receive, typeof(ReceiveFromCodeState)), (playText.currNode, playText.board.currState.GetType()));
        }

        [Fact]
        public void PunchingTheBubbleShakesItAndANewShakeFinishesTheOldOne()
        {
            var playText = World.Dialogue();
            var bubble = playText.BubbleHolder;
            Vector3 rest = bubble.position;
            playText.PunchBubble(20, 0.5f);
            World.Wait(0.1f);
            // 0.1 s into a half-second punch, the bubble is off its rest position.
            Assert.NotEqual(rest, bubble.position);

            // A new punch during the old one finishes the old one, so 0.6 s later the bubble is
            // back exactly at rest.
            playText.PunchBubble(20, 0.5f);
            World.Wait(0.6f);
            Assert.Equal(rest, bubble.position);
        }

        [Fact]
        public void NodesGiveTheirDataForAUi()
        {
            var wait = Node<WaitNode>(n => n.WaitTime = 2.5f);
            var miniGame = Node<JumpToMiniGameNode>();

            var waitData = wait.GetNodeJsonData();
            var miniGameData = miniGame.GetNodeJsonData();

            // NodeType is the full type name, and NodeData holds field values by name as objects
            // that are cast back.
            Assert.Equal((wait.NodeGUID, "NewPlayText.WaitNode", 2.5f), (waitData.NodeGUID, waitData.NodeType, (float)waitData.NodeData["WaitTime"]));
            // A new mini-game node reports its default MiniGameType as a string.
            Assert.Equal("HackingMinGame", (string)miniGameData.NodeData["MiniGameType"]);
        }

        [Fact]
        public void TestDialogTypesItsTextAtEighteenCharactersASecond()
        {
            // Loads the main menu first so that the scene is fresh.
            World.Load(Constant.MainMenuSceneName);
            var go = new GameObject("Test");
            var test = go.AddComponent<TestDialog>();
            test.tmp = go.AddComponent<TMP_Text>();
            test.TestText = "Eighteen characters, then more of them.";
            World.Wait(1f);
            // At eighteen characters a second, one second shows 16 to 18, allowing for frame
            // timing. The 39-character text needs about 2.2 s, so it is whole by 3 s.
            Assert.InRange(test.tmp.text.Length, 16, 18);
            World.Wait(2f);
            Assert.Equal(test.TestText, test.tmp.text);
        }

        [Fact]
        public void TextDisplayerTypesSkipsAndReportsTheEndOnce()
        {
            var text = new GameObject("Text").AddComponent<TMP_Text>();
            var displayer = new TextDisplayer();
            int ends = 0;
            // With a rate of 10, a 0.35 s tick types floor(3.5) = 3 characters, giving "abc".
            displayer.Setup(text, 10);
            displayer.StartPlayText("abcdefghij", () => ends++);

            displayer.UpdateTick(0.35f);
            Assert.Equal(("abc", TextDisplayer.Status.Typing), (text.text, displayer.status));
            // Skipping shows the rest. Two ticks after it, the status is TextEnd and the end
            // callback has run once, not once per tick.
            displayer.StartSkipping();
            displayer.UpdateTick(0.01f);
            displayer.UpdateTick(0.01f);
            Assert.Equal(("abcdefghij", TextDisplayer.Status.TextEnd, 1), (text.text, displayer.status, ends));
        }

        /// <summary>
        /// Logs each callback so the test can read back the order of enter, update and exit.
        /// </summary>
        class Recorded : FSMState
        {
            public string log = "";
            public override void OnEnter(FSMState prevState) => log += "enter ";
            public override void OnExit(FSMState nextState) => log += "exit ";
            public override void Update() => log += "update ";
        }

        [Fact]
        public void TheCurrentStateIsEnteredAgainOnlyWhenAskedTo()
        {
            var board = new FSMBlackboard();
            var (a, b) = (new Recorded(), new Recorded());
            board.SetCurrState(a);
            board.SetCurrState(a);
            board.UpdateTick();
            board.SetCurrState(a, true);
            board.SetCurrState(b);
            // Trace: the first set enters a, the second set of a does nothing, UpdateTick updates
            // a, the forced set exits and re-enters a, and setting b exits a.
            Assert.Equal("enter update exit enter exit ", a.log);
            Assert.Equal(("enter ", b), (b.log, board.currState));
        }
    }
}
