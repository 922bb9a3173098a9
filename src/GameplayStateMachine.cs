using System;
using System.Collections.Generic;

/// <summary>
/// Holds the current <see cref="GameplayState"/> of a level: building, dragging, playing, and the
/// one-frame states that restart, undo and redo.
/// </summary>
public static class GameplayStateMachine
{
    private static readonly Dictionary<Type, GameplayState> states = new Dictionary<Type, GameplayState>();
    private static GameplayState currentState;

    /// <summary>
    /// Exits the current state and enters the one instance of T. A state may change state again
    /// from its Enter, so nothing runs after Enter here.
    /// </summary>
    public static void ChangeState<T>() where T : GameplayState, new()
    {
        GameplayState next = GetState<T>();
        currentState?.Exit();
        currentState = next;
        next.Enter();
    }

    public static bool IsInState<T>() where T : GameplayState
    {
        return currentState is T;
    }

    public static GameplayState GetState<T>() where T : GameplayState, new()
    {
        if (!states.TryGetValue(typeof(T), out GameplayState state))
        {
            state = new T();
            states[typeof(T)] = state;
        }
        return state;
    }

    public static GameplayState GetCurrentState()
    {
        return currentState;
    }

    public static void Update()
    {
        currentState?.Update();
    }
}
