/*
 * Tracks a stacking level for each interactive item and turns it into a height of three units per
 * level. Levels are recomputed from polygon overlaps whenever an animation moves items. Each
 * HeightItem holds a committed Level and a predicted NewLevel. Passes with atBegin true write
 * NewLevel and may read precomputed AnimationPolygons, while passes with atBegin false write Level
 * from current mesh outlines. PreRecalcLevels prepares NewLevel, target heights and sideways
 * offsets, SmoothRise moves bones toward them from a progress value, and RecalcLevels then commits
 * Level and applies heights. Init must fill the dictionary before Start or any of these run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level.Objects;
using Assets.Scripts.PreProcessing;
using UnityEngine;

namespace Assets.Scripts.Level.Controllers
{
    /// <summary>
    /// Singleton that holds the height state and raises ChangeStateEvent from Start once the
    /// starting heights are applied.
    /// </summary>
    public class HeightController : Singleton<HeightController>, IChangeState
    {
        public event Action<Assets.Scripts.Level.Objects.Event, Dictionary<string, object>> ChangeStateEvent;

        /// <summary>
        /// Precomputed outlines, looked up by item name when overlaps are tested with atBegin true.
        /// When this is null or no entry matches, the item's current meshes are used instead.
        /// </summary>
        public AnimationPolygons AnimationPolygons
        {
            private get;
            set;
        }

        /// <summary>
        /// Обновить уровни
        /// </summary>
        /// <param name="anim">Анимация</param>
        public void RecalcLevels(AnimationItem anim)
        {
            // Passing false makes every level step write Level and test overlaps on the items'
            // current mesh outlines.
            UpdateAnimationLevels(anim, false);
            // Heights are pushed parent first, then NewLevel is set equal to Level so both fields
            // agree until the next prediction.
            UpdateHeights();

            foreach (var heightItem in _heightItems.Values)
            {
                heightItem.NewLevel = heightItem.Level;
            }
        }

        /// <summary>
        /// Предварительный расчет новых уровней для объектов с учетом набора анимации.
        /// </summary>
        /// <param name="anim">Анимация. </param>
        public void PreRecalcLevels(AnimationItem anim)
        {
            // Resets each prediction to the committed level and records the bone's local position,
            // which SmoothRise uses as the interpolation start.
            foreach (var pair in _heightItems)
            {
                var item = pair.Key;
                var height = pair.Value;
                height.NewLevel = height.Level;
                height.StartPosition = item.BoneObject.transform.localPosition;
            }

            // Writes predicted levels into NewLevel only; Level stays the source of sort order and
            // of blocking checks.
            var doubleLevelAtBegin = UpdateAnimationLevels(anim, true);

            _animateItems.Clear();
            var bi = anim.BaseItems();
            var sbi = anim.SecondBaseItems();
            var ii = anim.InvolvedItems();
            var bookmark = anim.BookmarkItems();

            // With second base items the offset set is base, second base and involved items;
            // otherwise it is base, involved and bookmark items.
            if (doubleLevelAtBegin)
            {
                _animateItems.AddRange(bi);
                _animateItems.AddRange(sbi);
                _animateItems.AddRange(ii);
            }
            else
            {
                _animateItems.AddRange(bi);
                _animateItems.AddRange(ii);
                _animateItems.AddRange(bookmark);
            }

            foreach (var pair in _heightItems)
            {
                var item = pair.Key;

                // Bookmarks get no target height or offset here, and SmoothRise skips them too.
                if (item is Bookmark)
                {
                    continue;
                }

                var heightItem = pair.Value;

                var direction = 1;
                var parentLevel = 0;

                // A child's height is measured from its parent. With no parent, direction stays 1
                // and parentLevel stays 0, so ResultHeight is just NewLevel times three.
                var parent = item.ParentItem;
                if (parent != null)
                {
                    var normDirection = parent.IsFront();
                    var normDirect = doubleLevelAtBegin ? sbi : bi;
                    // The sign follows the parent's facing, inverted when the parent is in the
                    // moving base set (second base items if there are any, else base items).
                    if (normDirect.Contains(parent))
                    {
                        normDirection = !normDirection;
                    }
                    
                    //направление вычисляем по родителю      
                    direction = normDirection ? 1 : -1;

                    parentLevel = _heightItems[parent].NewLevel;
                }
                var itemLevel = heightItem.NewLevel;
                var deltaLevel = itemLevel - parentLevel;

                // Example: item NewLevel 4, parent NewLevel 2, parent not front and not moving
                // gives direction -1 and ResultHeight -6.
                heightItem.ResultHeight = direction * GetHeight(deltaLevel);

                // The animation's direction and orientation give a vector that is shifted to the
                // bone's world position and flattened to the height of the bone's parent. That
                // point, taken into the parent's local space and normalized, becomes DisposX.
                var direction2 = _animController.CurrentAnimation.Direction;
                var orientation = _animController.CurrentAnimation.Orientation;
                var destination = Utils.GetNormalizeDirection(direction2, orientation);

                destination += item.BoneObject.transform.position;

                var axisTransform = item.BoneObject.transform.parent.transform;

                destination.y = axisTransform.position.y;

                heightItem.DisposX = axisTransform.InverseTransformPoint(destination).normalized;

                // When the animation reports progress of exactly 1, the offset direction is
                // reversed.
                if (_animController.GetAnimationProgress() == 1f)
                {
                    heightItem.DisposX *= -1f;
                }
            }
        }

        public void SmoothRise(float progress, int beginState)
        {
            // Any beginState other than 0 runs the motion backwards, so progress 0.3 becomes 0.7.
            progress = beginState == 0 ? progress : 1f - progress;

            // Triangle curve for the sideways offset: 0 at both ends and 0.5 at the middle, so
            // items move out and come back to StartPosition.
            float progressForX = progress < 0.5f ? progress : 1f - progress;

            foreach (var pair in _heightItems)
            {
                var item = pair.Key;
                var height = pair.Value;
                if (item is Bookmark)
                {
                    continue;
                }

                // Skipped for MoveTopDoubleLevel. The offset length is the level change in height
                // units: a change of 2 levels gives 6, so at progress 0.5 the bone sits 3 units
                // along DisposX. This assignment also resets z, which the next step overwrites.
                if (_animationType != AnimationType.MoveTopDoubleLevel && _animateItems.Contains(item))
                {
                    var deltaLevel = height.NewLevel - height.Level;
                    item.BoneObject.transform.localPosition = height.StartPosition + height.DisposX * GetHeight(deltaLevel) * progressForX;
                }
                // Height lies on local z and moves linearly from StartPosition.z to ResultHeight.
                // Items outside _animateItems only change z.
                var deltaHeight = height.ResultHeight - height.StartPosition.z;
                item.BoneObject.transform.localPosition = new Vector3(item.BoneObject.transform.localPosition.x,
                    item.BoneObject.transform.localPosition.y, height.StartPosition.z + deltaHeight * progress);
            }
        }

        private bool UpdateAnimationLevels(AnimationItem anim, bool atBegin)
        {
            // Stored for SmoothRise, which reads the type of the last animation processed here.
            _animationType = anim.AnimationType;

            var bi = anim.BaseItems();
            var sbi = anim.SecondBaseItems();
            var ii = anim.InvolvedItems();
            var bookmark = anim.BookmarkItems();
            var baseWithBookmark = bi.Concat(bookmark).ToList();

            // Second base items are placed first, highest current level first. Every other
            // animated item is ignored, so they settle only against items outside the animation.
            var doubleLevelAtBegin = sbi.Count != 0;
            if (doubleLevelAtBegin)
            {
                var ignored = baseWithBookmark.Concat(ii);
                UpdateLevels(sbi, atBegin, true, ignored);
            }

            // For InvolvedBottom, involved items are placed before base and bookmark items, which
            // can then stack above them. Otherwise all three groups are placed together. Base
            // items go in descending order only when there are no second base items.
            if (_animationType == AnimationType.InvolvedBottom)
            {
                UpdateLevels(ii, atBegin, true, baseWithBookmark);
                UpdateLevels(baseWithBookmark, atBegin, !doubleLevelAtBegin );
            }
            else
            {
                baseWithBookmark = baseWithBookmark.Concat(ii).ToList();
                UpdateLevels(baseWithBookmark, atBegin, !doubleLevelAtBegin);
            }
           
            // Falling items are raised before gaps are removed, so compaction sees the final set
            // of occupied levels.
            PreventFall(atBegin);
            RemoveEmptyLevels(atBegin);

            return doubleLevelAtBegin;
        }

        public void Init(GameObject rootPaperpart, IEnumerable<InteractiveItem> items, AnimController animController)
        {
            _animController = animController;

            _rootPaperpart = rootPaperpart;

            // Rebuilt on every call, dropping earlier state. Each ResultHeight starts as
            // StartLevel times three.
            _heightItems = new Dictionary<InteractiveItem, HeightItem>();
            foreach (var item in items)
            {
                var startLevel = item.StartLevel;
                _heightItems[item] = new HeightItem
                {
                    Level = startLevel,
                    NewLevel = startLevel,
                    ResultHeight = GetHeight(startLevel)
                };
            }
        }

        public List<InteractiveItem> GetBlockedItems(List<InteractiveItem> items)
        {
            // Returns distinct items outside the list whose committed Level is at least that of a
            // listed item and whose current mesh outlines overlap it. Overlap here is always
            // tested with atBegin false, whatever mode the caller is in.
            var others = _animController.InteractiveItems.Except(items).ToList();
            var blockers = items
                .SelectMany(item => others, (item, other) => new { item, other })
                .Where(a => GetLevel(a.other) >= GetLevel(a.item))
                .Where(a => IsItemsOverlap(a.item, a.other, false))
                .Select(a => a.other)
                .Distinct()
                .ToList();
            return blockers;
        }

        /// <summary>
        /// Поднять объект над всеми интерактивными
        /// </summary>
        public void LiftItemOverAll(InteractiveItem item)
        {
            // Max throws on an empty dictionary, so at least one item must be registered. Unlike
            // UpdateItemLevel, this applies the new height at once.
            var newLevel = GetMaxLevel() + 1;
            SetLevel(item, newLevel);
            UpdateItemHeight(item);
        }

        public void UpdateItemLevel(InteractiveItem item)
        {
            var interactiveItems = _heightItems.Keys;
            // Tests current mesh outlines against every registered item and sets Level only; the
            // visible height is not updated here.
            var newLevel = MaxOverlapedItemsLevel(item, interactiveItems, false) + 1;
            SetLevel(item, newLevel);
        }

        public int GetLevel(InteractiveItem item)
        {
            // The dictionary indexer throws KeyNotFoundException for an item that was not passed
            // to Init.
            var heightItem = _heightItems[item];
            return heightItem.Level;
        }

        /// <summary>
        /// Получить высоту объекта
        /// </summary>
        /// <param name="item">Интерактивный объект</param>
        /// <returns>Высота</returns>
        public float GetHeight(InteractiveItem item)
        {
            var level = GetLevel(item);
            return GetHeight(level);
        }

        #region Private

        /// <summary>
        /// Коэффициент вычисления высоты
        /// </summary>
        /// <param name="level">Уровень</param>
        /// <returns>Высота</returns>
        private static float GetHeight(int level)
        {
            const int heightFactor = 3; //Константа зависит от размеров объекта

            // Level 0 is height 0 and level 3 is height 9; a negative level delta gives a negative
            // height.
            return level * heightFactor;
        }

        public float GetNewHeight(InteractiveItem item)
        {
            var level = GetNewLevel(item);
            return GetHeight(level);
        }

        public void SetLevel(InteractiveItem item, int level)
        {
            _heightItems[item].Level = level;
        }

        private void SetNewLevel(InteractiveItem item, int level)
        {
            _heightItems[item].NewLevel = level;
        }

        private int GetNewLevel(InteractiveItem item)
        {
            var heightItem = _heightItems[item];
            return heightItem.NewLevel;
        }

        private int MaxOverlapedItemsLevel(InteractiveItem item, IEnumerable<InteractiveItem> others, bool atBegin)
        {
            // Seeding with -1 puts an item that overlaps nothing on level 0 once the caller adds
            // 1. Overlapping the root part adds 0, which lifts the item to level 1 or above.
            var list = new List<int> { -1 };
            var overlapedItems = others
                .Where(other => other != item)
                .Where(other => IsItemsOverlap(item, other, atBegin))
                .Select(other => GetCalculatedLevel(other, atBegin));
            list.AddRange(overlapedItems);

            // Without a root part the 0 is always added, so every placed item gets at least level
            // 1.
            if (_rootPaperpart == null)
            {
                list.Add(0);
                Debug.LogWarning("HeightController: root paperpart was not set in level - suppose always overlap");
            }
            else if (IsItemOverlapWithGameObject(item, _rootPaperpart, atBegin))
            {
                list.Add(0);
            }

            return list.Max();
        }

        private void UpdateLevels(IList<InteractiveItem> items, bool atBegin, bool flipped, IEnumerable<InteractiveItem> ignored = null)
        {
            if (items.Count == 0)
            {
                return;
            }

            // Candidates are all interactive items not being placed, minus the ignored ones. Each
            // placed item is appended, so later items in the loop can stack on it.
            var others = _animController.InteractiveItems.Except(items).ToList();

            if (ignored != null)
            {
                others = others.Except(ignored).ToList();
            }

            // Sorting always reads committed Level, even when atBegin writes NewLevel.
            items = flipped ? SortItemsByLevelDesc(items) : SortItemsByLevel(items);

            foreach (var item in items)
            {
                // Example: if the highest overlapping item is at level 2, this item gets 3, and a
                // later item overlapping it gets 4.
                var newLevel = MaxOverlapedItemsLevel(item, others, atBegin) + 1;
                SetCalculatedLevel(item, newLevel, atBegin);
                others.Add(item);
            }
        }

        private int GetCalculatedLevel(InteractiveItem item, bool atBegin)
        {
            return atBegin ? GetNewLevel(item) : GetLevel(item);
        }

        private void SetCalculatedLevel(InteractiveItem item, int level, bool atBegin)
        {
            if (atBegin)
            {
                SetNewLevel(item, level);
            }
            else
            {
                SetLevel(item, level);
            }
        }

        private void PreventFall(bool atBegin)
        {
            // Parents are visited before children, so a parent's raised level is already set when
            // its children are checked.
            var items = SortedItemsByParent(_heightItems.Keys);
            foreach (var item in items)
            {
                var parent = item.ParentItem;
                // Only a child that no longer overlaps its parent and sits below it is raised to
                // the parent's level.
                if (parent == null || IsItemsOverlap(item, parent, atBegin))
                {
                    continue;
                }

                var level = GetCalculatedLevel(item, atBegin);
                var parentLevel = GetCalculatedLevel(parent, atBegin);
                if (level >= parentLevel)
                {
                    continue;
                }

                //падаящий объект. Проверим не заблокирован ли.
                var blockedItems = GetBlockedItems(new List<InteractiveItem> { item });
                // Blocking is judged on committed levels and current meshes, even when atBegin is
                // true.
                if (blockedItems.Count > 0)
                {
                    continue;
                }

                SetCalculatedLevel(item, parentLevel, atBegin);
            }
        }

        private void RemoveEmptyLevels(bool atBegin)
        {
            var levels = atBegin ? GetNewLevels() : GetLevels();
            // Level 0 is always counted as used, so it is never treated as a gap. Example: levels
            // 0, 1, 3, 5 give gaps 2 and 4; level 5 drops by 2 to 3 and level 3 drops by 1 to 2.
            levels.Add(0);
            var maxLevel = levels.Max();
            var emptyLevels = Enumerable.Range(0, maxLevel + 1).Except(levels).ToList();
            if (emptyLevels.Count == 0)
            {
                return;
            }

            var items = _heightItems.Keys;
            foreach (var item in items)
            {
                var level = GetCalculatedLevel(item, atBegin);
                var dec = emptyLevels.Count(emptyLevel => emptyLevel < level);
                if (dec == 0)
                {
                    continue;
                }
                SetCalculatedLevel(item, level - dec, atBegin);
            }
        }

        /// <summary>
        /// Depth-first: each item's ancestor chain is added before the item, and items already
        /// listed are skipped. Every parent therefore comes before its children, even ancestors
        /// that were not in the input.
        /// </summary>
        private static IEnumerable<InteractiveItem> SortedItemsByParent(IEnumerable<InteractiveItem> items)
        {
            Action<InteractiveItem, List<InteractiveItem>> addToCheck = null;
            addToCheck = (item, list) =>
            {
                if (list.Contains(item))
                {
                    return;
                }
                var parent = item.ParentItem;
                if (parent != null)
                {
                    addToCheck(parent, list);
                }

                list.Add(item);
            };

            var original = new List<InteractiveItem>();
            foreach (var item in items)
            {
                addToCheck(item, original);
            }

            return original;
        }

        private List<int> GetLevels()
        {
            return _heightItems.Values.Select(heightItem => heightItem.Level).Distinct().ToList();
        }

        private List<int> GetNewLevels()
        {
            return _heightItems.Values.Select(heightItem => heightItem.NewLevel).Distinct().ToList();
        }

        private List<InteractiveItem> SortItemsByLevelDesc(IEnumerable<InteractiveItem> items)
        {
            return items.OrderByDescending(item => GetLevel(item)).ToList();
        }

        private List<InteractiveItem> SortItemsByLevel(IEnumerable<InteractiveItem> items)
        {
            return items.OrderBy(item => GetLevel(item)).ToList();
        }

        private int GetMaxLevel()
        {
            return _heightItems.Values.Select(heightItem => heightItem.Level).Max();
        }

        public void UpdateHeights()
        {
            var items = SortedItemsByParent(_heightItems.Keys);
            foreach (var item in items)
            {
                UpdateItemHeight(item);
            }
        }

        /// <summary>
        /// Pushes the committed Level times three to the item; NewLevel plays no part.
        /// </summary>
        private void UpdateItemHeight(InteractiveItem item)
        {
            var height = GetHeight(item);
            item.SetHeight(height);
        }

        private bool IsItemsOverlap(InteractiveItem item1, InteractiveItem item2, bool atBegin)
        {
            // atBegin true uses the precomputed animation outline when one exists; false always
            // builds outlines from the current transform and meshes.
            var item1PolygonsList = atBegin ?  GetItemPolygons(item1) : Geometry.CreatePolygon(item1.transform, item1.GetMeshes());
           
            var item2PolygonsList = atBegin ? GetItemPolygons(item2) : Geometry.CreatePolygon(item2.transform, item2.GetMeshes());

            return Geometry.IsPolygonsOverlap(item1PolygonsList, item2PolygonsList);
        }

        private bool IsItemOverlapWithGameObject(InteractiveItem item, GameObject otherGameObject, bool atBegin)
        {
            var item1PolygonsList = atBegin ? GetItemPolygons(item) : Geometry.CreatePolygon(item.transform, item.GetMeshes());
  
            var meshFilter = otherGameObject.transform.GetComponent<MeshFilter>();
            // A root without a MeshFilter is logged and counted as overlapping, so items still
            // stack at level 1 or above.
            if (meshFilter == null)
            {
                Debug.LogError("No MeshFilter at root bone paperpart!");
                return true;
            }

            var otherMesh = meshFilter.mesh;
            var otherConvexHullList = Geometry.CreatePolygon(otherGameObject.transform, new List<Mesh>() { otherMesh });

            return Geometry.IsPolygonsOverlap(item1PolygonsList, otherConvexHullList);
        }

        private List<List<Vector2>> GetItemPolygons(InteractiveItem item)
        {
            if (AnimationPolygons == null)
            {
                return Geometry.CreatePolygon(item.transform, item.GetMeshes());
            }
            var itemName = item.name;
            // Matches the exact GameObject name against PaperpartName and takes the first hit.
            var polygonItem = AnimationPolygons.PolygonItems.Find(polyItem => polyItem.PaperpartName == itemName);

            return polygonItem == null ? Geometry.CreatePolygon(item.transform, item.GetMeshes()) : polygonItem.Poligons;
        }

        private void Start()
        {
            // Uses the dictionary filled by Init; listeners are notified with an empty dictionary
            // once the starting heights are applied.
            UpdateHeights();

            if (ChangeStateEvent != null)
                ChangeStateEvent(Assets.Scripts.Level.Objects.Event.HeightControllerSetStartHeight, new Dictionary<string, object>());
        }

        #endregion

        #region Debug

        private void OnGUI()
        {
            if (!__showDebug)
            {
                return;
            }

            GUI.color = Color.blue;
            
            //отсортируем для того, чтобы порядок объектов не менялся
            var i = 0;
            foreach (var pair in _heightItems.OrderBy(p => p.Key.name))
            {
                var item = pair.Key;
                var height = pair.Value;
                // Rows start a quarter of the way down the screen and step 30 pixels per item.
                var rect = new Rect(230f, Screen.height / 4 + 30 * i++, Screen.width - 60, 30);
                var text = string.Format("{0}: height={1} level={2} new={3}", item.name, (int)item.GetHeight(), height.Level, height.NewLevel);
                GUI.Label(rect, text);
            }

            // Each polygon is drawn as a closed loop at world y 30, joining the last vertex to the
            // first, and each line lasts 0.5 seconds.
            Action<List<List<Vector2>>, Color> drawAction = (polygon, color) =>
            {
                foreach (var poly in polygon)
                {
                    for (var j = 0; j < poly.Count; j++)
                    {
                        var current = poly[j];
                        var next = j != poly.Count - 1 ? poly[j + 1] : poly[0];

                        var p1 = new Vector3(current.x, 30, current.y);
                        var p2 = new Vector3(next.x, 30, next.y);
                        Debug.DrawLine(p1, p2, color, 0.5f);
                    }
                }
            };

            if (__debugPolygons1 != null)
                drawAction(__debugPolygons1, Color.red);

            if (__debugPolygons2 != null)
                drawAction(__debugPolygons2, Color.green);
        }

        private bool __showDebug;
        private List<List<Vector2>> __debugPolygons1;
        private List<List<Vector2>> __debugPolygons2;
        #endregion

        private AnimController _animController;
        private Dictionary<InteractiveItem, HeightItem> _heightItems;

        /// <summary>
        /// Items that get the sideways offset in SmoothRise; refilled by each PreRecalcLevels call.
        /// </summary>
        private readonly List<InteractiveItem> _animateItems = new List<InteractiveItem>();
        private GameObject _rootPaperpart;
        private AnimationType _animationType;
    }

    [Serializable]
    public class HeightItem
    {
        /// <summary>
        /// Committed level, used for sorting, blocking checks and applied heights.
        /// </summary>
        public int Level;
        /// <summary>
        /// Predicted level, written by passes with atBegin true.
        /// </summary>
        public int NewLevel;
        public float ResultHeight;//конечное значение высоты
        public Vector3 StartPosition;//стартовое значение позиции
        /// <summary>
        /// Unit direction in the parent's local space along which SmoothRise shifts the bone
        /// sideways.
        /// </summary>
        public Vector3 DisposX;
    }
}
