/*
 * Title-menu controller that picks one of two intro sequences from the command line at startup and
 * gives the buttons handlers for starting and quitting. The normal intro runs windowed and fades
 * in the background and buttons; the alternate one goes exclusive full screen, flickers the
 * background, types a message with a sound per letter, then quits the application. All waits use
 * real time, so Time.timeScale does not affect them.
 */
using DG.Tweening;
using FMODUnity;
using NewPlayText;
using Telvelor.BaseSystem;
using Telvelor.Framework;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Linq;

namespace Telvelor.Gameplay
{
    public class ShowMenu : MonoBehaviour
    {
        public string NextLevelPath;

        public FMODUnity.EventReference normalSFX;
        public FMODUnity.EventReference horrorSFX;
        public FMODUnity.EventReference horrorShortSFX;
        public Image background;
        public Text horroTxt;
        public CanvasGroup btnGroup;
        void Start()
        {
            // The argument must equal "horror_version" as a whole; Contains here is the LINQ
            // element test over the argument array.
            if (System.Environment.GetCommandLineArgs().Contains("horror_version"))
            {
                StartCoroutine(HorroImage());
            }
            else
            {
                StartCoroutine(NormalImage());
            }
        }
        IEnumerator NormalImage()
        {
            Screen.fullScreen = false;
            Screen.SetResolution(1600, 900, FullScreenMode.Windowed);

            AudioMgr.I().PlayBGM(normalSFX);
            // Sequence: 2 s of waiting, a 3 s background fade, then a 1 s button fade, with input
            // enabled as soon as that fade begins.
            yield return new WaitForSecondsRealtime(2f);
            background.DOFade(1, 3f);
            yield return new WaitForSecondsRealtime(3f);
            btnGroup.DOFade(1, 1f);
            btnGroup.blocksRaycasts = true;
            btnGroup.interactable = true;
        }
        IEnumerator HorroImage()
        {
            // Uses the last entry of Screen.resolutions, taken through LastOne.
            Resolution res = Screen.resolutions.LastOne();
            Screen.SetResolution(res.width, res.height, FullScreenMode.ExclusiveFullScreen);
            btnGroup.alpha = 0;
            btnGroup.interactable = false;
            btnGroup.blocksRaycasts = false;
            yield return new WaitForSecondsRealtime(2f);
            AudioMgr.I().PlayBGM(horrorSFX);
            background.DOFade(0.3f, 1.1f);
            yield return new WaitForSecondsRealtime(1.1f);

            // 26 steps alternate alpha between 0.08 and 0.25 every 0.034 s, about 0.9 s of
            // flicker; the second loop runs 34 steps between 0.6 and 0.9 every 0.036 s, about 1.2
            // s.
            for (int i = 0; i < 26; i++)
            {
                background.color = new Color(background.color.r, background.color.g, background.color.b, i % 2 == 0 ? 0.08f : 0.25f);
                yield return new WaitForSecondsRealtime(0.034f);
            }
            background.DOFade(0.85f, 0.01f);
            yield return new WaitForSecondsRealtime(0.8f);
            
            for (int i = 0; i < 34; i++)
            {
                background.color = new Color(background.color.r, background.color.g, background.color.b, i % 2 == 0 ? 0.6f : 0.9f);
                yield return new WaitForSecondsRealtime(0.036f);
            }

            background.color = Color.black;
            yield return new WaitForSecondsRealtime(0.1f);
            background.color = Color.white;   
            background.transform.localScale = Vector3.one * 1.1f;
            background.transform.DOScale(1.0f, 2f).SetEase(Ease.OutQuad);
            yield return new WaitForSecondsRealtime(0.5f);   
            string horroText = "CONTROL IS MINE NOW!!!";
            // Reveals one more character every 0.1 s with a one-shot sound; the 22 characters take
            // about 2.2 s before the 5 s wait and quit.
            for (int i = 0; i < horroText.Length; i++)
            {
                horroTxt.text = horroText.Substring(0, i + 1);
                RuntimeManager.PlayOneShot(horrorShortSFX);
                yield return new WaitForSecondsRealtime(0.1f);
            }
            
            
            yield return new WaitForSecondsRealtime(5f);
            Application.Quit();
        }
        public void EnterGame()
        {
            // The scene loads in Single mode, replacing this one; both callbacks are empty.
            ScenesMgr.I().LoadAddressableSceneAsyn(NextLevelPath, LoadSceneMode.Single, x => { }, () => { });
            AudioMgr.I().StopBGM(false);
        }
        public void QuitGame()
        {
            Application.Quit();
        }
    }
}
