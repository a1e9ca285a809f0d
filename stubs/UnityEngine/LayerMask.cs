// Stand-in for Unity's LayerMask: a bit mask of layers, convertible to and from int. Not Unity's code.
namespace UnityEngine
{
	public struct LayerMask
	{
		int m_mask;

		public static implicit operator int(LayerMask mask) { return mask.m_mask; }
		public static implicit operator LayerMask(int mask) { LayerMask m; m.m_mask = mask; return m; }
	}
}
