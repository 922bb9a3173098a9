/*
 * Runs a loaded puzzle level: Start loads the level picked through the static fields, or returns
 * to LevelSelect if none was picked. Each frame with no overlay open it reads input, runs at most
 * one button action, updates the gameplay state machine and the orbit flag. Conveyor time, machine
 * return and the level tick run every frame. A win records progress and raises OnWinStateAchieved.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class Main : MonoBehaviour {
	public Action OnWinStateAchieved;
	/// <summary>
	/// -999 means no level has been chosen, so Start goes to LevelSelect and Update does nothing.
	/// </summary>
	public static int lastLoadedLevel = -999;
	public static bool lastLoadedLevelTimeTraveler = false;
	/// <summary>
	/// When set, Start still loads the level but skips the state reset and object setup, and Update
	/// returns at once.
	/// </summary>
	public static bool IsPocketInstance = false;
	private static bool orbiting = false;

	public static bool IsOrbiting() => orbiting;
	/// <summary>
	/// Only true in PlayState with no overlay open; TimeManager checks it to choose how conveyor
	/// time moves.
	/// </summary>
	public static bool playing {
		get {
			return GameplayStateMachine.IsInState<PlayState>()
				&& OverlayManager.UIStateMachine.GetCurrentOverlay() == null;
		}
	}

	void Start() {
		if (lastLoadedLevel == -999) {
			SceneManager.LoadScene("LevelSelect");
			return;
		}

		LoadLevel();
		if (!IsPocketInstance) {
			OnEnterNewLevel();
			InteractableObjectManager.Configure();
		}
	}

	public void LoadLevel() {
		if (LevelInfo.editorLevelLoad) {
			LevelInfo.LoadLevelBeingEdited(LevelInfo.editorLevelBlueprint);
		} else {
			LevelInfo.LoadLevel(lastLoadedLevel, lastLoadedLevelTimeTraveler);
			string levelText = "";
			if (lastLoadedLevelTimeTraveler) {
				levelText += " with the Time Traveler";
			}
			print($"<color=#44FF77>Loaded level {lastLoadedLevel}{levelText}, \"{LevelInfo.GetLevelName(lastLoadedLevel)}\"!</color>");
		}
	}

	public void OnEnterNewLevel() {
		GameplayStateMachine.ChangeState<DoNothingState>();
		EventStack.ResetStack();
	}

	void Update() {
		if (lastLoadedLevel == -999 || IsPocketInstance) return;

		var overlayMenu = OverlayManager.UIStateMachine.GetCurrentOverlay() != null;

		if (!overlayMenu) {
			InputInfo.Update();
			HandleInputs();
			GameplayStateMachine.Update();

			// Orbiting starts only on a left click that is not over UI. It then lasts while the
			// button is held and objects allow it, and stops in any state without CanOrbit.
			if (!orbiting) {
				orbiting = GameplayStateMachine.GetCurrentState().CanOrbit && !InputInfo.MouseOverUI() && InputInfo.MouseLeftClick();
			}
			else {
				orbiting = GameplayStateMachine.GetCurrentState().CanOrbit && InputInfo.MouseLeft() && InteractableObjectManager.AllowOrbit();
			}
			FloorHighlightRenderer.Update();
		}
		else {
			orbiting = false;
		}

		TimeManager.UpdateConveyorTime();
		MachineManager.MachineMover.ReturnMachines();
		LevelInfo.GameUpdateTick();

		if (!overlayMenu) {
			HandleWinState();
		}
	}

	/// <summary>
	/// Order sets priority: HandleInputs runs only the first pressed button, so Quit beats Restart
	/// if both fire in one frame.
	/// </summary>
	readonly (Func<bool> button, Action action)[] _inputHandlers = new (Func<bool> button, Action action)[] {
		(InputInfo.QuitButtonClick, QuitButtonClicked),
		(InputInfo.RestartButtonClick, RestartButtonClicked),
		(InputInfo.PauseButtonClick, PauseButtonClicked),
		(InputInfo.UndoButtonClick, UndoButtonClicked),
		(InputInfo.RedoButtonClick, RedoButtonClicked),
	};
	public void HandleInputs() {
		foreach (var (button, action) in _inputHandlers) {
			if (button()) {
				action();
				break;
			}
		}
	}

	public void HandleWinState() {
		if (LevelInfo.GetSatisfied()) {
			// A level where the Time Traveler could appear counts as fully done only when played
			// with it; otherwise it is marked as still needing it.
			if (LevelInfo.GetTimeTravelerCouldBeInLevel()) {
				if (lastLoadedLevelTimeTraveler) {
					ProgressMeownager.SetLevelCompleted(lastLoadedLevel, ProgressMeownager.CompletedState.TimeTravelerDone);
				}
				else {
					ProgressMeownager.SetLevelCompleted(lastLoadedLevel, ProgressMeownager.CompletedState.TimeTravelerNeeded);
				}
			}
			else {
				ProgressMeownager.SetLevelCompleted(lastLoadedLevel, ProgressMeownager.CompletedState.NormalDone);
			}
			OnWinStateAchieved();
		}
	}

	public static void RestartButtonClicked() {
		GameplayStateMachine.ChangeState<ResetState>();
	}

	/// <summary>
	/// While dragging or playing, Undo only drops back to DoNothingState and does not undo a step.
	/// </summary>
	public static void UndoButtonClicked() {
		if (GameplayStateMachine.IsInState<DraggingMachineState>()) {
			GameplayStateMachine.ChangeState<DoNothingState>();
		}
		else if (GameplayStateMachine.IsInState<PlayState>()) {
			GameplayStateMachine.ChangeState<DoNothingState>();
		}
		else {
			GameplayStateMachine.ChangeState<UndoState>();
		}
	}

	public static void RedoButtonClicked() {
		if (EventStack.CanRedo()) {
			GameplayStateMachine.ChangeState<RedoState>();
		}
	}

	public static void PauseButtonClicked() {
		if (GameplayStateMachine.IsInState<PlayState>()) {
			GameplayStateMachine.ChangeState<DoNothingState>();
		}
		else {
			GameplayStateMachine.ChangeState<PlayState>();
		}
	}

	public static void QuitButtonClicked() {
		GameplayStateMachine.ChangeState<DoNothingState>();
		if (LevelInfo.editorLevelLoad) {
			// Cleared so that a later Start loads a normal level instead of the editor blueprint.
			LevelInfo.editorLevelLoad = false;
			SceneManager.LoadScene("LevelEditor");
		} else {
			SceneManager.LoadScene("LevelSelect");
		}
	}
}
