/*
 * Base for tutorials that highlight one UI widget. pull_interaction_widget asks the subclass for
 * the widget through fetch_widget_transform and moves the interaction object to the widget's
 * screen position. It then reparents the widget under the interaction at the interaction's depth
 * and layer, after saving its parent, sibling index and z. restore_widget_parent reverses those
 * changes and runs on dismiss; a null widget dismisses the tutorial.
 */
using UnityEngine;

public abstract class TutorialInteractionHighlight : TutorialBase
{
	protected Transform m_widget_parent_default;
	protected float m_widget_position_z_default;
	protected Transform m_widget_transform;
	protected int m_widget_sibling_index;

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		restore_widget_parent();
	}
	
	protected override void position_interaction()
	{
		base.position_interaction();

		pull_interaction_widget();
	}
	
	protected void pull_interaction_widget()
	{
		// Fetch widget child to Transform highlight to.

		m_widget_transform = fetch_widget_transform();

		if(m_widget_transform == null)
		{
			dismiss();
			return;
		}
		
		// The saved z, parent and sibling index let restore_widget_parent put the widget back.
		// Callers restore before pulling again, because a second pull would record the interaction
		// transform as the default parent.
		m_widget_position_z_default = m_widget_transform.position.z;
		
		float interaction_position_z = m_interaction.transform.position.z;
		
		// The interaction moves to the widget's screen position but keeps its own z, and the
		// widget then takes that same z, so both sit at one depth.
		Vector3 position = m_widget_transform.screen_position();
		position.z = interaction_position_z;
		m_interaction.transform.position = position;
		
		position = m_widget_transform.position;
		position.z = interaction_position_z;
		m_widget_transform.position = position;
		
		m_widget_parent_default = m_widget_transform.parent;
		m_widget_sibling_index = m_widget_transform.GetSiblingIndex();
		m_widget_transform.parent = m_interaction.transform;
		
		// In case the widget has NGUI components that require a forced update 
		// (especially to position in screen space)
		NGUITools.SetLayer(m_widget_transform.gameObject, m_interaction.gameObject.layer);
		NGUITools.MarkParentAsChanged(m_widget_transform.gameObject);
	}
	
	protected void restore_widget_parent()
	{
		if(m_widget_transform != null)
		{
			m_widget_transform.parent = m_widget_parent_default;
			m_widget_transform.SetSiblingIndex(m_widget_sibling_index);
			Vector3 position = m_widget_transform.position;
			position.z = m_widget_position_z_default;
			m_widget_transform.position = position;

			// The widget takes its original parent's layer again, reversing the layer change made
			// in pull_interaction_widget.
			NGUITools.SetLayer(m_widget_transform.gameObject, m_widget_parent_default.gameObject.layer);
			NGUITools.MarkParentAsChanged(m_widget_transform.gameObject);
		}
	}

	protected abstract Transform fetch_widget_transform();
}
