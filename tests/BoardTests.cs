/*
 * Plays the line puzzle board as a player would, through World's simulated pointer and key input,
 * and checks the grid's cells, the line being drawn and its preview, the units' port heads and
 * colours, and the scene changes when a level ends. The static helpers read that state from a
 * GridHolder, and Board registers and loads a level of the test's own, built with
 * GameScenes.BuildLevel. Two tests leave the board: one covers the main menu's fade-in and
 * buttons, and the other runs the program as a separate process with the horror_version argument
 * and reads its output.
 */
using System.Diagnostics;
using System.Linq;
using Example;
using NewPlayText;
using Telvelor.BaseSystem;
using Telvelor.Framework;
using Telvelor.Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class BoardTests
    {
        /// <summary>
        /// Casts whatever unit the cell refers to, so a cell holding a unit of another type makes
        /// the cast throw.
        /// </summary>
        static T Unit<T>(GridHolder grid, int x, int y) where T : UnitBase => (T)grid.AllGridData[x, y].unitRefering;

        /// <summary>
        /// Looks among the unit's direct children for exactly one child with that name (Single
        /// throws otherwise) and tells whether it is shown, which is how a linked port reads.
        /// </summary>
        static bool Head(Component unit, string head) => unit.transform.Cast<Transform>().Single(t => t.gameObject.name == head).gameObject.activeSelf;

        static Color Colour(Component unit) => unit.GetComponent<Renderer>().material.GetColor("_Color");

        static LineDrawerNewDrawingState Drawing(GridHolder grid) => grid.LineDrawer.board.drawingState;

        /// <summary>
        /// The preview counts as valid unless the first renderer under the hover piece is tinted
        /// GameScenes.InvalidColor.
        /// </summary>
        static bool PreviewValid(GridHolder grid) =>
            !Drawing(grid).hoverLineUnit.GetComponentsInChildren<Renderer>()[0].material.GetColor("_LineBaseColor").Equals(GameScenes.InvalidColor);

        /// <summary>
        /// Counts Line cells over the whole board. Start and end cells are not Line cells, so a
        /// line from (1,1) to (5,1) counts 3, for x from 2 to 4.
        /// </summary>
        static int LineCells(GridHolder grid) => Enumerable.Range(0, grid.Width).Sum(x => Enumerable.Range(0, grid.Height).Count(y => World.Cell(grid, x, y) == SingleGridType.Line));

        static (int, int)[] KeyPoints(GridHolder grid) => Drawing(grid).lineDrawer.currVirtualLine.keyPoints.Select(p => (p.xPos, p.yPos)).ToArray();

        /// <summary>A board of the test's own beside the dialogue, built as the example's levels are.</summary>
        static GridHolder Board(string path, int width, int height, System.Action<GridHolder> placeUnits)
        {
            // Registering an already used path replaces its builder; World.Level then loads the
            // scene and returns its board.
            SceneManager.RegisterScene(path, () => GameScenes.BuildLevel(width, height, null, World.Assets.GoBack, null, placeUnits));
            return World.Level(path);
        }

        /// <summary>
        /// Finds the one button whose shown label matches and clicks it; Single throws if none or
        /// several match.
        /// </summary>
        static void Button(string label) => Object.FindObjectsOfType<Button>().Single(b => Screenshot.Label(b) == label).onClick.Invoke();

        [Fact]
        public void MainMenuFadesInWithMusicAndItsButtonsEnterOrQuit()
        {
            World.Load(Constant.MainMenuSceneName);
            var menu = Object.FindObjectOfType<ShowMenu>();
            Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
            var music = World.Events(GameAssets.MenuMusic.Path).Last();
            Assert.True(World.Playing(music));
            // At 1.5 s the menu is still fully transparent and its buttons are locked; by 5.5 s it
            // has faded in and they are usable.
            World.Wait(1.5f);
            Assert.Equal((0f, false), (menu.background.color.a, menu.btnGroup.interactable));
            World.Wait(4f);
            Assert.Equal((1f, true), (menu.background.color.a, menu.btnGroup.interactable));

            bool quit = false;
            // Quitting is seen through Application.quitting, not through the process ending.
            Application.quitting += () => quit = true;
            Button("Quit");
            Assert.True(quit);

            Button("Enter Game");
            // Entering the game lets the menu music fade out rather than cut off, and then the
            // main level loads.
            Assert.Equal(FMOD.Studio.STOP_MODE.ALLOWFADEOUT, music.StopMode);
            World.RunUntil(() => SceneManager.GetActiveScene().path == Constant.GameMainLevelName);
        }

        [Fact]
        public void HorrorVersionTakesTheScreenTypesItsMessageAndEnds()
        {
            // The built program runs as a child process in horror_version mode; its input is a
            // script of commands, and closing the input ends the script.
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(Program).Assembly.Location}\" horror_version")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using var game = Process.Start(start);
            game.StandardInput.WriteLine("wait 12.5");
            game.StandardInput.WriteLine("look");
            game.StandardInput.Close();
            string output = game.StandardOutput.ReadToEnd();
            // The program gets up to 60 s to exit by itself, and its output must end with the quit
            // call.
            Assert.True(game.WaitForExit(60000));

            Assert.Contains("screen 1920x1080 full screen", output);
            Assert.Contains("big text: \"CONTROL IS MINE NOW!!!\"", output);
            // The short horror sound is started exactly 22 times during the run.
            Assert.Equal(22, output.Split('\n').Count(l => l.StartsWith("FMOD start event:/SFX/HorrorShort")));
            Assert.EndsWith("Application.Quit", output.Trim());
        }

        [Fact]
        public void LineFollowsThePointerAndIsCommittedAtItsEnd()
        {
            var grid = World.Level(GameScenes.Level01);
            World.Drag((1, 1), (2, 1), (3, 1));
            // The first drag gives one key point at (2,1) and the preview piece under the pointer
            // at (3,1), while nothing is on the grid yet.
            Assert.Equal((2, 1), Drawing(grid).lineDrawer.currVirtualLine.keyPoints.Select(p => (p.xPos, p.yPos)).Single());
            Assert.Equal((3, 1), (Drawing(grid).hoverLineUnit.Pos_X, Drawing(grid).hoverLineUnit.Pos_Y));
            Assert.True(PreviewValid(grid));
            Assert.Equal(0, LineCells(grid));

            World.Point(4, 1);
            World.Point(5, 1);
            // Reaching the end point at (5,1) and waiting 1.1 s commits the line: its three cells
            // are named RED, both units show their port heads and active colours, and the drawer
            // turns off.
            World.Wait(1.1f);

            Assert.Equal(3, LineCells(grid));
            Assert.Equal("RED", (string)grid.AllGridData[3, 1].GridData["LineName"]);
            var (start, end) = (Unit<StartPointUnit>(grid, 1, 1), Unit<EndPointUnit>(grid, 5, 1));
            Assert.True(Head(start, "RightPort") && Head(end, "LeftPort"));
            Assert.Equal((start.ActiveColor, end.ActiveColor), (Colour(start), Colour(end)));
            Assert.IsType<LineDrawerOFFState>(grid.LineDrawer.board.currState);

            var shown = Object.FindObjectsOfType<LineUnit>();
            World.Drag((1, 3), (2, 3), (2, 2));
            // The piece this drag added, other than the hover piece, is its preview; releasing
            // before an end point hides it and commits nothing.
            var preview = Object.FindObjectsOfType<LineUnit>().Except(shown).Where(l => l != Drawing(grid).hoverLineUnit).ToList();
            Assert.Single(preview);
            World.Release();
            Assert.IsType<LineDrawerOFFState>(grid.LineDrawer.board.currState);
            Assert.Equal(3, LineCells(grid));
            Assert.False(preview[0].gameObject.activeSelf);

            grid = Board("Assets/Scenes/Levels/Crowded.unity", 3, 3, board =>
            {
                GameScenes.Point<StartPointUnit>(board, 1, 1, "RED");
                GameScenes.Point<StartPointUnit>(board, 1, 2, "BLUE");
            });
            // Here a second start point sits at (1,2), next to RED's start. The first drag's step
            // from (1,1) to (1,2) is not kept, and the line bends at (2,1) instead, while the
            // second drag keeps all four cells between its start and the pointer at (0,1) as key
            // points.
            World.Drag((1, 1), (1, 2), (2, 2));
            Assert.Equal(new[] { (2, 1) }, KeyPoints(grid));
            World.Release();
            World.Drag((1, 1), (2, 1), (2, 2), (1, 2), (0, 2), (0, 1));
            Assert.Equal(new[] { (2, 1), (2, 2), (1, 2), (0, 2) }, KeyPoints(grid));
        }

        [Fact]
        public void InvalidLinesShowInTheInvalidColoursAndAreNotCommitted()
        {
            var grid = World.Level(GameScenes.Level01);
            // Three drags give an invalid preview: one ending at the end point (5,3), one that
            // turns back onto its own cell (2,1), and one through (2,2) and (3,2).
            World.Drag((1, 1), (2, 1), (2, 2), (2, 3), (3, 3), (4, 3), (5, 3));
            Assert.False(PreviewValid(grid));
            World.Release();

            World.Drag((1, 1), (2, 1), (3, 1), (3, 0), (2, 0), (2, 1));
            Assert.False(PreviewValid(grid));
            World.Release();

            World.Drag((1, 1), (2, 1), (2, 2), (3, 2));
            Assert.False(PreviewValid(grid));
            // An invalid preview is not committed even when the drag goes on to the end at (5,1),
            // so the grid stays empty and the end's head stays hidden.
            World.Point(4, 2);
            World.Point(4, 1);
            World.Point(5, 1);
            World.Release();

            Assert.Equal(0, LineCells(grid));
            Assert.False(Head(Unit<EndPointUnit>(grid, 5, 1), "LeftPort"));
        }

        [Fact]
        public void DraggingBackOntoTheLastCellUndoesTheLastStep()
        {
            var grid = World.Level(GameScenes.Level01);
            World.Drag((1, 3), (2, 3), (2, 4), (3, 4));
            // There are two key points, (2,3) and (2,4), with the pointer at (3,4).
            Assert.Equal(2, Drawing(grid).lineDrawer.currVirtualLine.keyPoints.Count);

            // Pointing back at (2,4), the last key point, undoes the step to (3,4), so (2,4)
            // becomes the line's end and (2,3) its only key point.
            World.Point(2, 4);

            var line = Drawing(grid).lineDrawer.currVirtualLine;
            Assert.Equal((2, 3), line.keyPoints.Select(p => (p.xPos, p.yPos)).Single());
            Assert.Equal((2, 4), (line.EndPoint.xPos, line.EndPoint.yPos));
        }

        [Fact]
        public void RightClickOnALineRemovesAllOfIt()
        {
            var grid = World.Level(GameScenes.Level01);
            World.Drag((1, 1), (2, 1), (3, 1), (4, 1), (5, 1));
            var pieces = Enumerable.Range(2, 3).Select(x => grid.AllGridData[x, 1].unitRefering).ToList();

            // A right click on any one cell removes the whole line. After 0.3 s its pieces are
            // inactive and back under the CachePool, and both end units show no head and their
            // inactive colours.
            World.RightClick(3, 1);
            World.Wait(0.3f);

            Assert.Equal(0, LineCells(grid));
            Assert.All(pieces, p => Assert.Equal((false, CachePool.I().transform), (p.gameObject.activeSelf, p.transform.parent)));
            var (start, end) = (Unit<StartPointUnit>(grid, 1, 1), Unit<EndPointUnit>(grid, 5, 1));
            Assert.False(Head(start, "RightPort") || Head(end, "LeftPort"));
            Assert.Equal((start.DeactiveColor, end.DeactiveColor), (Colour(start), Colour(end)));
        }

        [Fact]
        public void ConverterOutputsWakeWhenEveryInputIsFedAndLoseTheirLinesWithAnInput()
        {
            var grid = World.Level(GameScenes.Level02);
            var converter = Unit<ConverterUnit>(grid, 3, 2);
            var output = converter.converterOutPorts.Single();
            World.Drag((1, 1), (2, 1), (3, 1));
            World.Point(3, 2);
            // Pointing at the converter's cell and pressing ends this line there, which turns the
            // drawer off.
            World.Press();
            Assert.IsType<LineDrawerOFFState>(grid.LineDrawer.board.currState);

            World.Drag((1, 3), (2, 3), (3, 3));
            // Once both inputs are fed, the output wakes: its material's _IsScaning is 1 and its
            // colour is active, so a line can be drawn from it.
            Assert.Equal((1f, output.ActiveColor), (output.myRenderer.material.GetFloat("_IsScaning"), Colour(output)));
            World.Drag((3, 2), (4, 2), (5, 2));
            Assert.Equal(3, LineCells(grid));

            // Cutting the first input's line at (2,1) also removes the output's line after one
            // step: (4,2) empties and the output goes back to 0 and its inactive colour.
            grid.RemoveLineFromPoint(grid.AllGridData[2, 1], 2, 1);
            Host.Step();

            Assert.Equal(SingleGridType.Empty, World.Cell(grid, 4, 2));
            Assert.Equal((0f, output.DeactiveColor), (output.myRenderer.material.GetFloat("_IsScaning"), Colour(output)));
        }

        [Fact]
        public void FinishedLevelGoesOnToTheNextAndTheLastBackToTheDialogue()
        {
            var grid = World.Level(GameScenes.Level01);
            World.Drag((1, 1), (2, 1), (3, 1), (4, 1), (5, 1));
            World.Drag((1, 3), (2, 3), (3, 3), (4, 3), (5, 3));
            var lines = Object.FindObjectsOfType<LineUnit>();
            World.Wait(1.5f);
            // 1.5 s after the last line, the finished level is still loaded; by 1.8 s Level02 has
            // taken its place and the old level's lines are hidden.
            Assert.Equal(GameScenes.Level01, SceneManager.GetSceneAt(1).path);
            World.Wait(0.3f);

            Assert.Equal(GameScenes.Level02, SceneManager.GetSceneAt(1).path);
            grid = Object.FindObjectOfType<GridHolder>();
            Assert.All(lines.Where(l => l != Drawing(grid).hoverLineUnit), l => Assert.False(l.gameObject.activeSelf));
            World.Drag((1, 1), (2, 1), (3, 1));
            World.Drag((1, 3), (2, 3), (3, 3));
            World.Drag((3, 2), (4, 2), (5, 2));
            // Finishing the last example level unloads it, leaving one scene, and the dialogue
            // moves to the GoBack graph.
            World.Wait(1.7f);

            Assert.Equal(1, SceneManager.sceneCount);
            Assert.Equal(World.Assets.GoBack, PlayText.I().currGraph);

            Board("Assets/Scenes/Levels/Border.unity", 5, 3, board =>
            {
                GameScenes.Point<StartPointUnit>(board, 0, 0, "RED");
                GameScenes.Point<EndPointUnit>(board, 0, 1, "GREEN");
                GameScenes.Point<StartPointUnit>(board, 0, 2, "BLUE");
                GameScenes.Converter(board, 4, 0, "GREEN");
            });
            // The units sit on the board's edge cells, and the third line runs from (4,1), beside
            // the GREEN converter at (4,0), back to the GREEN end at (0,1). Finishing this board
            // also leaves one scene.
            World.Drag((0, 0), (1, 0), (2, 0), (3, 0), (4, 0));
            World.Drag((0, 2), (1, 2), (2, 2), (3, 2), (4, 2));
            World.Drag((4, 1), (3, 1), (2, 1), (1, 1), (0, 1));
            World.Wait(1.7f);
            Assert.Equal(1, SceneManager.sceneCount);
        }

        [Fact]
        public void BoardIgnoresThePointerUntilTheOpeningDialogueEnds()
        {
            World.Dialogue();
            InGameSceneMgr.I().LoadAdditiveScene(GameScenes.Level01);
            World.RunUntil(() => Object.FindObjectOfType<GridHolder>() != null);
            var grid = Object.FindObjectOfType<GridHolder>();
            World.Wait(0.6f);
            // 0.6 s in, the level's opening dialogue is playing and the board ignores a drag.
            Assert.Equal(World.Assets.LevelOpening, PlayText.I().currGraph);

            World.Drag((1, 1), (2, 1));
            Assert.IsType<LineDrawerOFFState>(grid.LineDrawer.board.currState);

            // Two key presses end the dialogue; only then is the click projector enabled, and a
            // drag starts drawing.
            World.Key();
            World.Key();
            Assert.True(grid.MouseClickProjector.enabled);
            World.Drag((1, 1), (2, 1));
            Assert.IsType<LineDrawerNewDrawingState>(grid.LineDrawer.board.currState);
        }
    }
}
