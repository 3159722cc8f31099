/*
 * The constructor builds each graph with helpers that add one configured node, then Chain links
 * the nodes in order through their "Output" and "Input" ports. HackIntro is built first, because
 * Jump stores the target graph when the node is made and LookAround and Main point at it. Main's
 * option node is made before its main line, so the two branch chains can start from its per-option
 * ports. The static sound fields are created once, when the class is first used.
 */
using System;
using FMODUnity;
using NewPlayText;
using NewPlayText.GraphSpace;
using UnityEngine;
using XNode;

namespace Example
{
    /// <summary>
    /// The assets a Unity project would hold: sprites (blank placeholders), the two speakers, the
    /// FMOD events and the dialogue graphs, wired as the graph editor would wire them.
    /// </summary>
    public class GameAssets
    {
        /// <summary>
        /// Static initialisers, so these exist before any GameAssets constructor runs.
        /// </summary>
        public static readonly EventReference MenuMusic = Sound("event:/Music/Menu");
        public static readonly EventReference HorrorMusic = Sound("event:/Music/Horror");
        /// <summary>
        /// A second argument above zero is passed to RuntimeManager.SetEventLength; the music
        /// events pass none.
        /// </summary>
        public static readonly EventReference HorrorShortSFX = Sound("event:/SFX/HorrorShort", 0.1f);
        public static readonly EventReference DialogueMusic = Sound("event:/Music/Dialogue");
        public static readonly EventReference KeyboardSFX = Sound("event:/SFX/Keyboard", 0.4f);

        public readonly Sprite Room = new Sprite("Room");
        public readonly Sprite ServerHall = new Sprite("ServerHall");
        public readonly Sprite MenuBackground = new Sprite("MenuBackground");

        /// <summary>
        /// Set in the constructor. Each person has only the expressions listed there, and
        /// SetAvatarNode matches expressions by exact name.
        /// </summary>
        public readonly TalkingPerson Ada;
        public readonly TalkingPerson Kai;

        public readonly DialogueGraph Main;
        public readonly DialogueGraph LookAround;
        public readonly DialogueGraph HackIntro;
        public readonly DialogueGraph LevelOpening;
        public readonly DialogueGraph GoBack;

        public GameAssets()
        {
            Ada = Person("Ada", "艾达", "normal", "smile");
            Kai = Person("Kai", "凯", "normal", "angry");

            // Built first because LookAround and Main jump to it, and a Jump node keeps the graph
            // reference it is given.
            HackIntro = ScriptableObject.CreateInstance<DialogueGraph>();
            HackIntro.name = "HackIntro";
            // One StartNode and one chain per language, so GetStartPoint finds a path for either
            // language in this graph.
            foreach (string language in new[] { "English", "中文" })
            {
                // No profile is filled here, so GetValue finds no UserName and {UserName} shows as
                // written unless code calls SetValue. The JumpToMiniGameNode comes last, so it
                // needs no Output port.
                Chain(HackIntro, Start(HackIntro, language),
                    Avatar(HackIntro, Kai, "normal", SetAvatarNode.AvatarControlType.Hide, AvatarPosition.Middle),
                    Music(HackIntro, BGMNodeControlType.Stop),
                    Line(HackIntro, Ada, language == "English" ? "Connect every line to its end, {UserName}." : "把每条线连到终点，{UserName}。"),
                    Add<JumpToMiniGameNode>(HackIntro));
            }

            LookAround = ScriptableObject.CreateInstance<DialogueGraph>();
            LookAround.name = "LookAround";
            // English only, so GetStartPoint returns null for "中文" in this graph.
            Chain(LookAround, Start(LookAround, "English"),
                Background(LookAround, ServerHall),
                Line(LookAround, Kai, "The server hall. Loud, isn't it?"),
                Jump(LookAround, JumpToGraphNode.JumpType.BlackScreen, HackIntro));

            Main = ScriptableObject.CreateInstance<DialogueGraph>();
            Main.name = "Main";
            // Made ahead of the chain so the branch chains below can start from it. It is last in
            // the main chain, which never reads its Output port.
            OptionNode choice = Options(Main, "Open the terminal", "Look around first");
            Chain(Main, Start(Main, "English"),
                Background(Main, Room),
                Music(Main, BGMNodeControlType.Play),
                Avatar(Main, Ada, "normal", SetAvatarNode.AvatarControlType.Show, AvatarPosition.Left, AvatarAnimation.FadeLeft),
                Line(Main, Ada, "Hello, {UserName}. The lights went out an hour ago."),
                Avatar(Main, Kai, "normal", SetAvatarNode.AvatarControlType.Show, AvatarPosition.Right, AvatarAnimation.FadeRight),
                Line(Main, Kai, "Someone locked the doors from the inside."),
                Add<PlayAudioNode>(Main, n => n.Audio = KeyboardSFX),
                Add<WaitNode>(Main, n => n.WaitTime = 1),
                choice);
            // Option 0 leads on through port "Options 0" into its own branch.
            Chain(Main, choice, 0,
                Avatar(Main, Ada, "smile", SetAvatarNode.AvatarControlType.Show, AvatarPosition.Left),
                Line(Main, Ada, "Let's get in, then."),
                Avatar(Main, Kai, "angry", SetAvatarNode.AvatarControlType.Show, AvatarPosition.Middle),
                Jump(Main, JumpToGraphNode.JumpType.BlackScreen, HackIntro));
            // Option 1 switches graphs at once, with no black screen.
            Chain(Main, choice, 1,
                Line(Main, Ada, "Fine, a short walk."),
                Jump(Main, JumpToGraphNode.JumpType.DirectlyJump, LookAround));
            // The Chinese path is shorter and has no choice. Both StartNodes live in this one
            // graph.
            Chain(Main, Start(Main, "中文"),
                Background(Main, Room),
                Line(Main, Ada, "你好，{UserName}。"),
                Jump(Main, JumpToGraphNode.JumpType.DirectlyJump, HackIntro));

            // Neither graph is a jump target of the graphs above, so they can be built in any
            // order.
            LevelOpening = ScriptableObject.CreateInstance<DialogueGraph>();
            LevelOpening.name = "LevelOpening";
            GoBack = ScriptableObject.CreateInstance<DialogueGraph>();
            GoBack.name = "GoBack";
            foreach (string language in new[] { "English", "中文" })
            {
                bool english = language == "English";
                // A single line per language. With nothing after it, MoveNext returns null and the
                // path ends.
                Chain(LevelOpening, Start(LevelOpening, language),
                    Line(LevelOpening, Ada, english ? "Drag from a start point to the end of the same colour." : "从起点拖到同色的终点。"));
                // The walk is held at the EventNode before Kai's line, and it ends at
                // ReceiveFromCode.
                Chain(GoBack, Start(GoBack, language),
                    Background(GoBack, Room),
                    Avatar(GoBack, Ada, "smile", SetAvatarNode.AvatarControlType.Show, AvatarPosition.Left),
                    Line(GoBack, Ada, english ? "The doors are open. Well done, {UserName}." : "门开了。干得好，{UserName}。"),
                    Add<EventNode>(GoBack),
                    Line(GoBack, Kai, english ? "Now, who locked them?" : "那么，是谁锁的门？"),
                    Add<ReceiveFromCode>(GoBack));
            }
        }

        /// <summary>
        /// Each call makes a new random Guid, so the reference's Guid does not depend on the path.
        /// </summary>
        static EventReference Sound(string path, float length = 0f)
        {
            if (length > 0f)
            {
                RuntimeManager.SetEventLength(path, length);
            }
            return new EventReference { Path = path, Guid = new FMOD.GUID(Guid.NewGuid()) };
        }

        static TalkingPerson Person(string name, string nameZh, params string[] expressions)
        {
            var person = ScriptableObject.CreateInstance<TalkingPerson>();
            // The assignment runs right to left, so the asset name, Name and Name_enUS all get the
            // English name.
            person.name = person.Name = person.Name_enUS = name;
            person.Name_zhCN = nameZh;
            foreach (string expression in expressions)
            {
                // Sprites are named like "Ada_smile".
                person.expressions.Add(new ExpressionData { Name = expression, avatarSprite = new Sprite(name + "_" + expression) });
            }
            return person;
        }

        static T Add<T>(DialogueGraph graph, Action<T> setup = null) where T : Node
        {
            // AddNode puts the node in graph.nodes, where GetStartPoint searches. setup runs
            // afterwards.
            T node = graph.AddNode<T>();
            setup?.Invoke(node);
            return node;
        }

        static StartNode Start(DialogueGraph graph, string language) => Add<StartNode>(graph, n => n.Language = language);

        static DialogueNode Line(DialogueGraph graph, TalkingPerson person, string text) => Add<DialogueNode>(graph, n =>
        {
            n.TalkingPerson = person;
            n.DialogText = text;
        });

        /// <summary>
        /// Animation defaults to Fade when not given.
        /// </summary>
        static SetAvatarNode Avatar(DialogueGraph graph, TalkingPerson person, string expression, SetAvatarNode.AvatarControlType control, AvatarPosition position, AvatarAnimation animation = AvatarAnimation.Fade) => Add<SetAvatarNode>(graph, n =>
        {
            n.talkingPerson = person;
            n.Expression = expression;
            n.avatarControlType = control;
            n.avatarPosition = position;
            n.animation = animation;
        });

        static SetBGMNode Music(DialogueGraph graph, BGMNodeControlType control) => Add<SetBGMNode>(graph, n =>
        {
            n.controlType = control;
            // Every Music node carries DialogueMusic, Stop nodes too, where SetBGMNode does not
            // use it.
            n.BGM = DialogueMusic;
        });

        static SetBackgroundNode Background(DialogueGraph graph, Sprite sprite) => Add<SetBackgroundNode>(graph, n => n.BackgroundImg = sprite);

        static JumpToGraphNode Jump(DialogueGraph graph, JumpToGraphNode.JumpType type, DialogueGraph next) => Add<JumpToGraphNode>(graph, n =>
        {
            n.jumpType = type;
            n.NextGraph = next;
        });

        static OptionNode Options(DialogueGraph graph, params string[] texts) => Add<OptionNode>(graph, n =>
        {
            for (int i = 0; i < texts.Length; i++)
            {
                n.Options.Add(new OptionNode.Option { Text = texts[i] });
                // For ["a", "b"] this makes ports "Options 0" and "Options 1", the names
                // OptionNode.MoveNext builds from an index. With Override, a new link on that port
                // replaces the old one.
                n.AddDynamicOutput(typeof(Empty), ConnectionType.Override, fieldName: "Options " + i);
            }
        });

        /// <summary>Joins each node's output to the next node's input, as drawn in the graph editor.</summary>
        public static void Chain(DialogueGraph graph, params Node[] nodes)
        {
            // The loop stops at the pair before the last node, so the last node needs no Output
            // port. A list of one node or none links nothing.
            for (int i = 0; i + 1 < nodes.Length; i++)
            {
                // A missing port makes GetOutputPort or GetInputPort return null and this line
                // throw. So every node but the last needs "Output", and every node but the first
                // needs "Input".
                nodes[i].GetOutputPort("Output").Connect(nodes[i + 1].GetInputPort("Input"));
            }
        }

        static void Chain(DialogueGraph graph, OptionNode option, int index, params Node[] nodes)
        {
            // nodes must hold at least one node, or nodes[0] throws.
            option.GetOutputPort("Options " + index).Connect(nodes[0].GetInputPort("Input"));
            Chain(graph, nodes);
        }
    }
}
