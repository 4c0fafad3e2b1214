/*
 * Holds a studio's name, ID and game list, and builds string arrays of studio or game names. Each
 * array can start with a "-" placeholder. Every name gets one more trailing space than the name
 * before it, so equal names still give different strings.
 */
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public class Studio
    {
        public Studio(string name, string id, List<Game> games)
        {
            Name = name;
            ID = id;
            Games = games;
        }

        public string Name { get; private set; }

        public string ID { get; private set; }

        public List<Game> Games { get; private set; }

        /// <summary>
        /// With a null list the result is just "-". Otherwise each name is shifted one slot when
        /// addFirstEmpty is true.
        /// </summary>
        public static string[] GetStudioNames(List<Studio> studios, bool addFirstEmpty = true)
        {
            if (studios == null)
            {
                return new[] { "-" };
            }

            if (addFirstEmpty)
            {
                // For example, studios named "A" and "A" give "-", "A" and "A ".
                string[] studioNames = new string[studios.Count+1];

                studioNames[0] = "-";

                string space = string.Empty;
                for (int i = 0; i < studios.Count; i++)
                {
                    studioNames[i + 1] = studios[i].Name + space;
                    space += " ";
                }

                return studioNames;
            }
            else
            {
                string[] studioNames = new string[studios.Count];

                string space = string.Empty;
                for (int i = 0; i < studios.Count; i++)
                {
                    studioNames[i] = studios[i].Name + space;
                    space += " ";
                }

                return studioNames;
            }
        }

        /// <summary>
        /// Index must be a valid position when studios is not null, or the list indexer throws. A
        /// null game list gives only "-".
        /// </summary>
        public static string[] GetGameNames(int index, List<Studio> studios)
        {
            if (studios == null || studios[index].Games == null)
            {
                return new[] { "-" };
            }

            string[] GameNames = new string[studios[index].Games.Count + 1];
            GameNames[0] = "-";

            string space = string.Empty;
            for (int i = 0; i < studios[index].Games.Count; i++)
            {
                GameNames[i+1] = studios[index].Games[i].Name + space;
                space += " ";
            }

            return GameNames;
        }

    }
}
