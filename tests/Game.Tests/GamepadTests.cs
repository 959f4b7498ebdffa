using UnityEngine;
using Xunit;

public class GamepadTests {
	// Job 18: at LogIn, down moves the focus to the guest button, down again to the Google one, and the A button
	// clicks it (the activity answers with no account); up goes back to the guest button, and A logs in.
	[Fact]
	public void FocusMovesAndAClicks() {
		using (PlayerProcess p = new PlayerProcess()) {
			// Each push is followed by a release to 0 and a short wait, as a stick is let go.
			string o = p.Run(PlayerProcess.AcceptTerms + "axis Vertical -1; wait 0.2; axis Vertical 0; wait 0.2; "
				+ "axis Vertical -1; wait 0.2; axis Vertical 0; wait 0.2; key JoystickButton0; wait 3; show; "
				+ "axis Vertical 1; wait 0.2; axis Vertical 0; wait 0.2; key JoystickButton0; wait 8; touch 400 240; wait 8; show", "--platform", "Android");
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			// Piece 0 holds the log lines printed before the first show.
			Assert.Contains("log: activity GooglePlusSignIn()", shows[0]);
			Assert.Contains("scene: LogIn", shows[1]);
			Assert.Contains("scene: CommandCenter", shows[2]);
		}
	}

	// A PlayStation pad: its left trigger pulled all the way presses the button marked (L2).
	[Fact]
	public void PsLeftTriggerPressesL2() {
		Engine.Reset();
		// InputFeed is static and shared by all tests, so the pad added here is removed in
		// finally.
		InputFeed.joysticks.Add("PS3 Controller");
		try {
			GameObject cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 0, -10);
			cam.AddComponent<Camera>();
			GameObject button = new GameObject("Boost(L2)");
			button.AddComponent<BoxCollider>();
			button.AddComponent<csSimpleButton>();
			new GameObject("Input").AddComponent<csInputHelper>();
			for (int i = 0; i < 3; i++) Engine.Step(0.02f);
			// The left trigger pulled all the way.
			InputFeed.Axis("joystick 5", 1f);
			for (int i = 0; i < 3; i++) Engine.Step(0.02f);
			// The button marks itself as held down with [D] at the end of its name.
			Assert.Equal("Boost(L2)[D]", button.name);
		} finally {
			InputFeed.joysticks.Clear();
		}
	}
}
