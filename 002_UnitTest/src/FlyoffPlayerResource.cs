/*
 * Carries a serialized resource type and bonus flag. On register it reports its concrete type's
 * resource mapping and bonus status to FlyoffManager.
 */
using UnityEngine;

public abstract class FlyoffPlayerResource : FlyoffBase
{
  [SerializeField]
  protected bool m_is_bonus = false;

  [SerializeField]
  protected PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;

  public PlayerResourceType PlayerResourceType { get { return m_player_resource_type; } }

  protected override void register()
  {
    base.register();

    // Invalid leaves the type unmapped, so show_resource_flyoffs returns -1 for it.
    if (m_player_resource_type != PlayerResourceType.Invalid)
    {
      MonoBehaviourSingleton<FlyoffManager>.Instance.register_resource(this.GetType(), m_player_resource_type);
    }

    if (m_is_bonus)
    {
      MonoBehaviourSingleton<FlyoffManager>.Instance.register_bonus(this.GetType());
    }
  }
}
