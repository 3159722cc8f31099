/*
 * Runs the game headless from piped commands or a terminal. It registers the scenes and loads the
 * init scene, then steps frames while a background thread queues lines from standard input. Each
 * line goes to Run, which simulates input or prints a screenshot, stepping frames as needed. The
 * quit flag, set by the quit command or Application.quitting, ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Telvelor.BaseSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Stands where the Unity player stands: registers the scenes, loads the first build scene,
    /// steps frames and feeds the player's commands from standard input to the devices.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Game seconds stepped after input ends, counted in frames without sleeping: at 1/60 s per
        /// frame that is 3600 steps.
        /// </summary>
        const float RunOnLimit = 60f;

        static bool quit;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Application.quitting += () => quit = true;
            GameScenes.Register();
            SceneManager.LoadSceneAsync(Constant.InitSceneName);

            // Piped commands run as fast as frames can be stepped; at a terminal the game runs in
            // real time between the commands typed.
            var commands = new BlockingCollection<string>();
            // ReadLine blocks here, not in the main loop; CompleteAdding at end of input lets the
            // loop see IsCompleted, and IsBackground keeps the thread from holding the process
            // open.
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            while (!quit)
            {
                // Piped, TryTake waits and returns false only once the queue is completed; at a
                // terminal it returns at once, so frames keep running between typed commands.
                if (Console.IsInputRedirected ? commands.TryTake(out string command, Timeout.Infinite) : commands.TryTake(out command))
                {
                    Run(command.Trim());
                }
                else if (commands.IsCompleted)
                {
                    // With no more commands the game runs on a while, so what it does by itself ends.
                    for (float t = 0; t < RunOnLimit && !quit; t += Host.FrameTime)
                    {
                        Host.Step();
                    }
                    break;
                }
                else
                {
                    Host.Step();
                    Thread.Sleep((int)(Host.FrameTime * 1000));
                }
            }
            return 0;
        }

        public static void Run(string command)
        {
            // What follows a # is a comment.
            command = command.Split('#')[0].Trim();
            // "  point 350 220 # tip" becomes the verb "point" and the argument "350 220".
            string[] words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string argument = words.Length > 1 ? words[1] : string.Empty;
            Console.WriteLine("> " + command);
            switch (words[0])
            {
                case "wait":
                    // Invariant culture makes "0.5" parse the same on every system.
                    Host.RunSeconds(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "key":
                    // The name must match a KeyCode member exactly, such as Return; Enum.Parse
                    // throws otherwise.
                    Input.PressKey(Enum.Parse<KeyCode>(argument));
                    Host.Step();
                    break;
                // Press and release fall in separate frames so polling scripts see the button go
                // down, then up.
                case "click":
                    Input.PressMouseButton(0);
                    Host.Step();
                    Input.ReleaseMouseButton(0);
                    Host.Step();
                    break;
                case "point":
                    float[] xy = argument.Split(' ').Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                    Host.Step();
                    break;
                case "press":
                    Input.PressMouseButton(0);
                    Host.Step();
                    break;
                case "release":
                    Input.ReleaseMouseButton(0);
                    Host.Step();
                    break;
                case "rclick":
                    Input.ReleaseMouseButton(1);
                    Host.Step();
                    break;
                case "button":
                    // Only buttons that Screenshot.Buttons counts as visible and interactable can
                    // match, by exact label; the first match is invoked directly, without using
                    // the pointer.
                    Button button = Screenshot.Buttons().FirstOrDefault(b => Screenshot.Label(b) == argument);
                    if (button == null)
                    {
                        Console.WriteLine($"no active button \"{argument}\"");
                        break;
                    }
                    button.onClick.Invoke();
                    Host.Step();
                    break;
                case "look":
                    Console.Write(Screenshot.Take());
                    break;
                case "quit":
                    quit = true;
                    break;
                default:
                    Console.WriteLine("commands: wait S | key Return|Space | click | point X Y | press | release | rclick | button TEXT | look | quit");
                    break;
            }
        }
    }
}
