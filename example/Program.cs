// The example: the host's part. It opens the Level scene and reads commands from standard input:
//   move X Y | press jump|sprint | release jump|sprint | wait SECONDS | root DX DY DZ | event NAME
// After each wait it prints: time, position, grounded, swimming, climb, stamina, alive and the sounds started.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;

public static class Program
{
    /// <summary>
    /// Seconds per simulated frame, so wait 1 runs 50 frames.
    /// </summary>
    const float FrameTime = 0.02f;

    public static void Main()
    {
        // Invariant culture makes parsing and printing use a dot as the decimal separator,
        // whatever the machine's settings.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Level.Register();
        Host.OpenScene("Level");
        var sounds = new List<string>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped.
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            // Parses word i; a missing word or a malformed number throws, and since nothing
            // catches it, the program ends.
            float F(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            var player = Player.Instance;
            switch (words[0])
            {
                case "move":
                    InputSystem.actions.FindAction("Move").SetValue(new Vector2(F(1), F(2)));
                    break;
                case "press":
                case "release":
                    // Any name other than jump picks Sprint.
                    var action = InputSystem.actions.FindAction(words[1] == "jump" ? "Jump" : "Sprint");
                    if (words[0] == "press") action.Press();
                    else action.Release();
                    break;
                case "root":
                    player.transform.position += new Vector3(F(1), F(2), F(3));
                    break;
                case "event":
                    player.gameObject.SendMessage(words[1]);
                    break;
                case "wait":
                    // The 1e-4 slack keeps float drift from adding a frame: wait 0.1 runs frames
                    // at t 0 through 0.08, five in all, even if the sum only reaches 0.0999.
                    for (float t = 0; t < F(1) - 1e-4f; t += FrameTime)
                    {
                        Host.Frame(FrameTime);
                        foreach (var list in AudioManager2.main.audioSet)
                            foreach (var template in list.pool)
                                if (template.IsPlaying && template.audioSource.time == 0) sounds.Add(template.audioSource.clip.name);
                    }
                    player = Player.Instance;
                    var animator = player.GetComponent<Animator>();
                    Console.WriteLine($"t={Time.time:F2} pos={player.transform.position} grounded={player.Grounded} swimming={player.swimming} " +
                        $"climb={animator.GetBool("climb")} stamina={player.Stamina:F2} alive={player.IsLife} sounds={string.Join(",", sounds)}");
                    // Sounds collect over the whole wait and are cleared after each printout.
                    sounds.Clear();
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
    }
}
