using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Level.Objects;
using UnityEngine;

/// <summary>
/// Класс включает компоненты локации, которые воздействуют на пользователя (ходьба). 
/// </summary>
namespace Assets.Scripts.Level
{
    public class Impactor : LevelObject
    {
        public Waypoint Waypoint;
        public bool InkLayer;
        public List<int> WorkGroups;

        private bool _isActivePrev;

        protected virtual void SendBindingState(Impactor main, Impactor additional, List<Impactor> list)
        {
        }

        protected virtual void ConnectComplete()
        {
        }

        /// <summary>
        /// Функция для задела на будущее (простенький блок как например в восстановлении светильников - клик на предыдущей ступени)
        /// </summary>
        public bool IsBlocked()
        {
            return Waypoint.isBlocked;
        }

        /// <summary>
        /// Запоминаем куда ведет дорожка до разрыва от компонента(важно для комбинированного объекта)
        /// работает с активацией - исчезновение или появление полоски
        /// </summary>
        protected void SaveEmptySide()
        {
            // True when the path ended here before the change, so the new link goes on the next
            // side; otherwise it goes on the previous side.
            _isActivePrev = Waypoint.nextWp == null;
        }
      
        /// <summary>
        /// Возвращает Interactive Item в visual tree по переданной ссылки на трансформ
        /// </summary>
        /// <returns></returns>
        protected InteractiveItem GetWaypointItem()
        {
            var parentTransform = Waypoint.ParentObject.transform;

            // Only direct children of the waypoint's parent are searched; returns null if none has
            // an InteractiveItem.
            return parentTransform
                .Cast<Transform>()
                .Select(trans => trans.GetComponent<InteractiveItem>())
                .FirstOrDefault(item => item != null);
        }
        
        /// <summary>
        /// Функция включает установку связи между объектами на локации (Распространение дорожек возможных для хождения пользователем)
        /// </summary>
        /// <param name="levelMode"></param>
        protected void Reconnect(LevelMode levelMode)
        {
            List<Impactor> others;
            List<Impactor> impactors;

            ConnectController.instance.GetConnections(this, out others, out impactors);

            SetNextWaypoint(impactors);
            // Binding state is sent only for single-link waypoints, with the first connected
            // impactor, which may be null.
            if (!Waypoint.isMulti)
            {
                var firstItem = impactors.FirstOrDefault();
                SendBindingState(this, firstItem, others);
            }

            ConnectComplete();
        }

        private void SetNextWaypoint(ICollection<Impactor> impactors)
        {
            Action<Waypoint> setWaypoint = waypoint =>
            {
                if (_isActivePrev)
                {
                    Waypoint.nextWp = waypoint;
                }
                else
                {
                    Waypoint.prevWp = waypoint;
                }
            };

            // No connections clears the link on the remembered side.
            if (impactors.Count == 0)
            {
                setWaypoint(null);
                return;
            }

            if (!Waypoint.isMulti)
            {
                var impactor = impactors.FirstOrDefault();
                if (impactor == null)
                {
                    return;
                }
                setWaypoint(impactor.Waypoint);
            }
            else
            {
                // Multi waypoints keep every connected waypoint in Sides, and their next and
                // previous links are left as they were.
                Waypoint.Sides = impactors.Select(imp => imp.Waypoint).ToList();
            }
        }
    }
}
