/*
 * Builds every scene and prefab in code and registers each builder under the path or key the game
 * asks for. Register fills the scene table and the Addressables prefab table once, and loading a
 * scene or prefab then runs the matching builder. Each builder creates objects with the small
 * helpers below and fills the scripts' fields. The two levels share BuildLevel, which makes the
 * camera, board and input objects. It then hands the GridHolder to a per-level callback that
 * places start, end, obstacle and converter units.
 */
using System.Collections.Generic;
using NewPlayText;
using NewPlayText.GraphSpace;
using Telvelor.BaseSystem;
using Telvelor.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The scenes and prefabs of the Unity project, built in code and wired as the scene files
    /// wire them, and registered with the engine and Addressables stand-ins.
    /// </summary>
    public static class GameScenes
    {
        /// <summary>
        /// These paths are keys given to SceneManager.RegisterScene and are also the level names
        /// stored on PlayText and GridHolder, so the strings must match exactly.
        /// </summary>
        public const string Level01 = "Assets/Scenes/Levels/Level01.unity";
        public const string Level02 = "Assets/Scenes/Levels/Level02.unity";
        /// <summary>
        /// Addressables keys; the same strings go into the AssetReferences given to PlayText and
        /// LineDrawer, tying those scripts to BuildOptionButton and BuildLineUnit.
        /// </summary>
        public const string OptionButtonKey = "Assets/Prefabs/UI/OptionButton.prefab";
        public const string LineUnitKey = "Assets/Prefabs/Board/LineUnit.prefab";
        /// <summary>
        /// Layer index of the board; MouseClickProjector gets the mask 1 &lt;&lt; 8 = 256, which
        /// selects only this layer.
        /// </summary>
        public const int BoardLayer = 8;

        /// <summary>
        /// Non-null once Register has run: it guards against registering twice and supplies the
        /// sprites and dialogue graphs the builders read, so building a scene before Register
        /// dereferences null.
        /// </summary>
        public static GameAssets Assets { get; private set; }

        public static void Register()
        {
            if (Assets != null)
            {
                return;
            }
            Assets = new GameAssets();
            // The init scene is keyed by a full asset path built from Constant.InitSceneName,
            // while the menu and dialogue scenes are keyed by the bare constants.
            SceneManager.RegisterScene("Assets/Scenes/" + Constant.InitSceneName + ".unity", () => Make("InitSceneStarter").AddComponent<InitSceneStarter>());
            SceneManager.RegisterScene(Constant.MainMenuSceneName, BuildMainMenu);
            SceneManager.RegisterScene(Constant.GameMainLevelName, BuildDialogScene);
            // Level01 is a 7x5 board leading to Level02, with an opening dialogue and no go-back
            // dialogue; RED and BLUE run from column 1 to column 5 on rows 1 and 3, with the
            // obstacle at (3, 2) between them.
            SceneManager.RegisterScene(Level01, () => BuildLevel(7, 5, Level02, null, Assets.LevelOpening, board =>
            {
                Point<StartPointUnit>(board, 1, 1, "RED");
                Point<EndPointUnit>(board, 5, 1, "RED");
                Point<StartPointUnit>(board, 1, 3, "BLUE");
                Point<EndPointUnit>(board, 5, 3, "BLUE");
                Obstacle(board, 3, 2, 1, 1);
            }));
            // Level02 has no next level and a go-back dialogue instead of an opening one; the only
            // GREEN source placed is the converter's output, and the GREEN end point waits on row
            // 2.
            SceneManager.RegisterScene(Level02, () => BuildLevel(7, 5, null, Assets.GoBack, null, board =>
            {
                Point<StartPointUnit>(board, 1, 1, "RED");
                Point<StartPointUnit>(board, 1, 3, "BLUE");
                Converter(board, 3, 1, "GREEN");
                Point<EndPointUnit>(board, 5, 2, "GREEN");
                Obstacle(board, 2, 2, 1, 1);
            }));
            Addressables.RegisterPrefab(Constant.LoadingPanelPath, BuildLoadingPanel);
            Addressables.RegisterPrefab(OptionButtonKey, BuildOptionButton);
            Addressables.RegisterPrefab(LineUnitKey, BuildLineUnit);
        }

        #region Building blocks
        /// <summary>
        /// SetParent with worldPositionStays false keeps the default local transform under the
        /// parent; a null parent leaves the object at the scene root.
        /// </summary>
        public static GameObject Make(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        static T Add<T>(string name, Transform parent) where T : Component
        {
            return Make(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// Ties interactable and blocksRaycasts to visibility, so alpha 0 gives a hidden group that
        /// takes no input. Screenshot.Buttons checks both values, so buttons in a group built at 0
        /// stay unlisted until a script raises the alpha and turns interaction back on.
        /// </summary>
        static CanvasGroup Group(string name, Transform parent, float alpha)
        {
            var group = Add<CanvasGroup>(name, parent);
            group.alpha = alpha;
            group.interactable = group.blocksRaycasts = alpha > 0;
            return group;
        }

        /// <summary>
        /// The object is named after the label, and a child Text holds the same label;
        /// Screenshot.Label reads it there, which is how the button command matches buttons.
        /// </summary>
        static Button LabelledButton(string label, Transform parent)
        {
            var button = Add<Button>(label, parent);
            Add<Text>("Label", button.transform).text = label;
            return button;
        }

        /// <summary>
        /// Each body gets its own material, named after the object, with _Color set;
        /// Screenshot.Colour reads that property to report the unit's state.
        /// </summary>
        static Renderer Body(GameObject go, Color color)
        {
            var renderer = go.AddComponent<Renderer>();
            renderer.sharedMaterial = new Material(go.name);
            renderer.sharedMaterial.SetColor("_Color", color);
            return renderer;
        }

        /// <summary>
        /// Heads start inactive; Screenshot.Lit counts a head only when its activeSelf is true.
        /// </summary>
        static GameObject Head(string name, Transform parent)
        {
            var head = Make(name, parent);
            head.SetActive(false);
            return head;
        }
        #endregion

        #region Scenes
        /// <summary>
        /// The menu starts with a transparent background and a hidden, non-interactive button
        /// group. ShowMenu receives these along with the music references, and the two buttons call
        /// its EnterGame and QuitGame.
        /// </summary>
        static void BuildMainMenu()
        {
            var canvas = Make("MenuCanvas");
            var background = Add<Image>("Background", canvas.transform);
            background.sprite = Assets.MenuBackground;
            background.color = new Color(1, 1, 1, 0);
            var horrorText = Add<Text>("HorrorText", canvas.transform);
            var buttons = Group("Buttons", canvas.transform, 0);
            var menu = canvas.AddComponent<ShowMenu>();
            menu.NextLevelPath = Constant.GameMainLevelName;
            menu.normalSFX = GameAssets.MenuMusic;
            menu.horrorSFX = GameAssets.HorrorMusic;
            menu.horrorShortSFX = GameAssets.HorrorShortSFX;
            menu.background = background;
            menu.horroTxt = horrorText;
            menu.btnGroup = buttons;
            LabelledButton("Enter Game", buttons.transform).onClick.AddListener(menu.EnterGame);
            LabelledButton("Quit", buttons.transform).onClick.AddListener(menu.QuitGame);
            Make("EventSystem").AddComponent<EventSystem>();
        }

        /// <summary>
        /// Builds the canvas with background, avatar slots, bubble, name plate, pointer, options
        /// and black screen, then wires PlayText, the in-game menu and the starter holding the main
        /// graph.
        /// </summary>
        static void BuildDialogScene()
        {
            var canvas = Make("DialogCanvas");
            var bgMgr = Add<BackgroundMgr>("Background", canvas.transform);
            bgMgr.BackgroundImg = bgMgr.gameObject.AddComponent<Image>();
            bgMgr.BackgroundImg.color = Color.black;

            var avatarMgr = Add<AvatarMgr>("Avatars", canvas.transform);
            foreach (var position in new[] { AvatarPosition.Left, AvatarPosition.Middle, AvatarPosition.Right })
            {
                var slot = Make("Avatar" + position, avatarMgr.transform);
                var rect = slot.AddComponent<RectTransform>();
                // x is 400 plus 400 times the enum's integer value, so a value of 1 gives 800; all
                // slots sit at height 300.
                rect.position = new Vector3(400 + 400 * (int)position, 300, 0);
                var reference = new AvatarReference { position = position, avatarRect = rect, avatarImg = slot.AddComponent<Image>() };
                reference.canvasGroup = slot.AddComponent<CanvasGroup>();
                // Slots start invisible; Screenshot prints a slot as '-' until its alpha is above
                // zero and it has a sprite.
                reference.canvasGroup.alpha = 0;
                avatarMgr.avatarSetups.Add(reference);
            }

            // DialogRoot starts at 0, so the bubble and name plate, built at alpha 1, still
            // multiply to 0 until the root is raised; the pointer and options also start at 0
            // themselves.
            var all = Group("DialogRoot", canvas.transform, 0);
            var bubble = Group("Bubble", all.transform, 1);
            var bubbleHolder = bubble.gameObject.AddComponent<RectTransform>();
            bubbleHolder.position = new Vector3(800, 150, 0);
            var displayText = Add<TMP_Text>("Text", bubble.transform);
            var nameDisplay = Group("Name", bubble.transform, 1);
            var nameText = Add<TMP_Text>("NameText", nameDisplay.transform);
            var pointerCanvas = Group("Pointer", bubble.transform, 0);
            var pointer = pointerCanvas.gameObject.AddComponent<RectTransform>();
            pointer.anchoredPosition = new Vector2(700, 40);
            var optionGroup = Group("Options", all.transform, 0);
            var optionHolder = Make("OptionHolder", optionGroup.transform).AddComponent<RectTransform>();
            var blackScreen = Group("BlackScreen", canvas.transform, 0);

            // PlayText sits on its own root object outside the canvas; only the references set
            // here connect it to the UI.
            var playText = Make("PlayText").AddComponent<PlayText>();
            playText.MiniGameLevel_01 = Level01;
            playText.AllDialogRelated = all;
            playText.BubbleGroup = bubble;
            playText.BubbleHolder = bubbleHolder;
            playText.DisplayText = displayText;
            playText.AvatarMgr = avatarMgr;
            playText.bgMgr = bgMgr;
            playText.blackScreenGroup = blackScreen;
            playText.NameDisplay = nameDisplay;
            playText.NameText = nameText;
            playText.PointerCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            playText.PointerCanvas = pointerCanvas;
            playText.Pointer = pointer;
            playText.PointerDownHeight = -8;
            playText.OptionGroup = optionGroup;
            playText.OptionHolder = optionHolder;
            // OptionButtonKey is the key BuildOptionButton is registered under.
            playText.OptionItem = new AssetReference(OptionButtonKey);
            playText.TypingSpeed = 30;

            Make("InGameSceneMgr").AddComponent<InGameSceneMgr>();
            // The in-game menu is a root canvas built hidden and non-interactive; its Resume and
            // Main Menu buttons get no listeners here.
            var menuCanvas = Group("GameMenuCanvas", null, 0);
            menuCanvas.gameObject.AddComponent<InGameMenuUICTRL>().canvasGroup = menuCanvas;
            var menuPanel = Add<UIBase>("GameMenuPanel", menuCanvas.transform);
            LabelledButton("Resume", menuPanel.transform);
            LabelledButton("Main Menu", menuPanel.transform);
            Make("EventSystem").AddComponent<EventSystem>();
            Make("DialogSceneStarter").AddComponent<DialogSceneStarter>().dialogueGraph = Assets.Main;
        }

        /// <summary>
        /// The board lies in the XZ plane, one world unit a cell, with cell (0, 0) at the world's
        /// origin; the camera above it sees 100 screen pixels a cell.
        /// </summary>
        public static void BuildLevel(int width, int height, string nextLevel, DialogueGraph goBack, DialogueGraph opening, System.Action<GridHolder> placeUnits)
        {
            var camera = Make("Main Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 10, 0);

            var gridHolder = Make("GridHolder").AddComponent<GridHolder>();
            gridHolder.Width = width;
            gridHolder.Height = height;
            gridHolder.NextLevelName = nextLevel;
            gridHolder.GoBackDialogue = goBack;

            var collider = gridHolder.gameObject.AddComponent<BoxCollider>();
            gridHolder.gameObject.layer = BoardLayer;
            // A box centred on (width/2, -0.5, height/2) with size (width, 1, height) covers x
            // 0..width and z 0..height with its top face at y 0, where units stand; for 7x5 the
            // centre is (3.5, -0.5, 2.5).
            gridHolder.transform.position = new Vector3(width / 2f, -0.5f, height / 2f);
            collider.size = new Vector3(width, 1, height);

            gridHolder.LineDrawer = Make("LineDrawer").AddComponent<LineDrawer>();
            gridHolder.LineDrawer.gridHolder = gridHolder;
            gridHolder.LineDrawer.LineUnit = new AssetReference(LineUnitKey);
            gridHolder.MouseClickProjector = Make("MouseClickProjector").AddComponent<MouseClickProjector>();
            gridHolder.MouseClickProjector.gridHolder = gridHolder;
            gridHolder.MouseClickProjector.detectLayer = 1 << BoardLayer;

            placeUnits(gridHolder);

            // Levels with no opening dialogue get no ShowDialogue object at all.
            if (opening != null)
            {
                var showDialogue = Make("ShowDialogue").AddComponent<ShowDialogue>();
                showDialogue.projector = gridHolder.MouseClickProjector;
                showDialogue.dialogueGraph = opening;
            }
        }

        /// <summary>
        /// Units are children of the board, with position and size in cells; world position is (x,
        /// 0, y), so grid y maps to world z and a unit at (5, 3) stands at (5, 0, 3).
        /// </summary>
        static T Unit<T>(GridHolder board, string name, int x, int y, int width, int height) where T : UnitBase
        {
            var unit = Make(name, board.transform).AddComponent<T>();
            unit.gridHolder = board;
            unit.Pos_X = x;
            unit.Pos_Y = y;
            unit.Size_Width = width;
            unit.Size_Height = height;
            unit.transform.position = new Vector3(x, 0, y);
            return unit;
        }

        public static void Point<T>(GridHolder board, int x, int y, string lineName) where T : UnitBase
        {
            // Names such as "StartPointUnit RED" are what Screenshot prints for the unit.
            var unit = Unit<T>(board, $"{typeof(T).Name} {lineName}", x, y, 1, 1);
            var renderer = Body(unit.gameObject, Color.grey);
            var heads = new[] { Head("TopPort", unit.transform), Head("LeftPort", unit.transform), Head("BottomPort", unit.transform), Head("RightPort", unit.transform) };
            // A T that is neither start nor end keeps its body and heads but gets no line name,
            // renderer link or colours.
            if (unit is StartPointUnit start)
            {
                start.LineName = lineName;
                // HighlightColor's red of 2 exceeds the 1.01 that Screenshot.Colour uses to tell
                // highlighted from white (1) and grey (0.5).
                start.myRenderer = renderer;
                (start.TopPort, start.LeftPort, start.BottomPort, start.RightPort) = (heads[0], heads[1], heads[2], heads[3]);
                (start.DeactiveColor, start.ActiveColor, start.HighlightColor) = (Color.grey, Color.white, new Color(2, 2, 2));
            }
            else if (unit is EndPointUnit end)
            {
                end.LineName = lineName;
                end.myRenderer = renderer;
                (end.TopPort, end.LeftPort, end.BottomPort, end.RightPort) = (heads[0], heads[1], heads[2], heads[3]);
                (end.DeactiveColor, end.ActiveColor, end.HighlightColor) = (Color.grey, Color.white, new Color(2, 2, 2));
            }
        }

        static void Obstacle(GridHolder board, int x, int y, int width, int height)
        {
            Body(Unit<ObstacleUnit>(board, "Obstacle", x, y, width, height).gameObject, Color.black);
        }

        /// <summary>A 1x3 converter: RED in at the bottom, BLUE in at the top, the output between.</summary>
        public static void Converter(GridHolder board, int x, int y, string outName)
        {
            // Ports are children whose Pos values count from the converter's cell: ins at 0 and 2,
            // out at 1. So the converter at (3, 1) in Level02 takes RED on row 1, gives GREEN on
            // row 2 and takes BLUE on row 3.
            var converter = Unit<ConverterUnit>(board, "Converter", x, y, 1, 3);
            foreach (var (lineName, localY) in new[] { ("RED", 0), ("BLUE", 2) })
            {
                var port = Make("InPort " + lineName, converter.transform).AddComponent<ConverterInPort>();
                (port.Pos_X, port.Pos_Y, port.LineName) = (0, localY, lineName);
                port.myRenderer = Body(port.gameObject, Color.grey);
                (port.TopPort, port.LeftPort, port.BottomPort, port.RightPort) = (Head("TopPort", port.transform), Head("LeftPort", port.transform), Head("BottomPort", port.transform), Head("RightPort", port.transform));
                (port.DeactiveColor, port.ActiveColor, port.HighlightColor) = (Color.grey, Color.white, new Color(2, 2, 2));
                // The converter reaches its ports only through these lists, RED added first, then
                // BLUE.
                converter.converterInPorts.Add(port);
            }
            var outPort = Make("OutPort " + outName, converter.transform).AddComponent<ConverterOutPort>();
            (outPort.Pos_X, outPort.Pos_Y, outPort.LineName) = (0, 1, outName);
            outPort.myRenderer = Body(outPort.gameObject, Color.grey);
            (outPort.TopPort, outPort.LeftPort, outPort.BottomPort, outPort.RightPort) = (Head("TopPort", outPort.transform), Head("LeftPort", outPort.transform), Head("BottomPort", outPort.transform), Head("RightPort", outPort.transform));
            (outPort.DeactiveColor, outPort.ActiveColor, outPort.HighlightColor) = (Color.grey, Color.white, new Color(2, 2, 2));
            converter.converterOutPorts.Add(outPort);
        }
        #endregion

        #region Prefabs
        static GameObject BuildLoadingPanel()
        {
            // Screenshot reads this image's fillAmount as the loading percentage.
            var panel = Make("LoadingPanel").AddComponent<LoadingMgrPanel>();
            panel.progressImage = Add<Image>("Progress", panel.transform);
            return panel.gameObject;
        }

        static GameObject BuildOptionButton()
        {
            var option = Make("OptionButton").AddComponent<OptionButton>();
            option.optionText = Add<TMP_Text>("Text", option.transform);
            // The button command invokes onClick, so it reaches OptionButton.OnClick the same way
            // a click does.
            option.gameObject.AddComponent<Button>().onClick.AddListener(option.OnClick);
            return option.gameObject;
        }

        /// <summary>
        /// Also the invalid line colour; Screenshot compares a preview's _LineBaseColor with it to
        /// print valid or INVALID.
        /// </summary>
        public static readonly Color InvalidColor = new Color(1, 0, 0);

        /// <summary>
        /// A one-cell line prefab with colours for INVALID, RED, BLUE and GREEN, and sixteen child
        /// pieces sharing one material, each assigned to the field of the same name.
        /// </summary>
        static GameObject BuildLineUnit()
        {
            var unit = Make("LineUnit").AddComponent<LineUnit>();
            unit.Size_Width = unit.Size_Height = 1;
            unit.lineSettings = ScriptableObject.CreateInstance<LineSettingsDataSO>();
            unit.lineSettings.InvalidLineColor = Colors("INVALID", InvalidColor);
            foreach (var (lineName, color) in new[] { ("RED", new Color(1, 0.3f, 0.3f)), ("BLUE", new Color(0.3f, 0.5f, 1)), ("GREEN", new Color(0.3f, 1, 0.4f)) })
            {
                unit.lineSettings.lineColorDatas.Add(Colors(lineName, color));
            }
            var material = new Material("Line");
            var pieces = new Dictionary<string, GameObject>();
            foreach (string piece in new[] { "BottomLeft", "LeftTop", "TopRight", "RightBottom", "BottomRight", "LeftBottom", "TopLeft", "RightTop", "BottomTop", "TopBottom", "LeftRight", "RightLeft", "Half_BottomTop", "Half_LeftRight", "Half_TopBottom", "Half_RightLeft" })
            {
                // The dictionary only serves the name lookups below; a misspelt key there throws
                // KeyNotFoundException.
                pieces[piece] = Make(piece, unit.transform);
                pieces[piece].AddComponent<Renderer>().sharedMaterial = material;
            }
            (unit.BottomLeft, unit.LeftTop, unit.TopRight, unit.RightBottom) = (pieces["BottomLeft"], pieces["LeftTop"], pieces["TopRight"], pieces["RightBottom"]);
            (unit.BottomRight, unit.LeftBottom, unit.TopLeft, unit.RightTop) = (pieces["BottomRight"], pieces["LeftBottom"], pieces["TopLeft"], pieces["RightTop"]);
            (unit.BottomTop, unit.TopBottom, unit.LeftRight, unit.RightLeft) = (pieces["BottomTop"], pieces["TopBottom"], pieces["LeftRight"], pieces["RightLeft"]);
            (unit.Half_BottomTop, unit.Half_LeftRight, unit.Half_TopBottom, unit.Half_RightLeft) = (pieces["Half_BottomTop"], pieces["Half_LeftRight"], pieces["Half_TopBottom"], pieces["Half_RightLeft"]);
            return unit.gameObject;
        }

        static LineColorData Colors(string lineName, Color color)
        {
            // Edge, base and wire all get the same colour.
            return new LineColorData { LineName = lineName, LineEdgeColor = color, LineBaseColor = color, LineWireColor = color };
        }
        #endregion
    }
}
