/*
 * Button for one dialogue choice: Display stores the label, index and callback, and OnClick
 * reports that index, or -1 if Display was never called.
 */
using TMPro;
using UnityEngine;

public class OptionButton : MonoBehaviour {
    public TMP_Text optionText;
    private System.Action<int> OnClickEvent;
    private int HoldingIndex = -1;
    public void Display(string text, int Index, System.Action<int> onClick) {
        optionText.text = text;
        HoldingIndex = Index;
        OnClickEvent = onClick;
    }
    public void OnClick() {
        OnClickEvent?.Invoke(HoldingIndex);
    }
}
