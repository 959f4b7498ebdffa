// Example: plays the host's part for the two parts no scene uses, the six-wheel script (WheelFriction_Script_6Wheel)
// on a vehicle as a scene would set it up, and the iOS bridge's wrappers (XcodeBinding).
using System;
using System.Globalization;
using UnityEngine;

public static class Program {
	public static int Main(string[] args) {
		float speed = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 3f;
		Engine.log = Console.Out;

		// The vehicle: a body with a Rigidbody, six WheelColliders, and the script with its six wheel fields assigned.
		GameObject body = new GameObject("Vehicle");
		body.AddComponent<Rigidbody>();
		string[] names = { "FrontLeftWheel", "FrontRightWheel", "CenterLeftWheel", "CenterRightWheel", "BackLeftWheel", "BackRightWheel" };
		WheelCollider[] wheels = new WheelCollider[6];
		for (int i = 0; i < 6; i++) {
			GameObject g = new GameObject(names[i]);
			g.transform.parent = body.transform;
			g.transform.localPosition = new Vector3(i % 2 == 0 ? -1f : 1f, 0f, 1.5f * (1 - i / 2));
			wheels[i] = g.AddComponent<WheelCollider>();
		}
		WheelFriction_Script_6Wheel script = body.AddComponent<WheelFriction_Script_6Wheel>();
		script.FrontLeftWheel = wheels[0]; script.FrontRightWheel = wheels[1];
		script.CenterLeftWheel = wheels[2]; script.CenterRightWheel = wheels[3];
		script.BackLeftWheel = wheels[4]; script.BackRightWheel = wheels[5];

		Action<string> print = title => {
			Console.WriteLine(title);
			foreach (WheelCollider w in wheels)
				foreach (var (side, c) in new[] { ("forward", w.forwardFriction), ("sideways", w.sidewaysFriction) })
					Console.WriteLine(FormattableString.Invariant(
						$"  {w.gameObject.name} {side}: extremum {c.extremumSlip} / {c.extremumValue}, asymptote {c.asymptoteSlip} / {c.asymptoteValue}, stiffness {c.stiffness}"));
		};

		// One second of game time at 30 frames a second: the script's Update sets each wheel's curves from its settings.
		for (int i = 0; i < 30; i++) Engine.Step(1f / 30f);
		print(FormattableString.Invariant($"After {Time.time:0.##} s of frames (the script's settings):"));
		script.UpdateFriction(new Vector3(speed, 0f, 0f));
		print(FormattableString.Invariant($"After UpdateFriction with sideways speed {speed}:"));

		// The iOS bridge: its wrappers answer on any platform; the [DllImport("__Internal")] functions behind them don't.
		Console.WriteLine("iOS bridge:");
		Console.WriteLine("  getMarket: " + XcodeBinding.getMarket());
		Console.WriteLine("  getVersionName: " + XcodeBinding.getVersionName());
		Console.WriteLine("  getVersionCode: " + XcodeBinding.getVersionCode());
		Console.WriteLine("  getLanguage: " + XcodeBinding.getLanguage());
		Console.WriteLine("  getCountry: " + XcodeBinding.getCountry());
		XcodeBinding.UpdateGame();
		Console.WriteLine("  UpdateGame: done (void)");
		Console.WriteLine("The native [DllImport(\"__Internal\")] functions need an iOS device; they are not called here.");
		return 0;
	}
}
