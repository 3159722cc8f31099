// Stand-in for TextMeshPro's text component: the text it shows is all the scripts use.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }
}
