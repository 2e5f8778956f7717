/*
 * Describes a spot relative to a transform, as a local position and rotation, and parents other
 * objects there. The transform is either passed to the constructor or, for serialized instances,
 * found lazily by searching m_path below m_root. Position, Rotation and attach all go through that
 * lookup.
 */
using System;
using UnityEngine;

[Serializable]
public class AttachPoint {
	#region Properties
	
	[SerializeField]
	private							String			m_path;
	
	[SerializeField]
	private							Transform			m_root;
	
	/// <summary>
	/// Not serialized, so after deserialization it starts null and is filled on first Transform
	/// access. A failed Find leaves it null, and the search repeats on each later access.
	/// </summary>
	private							Transform			m_transform;
	
	[SerializeField]
	private 						AttachPointType		m_attach_point_type = AttachPointType.Invalid;
	
	[SerializeField]
	private							Vector3				m_local_position = Vector3.zero;
	
	[SerializeField]
	private							Quaternion			m_local_rotation = Quaternion.identity;
	
	#endregion Properties

	#region Constructors

	public AttachPoint(AttachPointType attach_point_type, Transform transform) {
		
		m_attach_point_type = attach_point_type;
		m_transform = transform;
	}
	
	#endregion Constructors

	#region Accessors
	
	public AttachPointType AttachPointType {
		get {
			return m_attach_point_type;
		}
	}
	
	public Transform Transform {
		get {
			// If we have a root transform (we are a child object), and the transform isn't set
			// yet and we have a path set, do the search.
			if (m_root != null &&
				m_transform == null &&
				!String.IsNullOrEmpty(m_path)) {
				
				m_transform = m_root.Find(m_path);
			}
			
			return m_transform;
		}
	}
	
	public Vector3 LocalPosition {
		get {
			return this.m_local_position;
		}
		set {
			m_local_position = value;
		}
	}
	
	public Quaternion LocalRotation {
		get {
			return this.m_local_rotation;
		}
		
		set {
			m_local_rotation = value;
		}
	}

	public Vector3 Position {
		get {
			// With no transform, the local offset is returned unchanged as if it were a world
			// position.
			return (null != this.Transform) ? this.Transform.TransformPoint(this.m_local_position) : this.m_local_position;
		}
	}
	
	public Quaternion Rotation {
		get {
			Quaternion target_rotation = (null != this.Transform) ? this.Transform.rotation : Quaternion.identity;
			return target_rotation * this.m_local_rotation;
		}
	}
	
	#endregion Accessors
		
	#region Public Methods
	
	public void attach(Transform transform)
	{
		// Returns before touching the child when the attach transform cannot be resolved, so the
		// object keeps its current parent.
		if(null == transform || null == this.Transform)
		{
			return;
		}
		
		transform.parent 			= this.Transform;
		transform.localPosition 	= this.LocalPosition;
		transform.localRotation 	= this.LocalRotation;
	}
	
	public void attach(GameObject game_object)
	{
		if(null == game_object)
		{
			return;
		}
		
		this.attach(game_object.transform);
	}
	
	public void attach(MonoBehaviour behaviour)
	{
		if(null == behaviour)
		{
			return;
		}
		
		this.attach(behaviour.transform);
	}
	
	#endregion Public Methods		
}
