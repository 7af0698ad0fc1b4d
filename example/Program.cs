// The start: does the engine's part for the scripts. It lays out and loads the scenes, then reads one
// command a line from standard input (see README.md), runs the frames and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

// This makes the interpolated numbers in Show print with a dot on any locale; Number already
// parses with the invariant culture.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
// A button name outside these keys throws KeyNotFoundException, which is reported as an unknown
// command.
var buttons = new Dictionary<string, string> { ["A"] = "buttonSouth", ["B"] = "buttonEast", ["X"] = "buttonWest" };
MainScene.Boot();
Show();
string line;
while ((line = Console.ReadLine()) != null)
{
    // A blank line leaves no words, so FirstOrDefault gives null and the switch falls to the
    // default case.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    float Number(int index) => float.Parse(words[index], CultureInfo.InvariantCulture);
    MainManager manager = MainManager.Instance;
    try
    {
        switch (words.FirstOrDefault())
        {
            case "stick":
            case "look":
                // For example, "stick 0 1" pushes the left stick fully forward, while "stick 0 0"
                // raises canceled instead of performed.
                InputAction.SetControl(words[0] == "stick" ? "<Gamepad>/leftStick" : "<Gamepad>/rightStick", new Vector2(Number(1), Number(2)));
                break;
            case "press":
            case "release":
                InputAction.SetControl("<Gamepad>/" + buttons[words[1]], words[0] == "press" ? 1f : 0f);
                break;
            case "wait":
                MainScene.Wait(Number(1));
                break;
            case "name":
                // The rest of the line is rejoined with single spaces, so runs of spaces collapse.
                manager.finishName.text = string.Join(" ", words.Skip(1));
                break;
            case "submit":
                if (manager.finishContainer.activeSelf)
                    manager.SubmitScore();
                break;
            default:
                throw new FormatException();
        }
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException)
    {
        Console.WriteLine("unknown command: " + line);
        continue;
    }
    Show();
}

static void Show()
{
    MainManager manager = MainManager.Instance;
    Print("prompt", manager.interactionText);
    Print("collect", manager.collectText);
    Print("timer", manager.timerText);
    if (manager.staminaBar.gameObject.activeSelf)
        Console.WriteLine($"stamina: {manager.staminaBar.rectTransform.localScale.x:F2}" + (manager.staminaBar.color.Equals(manager.exhaustedStaminaColour) ? " exhausted" : ""));
    Print("ranking", manager.rankingText);
    if (manager.finishContainer.activeSelf)
        Console.WriteLine($"finish: {manager.finishRankText.text} {manager.finishScoreText.text}");
    Entity player = manager.entities[0];
    // Float parameters print to two places; other parameters use their own ToString.
    IEnumerable<string> values = player.m_Animator.values.Select(v => v.Key + "=" + (v.Value is float f ? f.ToString("F2") : v.Value));
    Console.WriteLine($"player: {player.transform.position} velocity {player.m_Rigidbody.velocity} " + string.Join(", ", values));
}

static void Print(string label, TextMeshProUGUI text)
{
    // Newlines become " | " so each label stays on one output line.
    if (text.gameObject.activeSelf && text.text != null)
        Console.WriteLine(label + ": " + text.text.Replace("\n", " | "));
}
