/*
 * Accumulates play time per named consumer: each frame, Update adds the frame's delta to every
 * active consumer's global and session totals. Awake registers Game, Menu, one consumer per level
 * name for 3 worlds of 20 levels, and Popup. Each starts inactive, with its global total loaded
 * from user config, and Start then activates Game. Deactivating a consumer saves its global total,
 * logs it and zeroes its session total. A return from background after more than 60 seconds
 * restarts the Game session the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Eon
{
    public class TimeCounter : Singleton<TimeCounter>
    {
        private class TimeConsumer
        {
            public string Name;

            // Play time in sec, fractional part contains milliseconds
            public decimal GlobalTime;

            // In-game play time
            public decimal SessionTime;

            /// <summary>
            /// A new consumer starts with zero session time and the saved global total.
            /// </summary>
            public TimeConsumer(string name)
            {
                Name = name;

                Load();
            }

            protected void Load()
            {
                GlobalTime = UserConfig.RestoreTimeConsumer(Name);
            }

            public void Save()
            {
                UserConfig.SaveTimeConsumer(Name, GlobalTime);
            }

            public void Consume(decimal consumeTime)
            {
                GlobalTime += consumeTime;
                SessionTime += consumeTime;
            }
        }

        private bool _globalPause;

        private DateTime _backgroundTime;

        /// <summary>
        /// Maps each consumer to whether it is active. Keys are consumer objects, so every lookup
        /// by name scans all entries.
        /// </summary>
        private readonly Dictionary<TimeConsumer, bool> timeConsumers = new Dictionary<TimeConsumer, bool>();
        /// <summary>
        /// Builds a new list on each read, so callers iterate over a snapshot.
        /// </summary>
        private List<TimeConsumer> ActiveConsumers => (from x in timeConsumers
            where x.Value == true select x.Key).ToList();

        private void Awake()
        {
            RegisterConsumers();
        }

        void RegisterConsumers()
        {
            RegisterConsumer("Game");
            RegisterConsumer("Menu");
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    RegisterConsumer(Utils.GetLevelName(i + 1, j + 1));
                }
            }

            RegisterConsumer("Popup");
        }

        public void RegisterConsumer(string consumer)
        {
            // Re-registering a name drops the old consumer, along with its unsaved session time
            // and active state. It then adds a new inactive consumer that reloads the saved global
            // total.
            var existing = timeConsumers.FirstOrDefault(x => x.Key.Name == consumer).Key;
            if (existing != null && timeConsumers.ContainsKey(existing))
            {
                timeConsumers.Remove(existing);
            }
            timeConsumers.Add(new TimeConsumer(consumer), false);
        }

        private void Start()
        {
            ActivateConsumer("Game");
        }

        private void Update()
        {
            var activeConsumers = ActiveConsumers;
            if (!activeConsumers.Any())
            {
                return;
            }

            // Clears the flag set while paused and logs the first frame after resuming.
            if (_globalPause)
            {
                _globalPause = false;
                DevConsole.Log("Return from background. Skip frame with time" + Time.deltaTime);
            }

            foreach (var timeConsumer in activeConsumers)
            {
                // The float delta is converted to decimal before it is added.
                timeConsumer.Consume((decimal)Time.deltaTime);
            }
        }

        private void OnApplicationPause(bool pause)
        {
            _globalPause = pause;
            if (pause)
            {
                _backgroundTime = DateTime.Now;
            }
            else
            {
                // Whole seconds spent in background, truncated: 61.9 s gives 61, which counts as
                // over 60.
                int timeout = (int) (DateTime.Now - _backgroundTime).TotalSeconds;

                // 60 seconds rule, device sleep mode is doesn't count as a breach 
                if (timeout > 60)
                {
                    // Return from background
                    ActivateConsumer("Game", false);
                    // The deactivation just before this saved and zeroed the session, so this
                    // activation starts a new Game session.
                    ActivateConsumer("Game");
                }
            }
        }

        // Desktop platform only
        private void OnApplicationQuit()
        {
            // Only active consumers are saved here; inactive ones were saved when they were
            // deactivated.
            foreach (var timeConsumer in ActiveConsumers)
            {
                timeConsumer.Save();
            }
        }

        public void ActivateConsumer(string consumer, bool state = true)
        {
            // First throws when no consumer has this name, so the name must already be registered.
            var timeConsumer = timeConsumers.First(x => x.Key.Name == consumer).Key;

            if (timeConsumer != null)
            {
                // Setting the current state again does nothing, so a repeated deactivation does
                // not save or reset twice.
                if (timeConsumers[timeConsumer] == state)
                {
                    return;
                }

                timeConsumers[timeConsumer] = state;

                if (state)
                {
                    DevConsole.Log(
                        $@"Time consumer Activated: {timeConsumer.Name}, global time: {timeConsumer.GlobalTime.ToString()
                        }, session time: {timeConsumer.SessionTime.ToString()}");
                }
                else
                {
                    PostprocessConsumer(timeConsumer);
                }
            }
            else
            {
                DevConsole.Log("Time Consumer not found: " + consumer);
            }
        }

        public bool Has(string consumer)
        {
            return timeConsumers.Keys.Any(x => x.Name == consumer);
        }

        public void Remove(string consumer)
        {
            if (!Has(consumer)) return;

            var timeConsumer = timeConsumers.First(x => x.Key.Name == consumer).Key;
            // Removal does not save the consumer's time.
            timeConsumers.Remove(timeConsumer);
        }
        public decimal GetTime(string consumer)
        {
            // Returns the session total, not the global one, and gives 0 for an unknown name.
            if (!Has(consumer)) return 0;

            var timeConsumer = timeConsumers.First(x => x.Key.Name == consumer).Key;
            return timeConsumer.SessionTime;
        }

        // Send time analytics when disable time consumer
        private void PostprocessConsumer(TimeConsumer timeConsumer)
        {
            timeConsumer.Save();
            LogConsumer(timeConsumer);
            // Session time resets only after saving and logging, so the log shows the finished
            // session.
            timeConsumer.SessionTime = 0;
        }

        private void LogConsumer (TimeConsumer timeConsumer)
        {
            DevConsole.Log(
                $@"Time stat for {timeConsumer.Name}: global:{timeConsumer.GlobalTime}, session:{
                    timeConsumer.SessionTime}");
        }

        // Helpers
        public decimal PlayTimeGlobal()
        {
            // Throws if Game is not registered.
            var timeConsumer = timeConsumers.First(x => x.Key.Name == "Game").Key;
            return timeConsumer.GlobalTime;
        }

        public decimal PlayTimeSession()
        {
            var timeConsumer = timeConsumers.First(x => x.Key.Name == "Game").Key;
            return timeConsumer.SessionTime;
        }

    }
}
