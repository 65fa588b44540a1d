/*
 * Thirteen surface kinds, from None = 0 through HardMetal = 12, so an unset FloorTypes field reads
 * as None.
 */
namespace ZALRAZO.Unity.XR
{
	public enum FloorTypes
	{
		None,
		Concrete,
		Grass,
		Snow,
		Sand,
		Dirt,
		Gravel,
		Water,
		Wood,
		Leaves,
		MetalSheet,
		Alu,
		HardMetal
	}
}
