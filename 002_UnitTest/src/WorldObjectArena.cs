/*
 * An arena resource that holds two serialized unit-step resource IDs, small and large, and exposes
 * them through read-only properties.
 */
using UnityEngine;

public class WorldObjectArena : ResourceBase
{
    [SerializeField]
    ResourceID m_unit_step_small; //Refer to WORLD_UNIT_STEP

    [SerializeField]
    ResourceID m_unit_step_large; //Refer to WORLD_UNIT_STEP

    public ResourceID UnitStepSmall { get { return m_unit_step_small; } }
    public ResourceID UnitStepLarge { get { return m_unit_step_large; } }
}
