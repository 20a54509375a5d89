/*
 * Holds a prefab's bounds, rotation, offset and fire scale, plus a nested PrefabBounds; the
 * start-menu patch fills only m_bounds.
 */
using UnityEngine;
using Jotunn.Managers;
using Jotunn.Utils;
using Jotunn.Configs;
using Jotunn.Entities;

namespace FireSpreads
{
	public class PrefabBounds
	{
		public Bounds m_bounds;
		public Quaternion m_rotation;
		public Vector3 m_offset;
		public Vector3 m_firescale;
		public PrefabBounds m_firesource;
	}
}
