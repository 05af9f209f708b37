// Stand-in for UnityEngine.UI: the Image the HUD and the cursors draw with; nothing is rendered.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }
}
