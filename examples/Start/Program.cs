using System;
using Assets.Scripts.Common.Config;
using UnityEngine.StandIn;

namespace Start
{
    /// <summary>
    /// Opens the game as Unity would: the first scene, frames until the menu scene is asked for,
    /// then the app closes. The log goes to the console; the exit code is 0 only if the menu scene
    /// was asked for.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Engine.Reset();
            FirstScene.Create();
            bool menuAsked = FirstScene.Run(() => FirstScene.MenuAsked);
            Engine.Quit();

            Console.WriteLine("Launch count: " + UserConfig.GetLaunchCount());
            Console.WriteLine(menuAsked ? "Menu scene asked for." : "Menu scene not asked for.");
            return menuAsked ? 0 : 1;
        }
    }
}
