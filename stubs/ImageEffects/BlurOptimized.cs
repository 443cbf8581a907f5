// Stand-in for Unity's Standard Assets blur image effect: a behaviour that can be enabled; nothing
// is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
    }
}
