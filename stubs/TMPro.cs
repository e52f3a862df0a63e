// Stand-in for TextMeshPro (TMPro): the text drawn on a tile; here it is only held and read.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text;
        public int sortingOrder;
    }
}
