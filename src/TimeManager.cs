/*
 * Keeps a game clock looping in 0 to 1 at two units per second, plus a conveyor time that follows
 * it during play and drifts slowly otherwise.
 */
using UnityEngine;

public static class TimeManager {
	public static float time = .5f;
	public static float prevTime = .5f;
	public static float conveyorTime { get; private set; } = .5f;

	const float BuildModeConveyorSpeed = .3f;

	public static void IncrementTime() {
		prevTime = time;
		time += 2 * Time.deltaTime;
		// Overshoot is dropped: 0.99 plus 0.02 resets to 0, not 0.01, then runs one game update.
		if (time > 1) {
			time = 0;
			LevelInfo.GameUpdateStart();
			LevelInfo.GameUpdatePass();
		}
	}

	public static void ResetTime() {
		time = .5f;
		prevTime = .5f;
	}

	public static void UpdateConveyorTime() {
		if (Main.playing) {
			conveyorTime = time;
		} else {
			conveyorTime = (conveyorTime + BuildModeConveyorSpeed * Time.deltaTime) % 1;
		}
	}
}
