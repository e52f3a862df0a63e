// Stand-in for Unity's UI (UnityEngine.UI): a label on a canvas; here it is only held and read.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
