/*
 * Free-chest popup with behaviour inherited unchanged from PopupBase.
 */
using UnityEngine;
 
public class PopupFreeChest : PopupBase
{
}
