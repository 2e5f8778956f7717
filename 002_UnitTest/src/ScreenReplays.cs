/*
 * Empty screen class that adds nothing to ScreenBase's behavior.
 */
using UnityEngine;

public class ScreenReplays : ScreenBase
{

}
