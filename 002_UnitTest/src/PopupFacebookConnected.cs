/*
 * Success popup for Facebook login, with behaviour inherited unchanged from PopupTimed.
 */
using UnityEngine;

public class PopupFacebookConnected : PopupTimed
{
}
