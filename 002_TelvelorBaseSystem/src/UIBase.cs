using UnityEngine;
using UnityEngine.UI;

namespace Telvelor.BaseSystem
{
    /// <summary>
    /// A panel of the in-game menu stack, opened and closed through GameManager.
    /// </summary>
    public class UIBase : MonoBehaviour
    {
        public void SelectButtonOnPanel()
        {
            Button[] buttons = GetComponentsInChildren<Button>();
            if (buttons.Length > 0)
            {
                buttons[0].Select();
            }
        }
    }
}
