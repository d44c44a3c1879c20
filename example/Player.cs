using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Plays the game as a person would: through the UI's event system, the mouse and the keys, a frame at a time.
/// </summary>
public static class Player
{
    public static GameObject Find(string name) => GameObject.Find(name) ?? throw new InvalidOperationException($"'{name}' is not shown");

    public static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;

    public static bool IsShown(string name) => GameObject.Find(name) != null;

    /// <summary>Points at a UI object for a frame, then clicks it; what the click starts shows from the next frame.</summary>
    public static void Click(string name)
    {
        var target = Find(name);
        EventSystem.current.PointAt(target);
        Engine.Step();
        EventSystem.current.Click(target);
    }

    /// <summary>Moves the mouse off the UI, over a point of the world, for a frame.</summary>
    public static void PointAt(Vector3 worldPosition)
    {
        EventSystem.current.PointAt(null);
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(worldPosition));
        Engine.Step();
    }

    public static void LeftClickAt(Vector3 worldPosition) => MouseClickAt(0, worldPosition);

    public static void RightClickAt(Vector3 worldPosition) => MouseClickAt(1, worldPosition);

    private static void MouseClickAt(int button, Vector3 worldPosition)
    {
        PointAt(worldPosition);
        Input.SetMouseButton(button, true);
        Engine.Step();
        Input.SetMouseButton(button, false);
        Engine.Step();
    }

    /// <summary>Presses the left button over one point, moves to another with it held, and releases it there.</summary>
    public static void Drag(Vector3 from, Vector3 to)
    {
        PointAt(from);
        Input.SetMouseButton(0, true);
        Engine.Step();
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(to));
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }

    /// <summary>Runs frames until the condition holds; returns the number of frames run.</summary>
    public static int RunUntil(Func<bool> condition, int maxFrames = 36000)
    {
        for (int frame = 0; frame < maxFrames; frame++)
        {
            if (condition()) return frame;
            Engine.Step();
        }
        throw new TimeoutException($"Not reached in {maxFrames} frames");
    }

    /// <summary>The centre of a grid cell, on the ground.</summary>
    public static Vector3 Cell(int x, int z) => new Vector3(x + 0.5f, 0f, z + 0.5f);
}
