using NewPlayText;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;

public class TestDialog : MonoBehaviour
{
    public TMP_Text tmp;
    public TextDisplayer textDisplayer = new TextDisplayer();

    [TextArea(4, 4)]
    public string TestText;
    
    // Start is called before the first frame update
    void Start()
    {
        // Setup runs in Start so the target text box is assigned before StartPlayText begins the
        // passage.
        textDisplayer.Setup(tmp, 18);
        textDisplayer.StartPlayText(TestText, () => { });
    }

    // Update is called once per frame
    void Update()
    {
        // Advances typing by real frame time.
        textDisplayer.UpdateTick(Time.deltaTime);
    }
}
