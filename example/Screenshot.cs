/*
 * Renders the game state as text for the look command. It prints a header, the loading bar and
 * playing music, then menu, dialogue and board sections when their objects exist. The same rules
 * decide which buttons Program's button command may press: canvas group alphas multiplied up the
 * hierarchy, and every ancestor group's interactable flag. Board cells print with y rising upward,
 * followed by each non-line unit's lit heads and colour and, while a line is drawn, its preview.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FMODUnity;
using NewPlayText;
using Telvelor.BaseSystem;
using Telvelor.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What the screen shows, as text: the host reads it off the objects the scripts drew on.
    /// </summary>
    public static class Screenshot
    {
        public static string Take()
        {
            var s = new StringBuilder();
            var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i))
                .Select(scene => scene == SceneManager.GetActiveScene() ? scene.name + " (active)" : scene.name);
            // unscaledTime keeps the stamp moving while the time scale is 0.
            s.AppendLine($"== {Time.unscaledTime:0.00} s | scenes: {string.Join(", ", scenes)} | status: {GameManager.gameStatus} | time scale {Time.timeScale} | screen {Screen.width}x{Screen.height} {(Screen.fullScreen ? "full screen" : "windowed")}");
            var loading = Object.FindObjectOfType<LoadingMgrPanel>();
            if (loading != null)
            {
                s.AppendLine($"loading panel: {loading.progressImage.fillAmount:P0}");
            }
            // An instance counts as playing in any state but STOPPED, so starting and stopping
            // instances are listed too.
            string music = string.Join(", ", RuntimeManager.Created.Where(e => e.Path.StartsWith("event:/Music") && Playing(e)).Select(e => e.Path));
            s.AppendLine("music: " + (music.Length > 0 ? music : "none"));
            Menu(s);
            Dialogue(s);
            Board(s);
            return s.ToString();
        }

        static bool Playing(FMOD.Studio.EventInstance e)
        {
            e.getPlaybackState(out var state);
            return state != FMOD.Studio.PLAYBACK_STATE.STOPPED;
        }

        /// <summary>Unity multiplies the alpha of nested canvas groups.</summary>
        static float Alpha(Component c)
        {
            // Walks up to the root, so 0.5 inside 0.5 gives 0.25, and any 0 on the way gives 0.
            float alpha = 1f;
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                var group = t.gameObject.GetComponent<CanvasGroup>();
                alpha *= group != null ? group.alpha : 1f;
            }
            return alpha;
        }

        public static IEnumerable<Button> Buttons()
        {
            // A button also needs its own interactable flag; a CanvasGroup on the button's own
            // object counts as an ancestor.
            return Object.FindObjectsOfType<Button>().Where(b => b.interactable && Alpha(b) > 0 && Interactable(b.transform));
        }

        static bool Interactable(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var group = t.gameObject.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        public static string Label(Button button)
        {
            // A TextMeshPro label wins over a legacy Text; with neither, the result is null and
            // matches no argument.
            var tmp = button.GetComponentsInChildren<TMP_Text>().FirstOrDefault();
            return tmp != null ? tmp.text : button.GetComponentsInChildren<Text>().FirstOrDefault()?.text;
        }

        static void Menu(StringBuilder s)
        {
            var menu = Object.FindObjectOfType<ShowMenu>();
            if (menu == null)
            {
                return;
            }
            s.AppendLine($"menu: background {menu.background.sprite.name} alpha {menu.background.color.a:0.00}, scale {menu.background.transform.localScale.x:0.00}");
            if (menu.horroTxt.text.Length > 0)
            {
                s.AppendLine($"  big text: \"{menu.horroTxt.text}\"");
            }
            // The group alpha is shown beside a list that already omits hidden or non-interactive
            // buttons.
            s.AppendLine($"  buttons (alpha {menu.btnGroup.alpha:0.00}): {string.Join(" ", Buttons().Select(b => "[" + Label(b) + "]"))}");
        }

        static void Dialogue(StringBuilder s)
        {
            var playText = Object.FindObjectOfType<PlayText>();
            if (playText == null)
            {
                return;
            }
            var background = playText.bgMgr.BackgroundImg;
            s.AppendLine($"background: {(background.sprite != null ? background.sprite.name : "none")} {background.color}, black screen alpha {playText.blackScreenGroup.alpha:0.00}");
            // 'lit' means the image's red channel is above 0.9.
            var avatars = playText.AvatarMgr.avatarSetups.Select(a => $"{a.position}: " + (a.canvasGroup.alpha > 0 && a.avatarImg.sprite != null
                ? $"{a.avatarImg.sprite.name} (alpha {a.canvasGroup.alpha:0.00}, {(a.avatarImg.color.r > 0.9f ? "lit" : "dark")}, x {a.avatarRect.position.x:0})"
                : "-"));
            s.AppendLine("avatars: " + string.Join(" | ", avatars));
            // A null node prints "none", while a null state leaves the name empty.
            s.AppendLine($"dialogue panel: alpha {playText.AllDialogRelated.alpha:0.00}, state {playText.board.currState?.GetType().Name}, node {playText.currNode?.GetType().Name ?? "none"}");
            // Name, text and options print only while the dialogue root is visible; a triangle
            // follows the text when the pointer group is visible.
            if (playText.AllDialogRelated.alpha > 0)
            {
                if (playText.NameDisplay.alpha > 0)
                {
                    s.AppendLine($"  name: {playText.NameText.text}");
                }
                s.AppendLine($"  text: \"{playText.DisplayText.text}\"{(playText.PointerCanvas.alpha > 0 ? "  ▼" : "")}");
                var options = Buttons().Where(b => b.GetComponent<OptionButton>() != null).ToList();
                if (options.Count > 0)
                {
                    s.AppendLine("  options: " + string.Join(" ", options.Select(b => "[" + Label(b) + "]")));
                }
            }
        }

        static void Board(StringBuilder s)
        {
            var grid = Object.FindObjectOfType<GridHolder>();
            if (grid == null || grid.AllGridData == null)
            {
                return;
            }
            s.AppendLine($"board {grid.Width}x{grid.Height}, a cell is {Camera.PixelsPerUnit} px (x right, y up); pointer input {(grid.MouseClickProjector.enabled ? "on" : "off")}");
            // Rows run from Height - 1 down to 0 so y grows upward, each cell right-aligned in 10
            // characters; on a 5-high board row 4 prints first.
            for (int y = grid.Height - 1; y >= 0; y--)
            {
                s.Append($"{y,3} |");
                for (int x = 0; x < grid.Width; x++)
                {
                    s.Append(Cell(grid.AllGridData[x, y]).PadLeft(10));
                }
                s.AppendLine();
            }
            s.AppendLine("     " + string.Concat(Enumerable.Range(0, grid.Width).Select(x => x.ToString().PadLeft(10))));
            // LineUnits are skipped; the grid rows already show line cells.
            foreach (var unit in grid.UnitDatas.Select(u => u.unit).Where(u => !(u is LineUnit)))
            {
                string heads = string.Join(",", new[] { "Top", "Left", "Bottom", "Right" }.Where(d => Lit(unit.transform, d + "Port")));
                s.AppendLine($"  {unit.name} at ({unit.Pos_X},{unit.Pos_Y}){(heads.Length > 0 ? " heads " + heads : "")}{Colour(unit)}");
                foreach (var port in unit.GetComponentsInChildren<ConverterInPort>().Cast<MonoBehaviour>().Concat(unit.GetComponentsInChildren<ConverterOutPort>()))
                {
                    string portHeads = string.Join(",", new[] { "Top", "Left", "Bottom", "Right" }.Where(d => Lit(port.transform, d + "Port")));
                    s.AppendLine($"    {port.name}:{(portHeads.Length > 0 ? " heads " + portHeads : "")}{Colour(port)}, scanning {port.GetComponent<Renderer>().material.GetFloat("_IsScaning")}");
                }
            }
            var drawing = grid.LineDrawer.board.drawingState;
            // The preview prints only while the drawer's board is in its drawing state and a
            // virtual line exists.
            if (grid.LineDrawer.board.currState == drawing && grid.LineDrawer.currVirtualLine != null)
            {
                var committed = new HashSet<UnitBase>(grid.UnitDatas.Select(u => u.unit));
                // Preview pieces are LineUnits not yet in UnitDatas, apart from the hover piece,
                // printed separately as the tip.
                var preview = Object.FindObjectsOfType<LineUnit>().Where(l => !committed.Contains(l) && l != drawing.hoverLineUnit).ToList();
                var shown = preview.Append(drawing.hoverLineUnit).SelectMany(l => l.GetComponentsInChildren<Renderer>()).FirstOrDefault();
                // Validity comes from the first renderer found, preview pieces before the tip;
                // with none the line counts as valid.
                bool valid = shown == null || !shown.material.GetColor("_LineBaseColor").Equals(GameScenes.InvalidColor);
                s.AppendLine($"  drawing {grid.LineDrawer.currVirtualLine.LineName} {(valid ? "valid" : "INVALID")}: {string.Join(" ", preview.Select(l => $"({l.Pos_X},{l.Pos_Y}){l.InPortDirection}>{l.OutPortDirection}"))} tip ({drawing.hoverLineUnit.Pos_X},{drawing.hoverLineUnit.Pos_Y})");
            }
        }

        static string Cell(SingleGirdData cell)
        {
            string name = (string)cell.GridData["LineName"];
            // Each type gets a short tag fitting the 10-character column; other types print '.'.
            switch (cell.singleGridType)
            {
                case SingleGridType.Line:
                    // InPort 0 with OutPort 1 on a RED cell prints RED:LR.
                    return $"{name}:{Arrow((int)cell.GridData["InPort"])}{Arrow((int)cell.GridData["OutPort"])}";
                case SingleGridType.StartPoint:
                    return "S:" + name;
                case SingleGridType.EndPoint:
                    return "E:" + name;
                case SingleGridType.ConverterInPoint:
                    return "in:" + name;
                case SingleGridType.ConverterOutPoint:
                    return "out:" + name;
                case SingleGridType.ConverterBody:
                    return "[C]";
                case SingleGridType.Obstacle:
                    return "###";
                default:
                    return ".";
            }
        }

        /// <summary>
        /// Port numbers 0 to 3 map to L, R, T and B in that order.
        /// </summary>
        static string Arrow(int port) => "LRTB"[port].ToString();

        /// <summary>
        /// Only direct children are checked, by exact name and activeSelf, so a head counts as lit
        /// even when its unit is inactive.
        /// </summary>
        static bool Lit(Transform unit, string head)
        {
            foreach (Transform child in unit)
            {
                if (child.gameObject.name == head && child.gameObject.activeSelf)
                {
                    return true;
                }
            }
            return false;
        }

        static string Colour(Component unit)
        {
            var renderer = unit.GetComponent<Renderer>();
            if (renderer == null)
            {
                return string.Empty;
            }
            Color c = renderer.material.GetColor("_Color");
            // Red 2 from the highlight colour prints highlighted, 1 from white active, 0.5 from
            // grey inactive.
            return c.r > 1.01f ? " highlighted" : c.r > 0.9f ? " active" : " inactive";
        }
    }
}
