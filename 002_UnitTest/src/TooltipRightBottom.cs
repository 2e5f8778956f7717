/*
 * Empty TooltipBase subtype that TooltipManager creates for RightBottom anchors.
 */
using DG.Tweening;
using UnityEngine;

public class TooltipRightBottom : TooltipBase
{
}
