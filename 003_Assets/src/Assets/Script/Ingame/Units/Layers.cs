/// <summary>
/// Reuses csUnitBase.Layer numbers under these names; Bullet takes Ground's value.
/// </summary>
public enum Layers {
	Unit = (int)csUnitBase.Layer.Unit,
	Projectile = (int)csUnitBase.Layer.Projectile,
	Shield = (int)csUnitBase.Layer.Shield,
	Bullet = (int)csUnitBase.Layer.Ground,
	Reflector = (int)csUnitBase.Layer.Reflector,
}
