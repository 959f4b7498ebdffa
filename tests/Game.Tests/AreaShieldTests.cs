using UnityEngine;
using Xunit;

public class AreaShieldTests {
	// A shot of team 0 flies at a shield of the given team; returns how far it got.
	static float ShotThroughShield(int shieldTeam) {
		Engine.Reset();
		GameObject shield = new GameObject("Shield");
		shield.layer = (int)Layers.Shield;
		shield.transform.position = new Vector3(0, 0, 10);
		shield.AddComponent<SphereCollider>().radius = 3;
		shield.AddComponent<csAreaShield>().idTeam = shieldTeam;
		GameObject shot = new GameObject("Shot");
		shot.tag = "Reusable";
		shot.AddComponent<csProjectile>().idTeam = 0;
		for (int i = 0; i < 30; i++)
			Engine.Step(0.02f);
		// A stopped shot is deactivated rather than moved; -1 lies below any distance a live shot
		// can have.
		return shot.activeSelf ? shot.transform.position.z : -1f;
	}

	[Fact]
	public void StopsAnEnemyShotAndLetsAnAllysThrough() {
		Assert.Equal(-1f, ShotThroughShield(1));
		// Beyond 13, the far side of the shield (centre at z 10, radius 3).
		Assert.True(ShotThroughShield(0) > 13f);
	}
}
