/*
 * Keeps, for each impactor, the partners it may connect to and whether each link is live, meaning
 * close enough and neither side blocked. Init builds these maps: sticky points and spots pair only
 * with connectors, connectors with any impactor, and every pair must pass CanConnect. Any other
 * impactor gets an empty map. UpdateAllImpactor refreshes the live flags without changing
 * partners, and GetConnections reads them; Init must run before either.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level.Objects;
using UnityEngine;

namespace Assets.Scripts.Level.Controllers
{
    public class ConnectController : NonScriptableSingleton<ConnectController>
    {
        /// <summary>
        /// A pair can appear under both impactors with separately stored flags.
        /// </summary>
        private Dictionary<Impactor, Dictionary<Impactor, bool>> _impactors;

        public void Init(List<Impactor> impactors)
        {
            _impactors = new Dictionary<Impactor, Dictionary<Impactor, bool>>();

            foreach (var first in impactors)
            {
                var impactor = new Dictionary<Impactor, bool>();

                foreach (var second in impactors)
                {
                    if (first == second)
                        continue;

                    if (first is StickyPoint || first is Spot)
                    {
                        if(second is Connector && CanConnect(first, second))
                            impactor.Add(second, IsConnectedAndNotBlocked(first, second));
                    }
                    else if(first is Connector && CanConnect(first, second))
                    {
                        impactor.Add(second, IsConnectedAndNotBlocked(first, second));
                    }
                }

                _impactors.Add(first, impactor);
            }
        }

        public void GetConnections(Impactor impactor, out List<Impactor> connected, out List<Impactor> connectedAndNotBlocked)
        {
            connected = new List<Impactor>();
            connectedAndNotBlocked = new List<Impactor>();

            // Throws KeyNotFoundException for an impactor not passed to Init.
            var dict = _impactors[impactor];

            foreach (var other in dict.Keys)
            {
                // connected rechecks distance now, ignoring blocking, while connectedAndNotBlocked
                // uses the flag stored at Init or the last update.
                if (IsConnected(impactor, other))
                    connected.Add(other);

                if (dict[other])
                    connectedAndNotBlocked.Add(other);
            }
        }

        public void UpdateAllImpactor()
        {
            foreach (var x in _impactors.Keys)
            {
                UpdateImpactor(x);
            }
        }

        public static bool CanConnect(Impactor first, Impactor second)
        {
            var firstWorkGroup = first.WorkGroups;
            var secondWorkGroup = second.WorkGroups;

            // An empty group list on either side matches anything; otherwise the two must share at
            // least one group.
            if (firstWorkGroup.Count == 0 || secondWorkGroup.Count == 0)
                return true;

            return firstWorkGroup.Intersect(secondWorkGroup).Any();
        }

        public static bool IsConnected(Impactor first, Impactor second)
        {
            float distance = Vector3.Distance(first.transform.position, second.transform.position);
            float connectionDistance = ConnectionDistance(first, second);

            // Strict comparison, so a spot exactly 70 units away is not connected.
            return distance < connectionDistance;
        }

        void UpdateImpactor(Impactor impactor)
        {
            var dict = _impactors[impactor];

            // Keys are copied first because assigning values while enumerating Keys would
            // invalidate the enumerator.
            var keys = dict.Keys.ToList();
            foreach (var key in keys)
            {
                dict[key] = IsConnectedAndNotBlocked(impactor, key);
            }
        }

        static private bool IsConnectedAndNotBlocked(Impactor first, Impactor second)
        {
            bool isBlocked = first.IsBlocked() || second.IsBlocked();
            if (isBlocked)
                return false;

            return IsConnected(first, second);
        }

        static private float ConnectionDistance(Impactor first, Impactor second)
        {
            // Spot is checked first, so a spot paired with a sticky point uses 70, not 60.
            if (first is Spot || second is Spot)
                return 70.0f;

            if (first is StickyPoint || second is StickyPoint)
                return 60.0f;

            return 30.0f;
        }

    }
}
