// Stand-in for the demo script of the particle-effect pack that CFX_AutoStopLoopedEffect comes from:
// the effect script only turns it off, through the inherited `enabled`.
using UnityEngine;

public class CFX_Demo_Translate : MonoBehaviour
{
}
