/*
 * Builds a car with six wheel colliders and the friction script, then checks the friction curves
 * it writes. One test steps the engine with a sideways velocity and expects the configured
 * stiffness on every wheel. The other calls UpdateFriction directly with sideways speeds and
 * traces the lowered and clamped values.
 */
using UnityEngine;
using Xunit;

public class WheelFrictionTests {
	static WheelFriction_Script_6Wheel Car(out WheelCollider[] w) {
		// Resets the engine so objects and the error count from earlier tests don't carry over.
		Engine.Reset();
		GameObject body = new GameObject("Car");
		body.AddComponent<Rigidbody>().useGravity = false;
		w = new WheelCollider[6];
		for (int i = 0; i < 6; i++) {
			GameObject g = new GameObject("Wheel" + i);
			g.transform.parent = body.transform;
			// Even indices go on the left (x = -1) and odd on the right; z runs 1.5, 0, -1.5, so
			// w[0] is front left and w[5] is rear right.
			g.transform.localPosition = new Vector3(i % 2 == 0 ? -1f : 1f, 0f, 1.5f * (1 - i / 2));
			w[i] = g.AddComponent<WheelCollider>();
		}
		WheelFriction_Script_6Wheel s = body.AddComponent<WheelFriction_Script_6Wheel>();
		s.FrontLeftWheel = w[0]; s.FrontRightWheel = w[1];
		s.CenterLeftWheel = w[2]; s.CenterRightWheel = w[3];
		s.BackLeftWheel = w[4]; s.BackRightWheel = w[5];
		return s;
	}

	static void Curve(WheelFrictionCurve c, float eSlip, float eValue, float aSlip, float aValue, float stiff) {
		// All five fields are compared as one array, so a single assertion reports every mismatch.
		Assert.Equal(new[] { eSlip, eValue, aSlip, aValue, stiff }, new[] { c.extremumSlip, c.extremumValue, c.asymptoteSlip, c.asymptoteValue, c.stiffness });
	}

	[Fact]
	public void EachFrameAppliesTheSettingsToAllSixWheels() {
		WheelCollider[] w;
		WheelFriction_Script_6Wheel s = Car(out w);
		s.rigidbody.velocity = new Vector3(8f, 0f, 0f);
		s.SidewaysStiffness = 3f;
		int errors = Engine.errorCount;
		// Three 0.02-second steps let the script run for several frames.
		for (int i = 0; i < 3; i++) Engine.Step(0.02f);
		Assert.Equal(errors, Engine.errorCount);
		foreach (WheelCollider c in w) {
			Curve(c.forwardFriction, 10f, 100f, 100f, 1f, 1f);
			Curve(c.sidewaysFriction, 6f, 100f, 30f, 1f, 3f);
		}
	}

	[Fact]
	public void UpdateFrictionLowersTheCurvesWithSideSpeed() {
		WheelCollider[] w;
		WheelFriction_Script_6Wheel s = Car(out w);
		// x = 3: 100 - 9 = 91, 70 - 4.5 = 65.5 forward, 50 - 4.5 = 45.5 sideways.
		s.UpdateFriction(new Vector3(3f, 0f, 0f));
		Curve(w[0].forwardFriction, 1f, 91f, 2f, 65.5f, 1f);
		Curve(w[0].sidewaysFriction, 1f, 91f, 2f, 45.5f, 1f);
		Curve(w[5].forwardFriction, 1f, 91f, 2f, 65.5f, 1f);
		// x = -12: 100 - 144 and 70 - 72 clamp to 0 at the front, to 10 at the rear and sideways.
		s.UpdateFriction(new Vector3(-12f, 0f, 0f));
		Curve(w[0].forwardFriction, 1f, 0f, 2f, 0f, 1f);
		Curve(w[0].sidewaysFriction, 1f, 10f, 2f, 10f, 1f);
		// The rear wheel stays at 10 where the front drops to 0.
		Curve(w[5].forwardFriction, 1f, 10f, 2f, 10f, 1f);
		Curve(w[5].sidewaysFriction, 1f, 10f, 2f, 10f, 1f);
	}
}
