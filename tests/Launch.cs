using System;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Launches the example's scene as a new start of the game would, with its save in a folder of its own.
static class Launch
{
    public static string Folder() => Directory.CreateTempSubdirectory("football").FullName;

    public static void Start(string folder = null, Action beforeScene = null)
    {
        Host.Reset();
        BackupManager.env = null;
        GameManager.env = null;
        MenuManager.env = null;
        Advertisement.result = ShowResult.Finished;
        beforeScene?.Invoke();
        Game.BuildScene(folder ?? Folder());
        Host.Frame();
    }

    public static string Printed(Action action, bool errors = false)
    {
        var output = new StringWriter();
        var before = errors ? Console.Error : Console.Out;
        if (errors) Console.SetError(output); else Console.SetOut(output);
        try { action(); }
        finally { if (errors) Console.SetError(before); else Console.SetOut(before); }
        return output.ToString();
    }

    // Stops the level 1 rows and takes them away, then puts row 0 back at the centre, still, with
    // only the given part up (a goalie or the gem), or none.
    public static void Rows(string part = null)
    {
        DOTween.Kill(1);
        foreach (var row in GameManager.env.enemies)
            row.SetActive(false);
        if (part == null)
            return;
        var first = GameManager.env.enemies[0].GetComponent<GoalieController>();
        first.DisableAll();
        first.gameObject.SetActive(true);
        (part == "gem" ? first.gem : first.goalie2).SetActive(true);
    }

    // Plays and loses a round against a goalie in the way, after one goal when asked.
    public static void Lose(bool goalFirst = false)
    {
        Game.Command("play");
        if (goalFirst)
        {
            Rows();
            Game.Command("tap");
        }
        Rows("goalie");
        Game.Command("tap");
        Game.Command("wait 1.5");
    }
}
