// Stands in for NGUI (the interface kit): UIAtlas, a sprite atlas that sprites name their images from. Written from the callers.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
