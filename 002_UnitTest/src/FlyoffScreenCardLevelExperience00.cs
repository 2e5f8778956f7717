/*
 * Empty FlyoffBase subclass, so FlyoffManager counts it against the non-text cap.
 */
using UnityEngine;

public class FlyoffScreenCardLevelExperience00 : FlyoffBase
{
}
