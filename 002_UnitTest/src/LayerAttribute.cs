/*
 * Empty PropertyAttribute subclass that only marks fields and carries no data.
 */
using UnityEngine;

public class LayerAttribute : PropertyAttribute
{
    
}
