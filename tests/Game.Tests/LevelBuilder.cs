using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Level.Objects;
using Assets.Scripts.PreProcessing;
using Eon;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game.Tests
{
    /// <summary>
    /// Builds the smallest level a test needs, as the level scene and the level's prefabs would hold
    /// it: pages (a Bone with a Segment and its mesh) seen from above by the main camera, splines of
    /// waypoints on them, the level's AnimController prefab, the player prefab and the stored end
    /// polygons of each fold. Positions are given in the level's world (the game turns the level
    /// 180 degrees about Y when it places it; the builder undoes that for its input).
    /// </summary>
    public class LevelBuilder
    {
        public const int World = 1;
        public const int LevelNo = 6;
        public static readonly string Name = LocalConfig.Info.LevelNames[World - 1, LevelNo - 1];

        public readonly GameObject Root;
        public readonly Level Level;
        readonly AnimController _animController = NewPrefab("AnimController").AddComponent<AnimController>();
        readonly List<AnimationPolygons> _polygons = new List<AnimationPolygons>();
        readonly int _world;
        readonly int _levelNo;
        readonly string _name;
        readonly string _polygonsFile;

        public LevelBuilder() : this(World, LevelNo)
        {
        }

        /// <summary>The level of the world and number (from 1), for jobs that the game ties to a level's name.</summary>
        public LevelBuilder(int world, int levelNo)
        {
            _world = world;
            _levelNo = levelNo;
            _name = LocalConfig.Info.LevelNames[world - 1, levelNo - 1];
            _polygonsFile = Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "AnimationPolygons", "world" + world, _name + ".xml");
            Root = NewPrefab(_name);
            Root.AddComponent<Animator>();
            Level = Root.AddComponent<Level>();
            Level.LevelName = _name;
            Level.RootPaperpart = Child(Root, "Root");
            Level.RootPaperpart.AddComponent<Bone>();
            Level.LevelRender = Root.AddComponent<LevelRenderer>();
            Level.LevelRender.AddMeterialHolder(Holder(Root));
            Level.InteractiveItemList = new List<InteractiveItem>();
            Level.WaypointList = new List<Waypoint>();
            Level.StickyPointList = new List<StickyPoint>();
            Level.SpotList = new List<Spot>();
            Level.ConnectorList = new List<Connector>();
            Level.TeleportList = new List<Teleport>();
            Level.SplinesList = new List<Spline>();
            _animController.animations = new List<AnimationItem>();
        }

        /// <summary>A renderer with its day and night materials.</summary>
        static MaterialHolder Holder(GameObject go)
        {
            go.AddComponent<MeshRenderer>();
            var holder = go.AddComponent<MaterialHolder>();
            holder.materialDay = Resources.Load<Material>("Materials/Day");
            holder.materialNight = Resources.Load<Material>("Materials/Night");
            return holder;
        }

        static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
            return go;
        }

        /// <summary>The level's own coordinates of a world point (the level is turned 180 degrees).</summary>
        static Vector3 Local(Vector3 world)
        {
            return new Vector3(-world.x, world.y, -world.z);
        }

        /// <summary>A page: a bone under the root with a Segment whose flat mesh spans the world rectangle.</summary>
        public Segment Page(string name, Rect area, int startLevel = 0)
        {
            var bone = Child(Level.RootPaperpart, name + "_bone");
            bone.AddComponent<Bone>();
            var part = Child(bone, name);
            part.transform.localPosition = Local(new Vector3((area.xMin + area.xMax) / 2, 0, (area.yMin + area.yMax) / 2));
            part.layer = LayerMask.NameToLayer("TouchCollider");
            var segment = part.AddComponent<Segment>();
            segment.StartLevel = startLevel;
            part.AddComponent<InputListenerHolder>().listener = part.AddComponent<InputListener>();
            part.AddComponent<MeshCollider>().sharedMesh = Quad(area);
            Level.LevelRender.AddMeterialHolder(Holder(part));
            Level.InteractiveItemList.Add(segment);
            return segment;
        }

        /// <summary>
        /// A moving bookmark (type Moving): a bone at the first of the world positions it slides
        /// between, with a flat part of the given size, a level up.
        /// </summary>
        public Bookmark Bookmark(string name, BookmarkType type, Vector2 size, params Vector3[] positions)
        {
            var bone = Child(Level.RootPaperpart, name + "_bone");
            bone.AddComponent<Bone>();
            bone.transform.localPosition = Local(positions[0]);
            return NewBookmark(Child(bone, name), type, positions, Quad(new Rect(0, 0, size.x, size.y)));
        }

        /// <summary>
        /// A rotating bookmark: a bone at the world pivot looking along the first of its directions,
        /// with a flat tab of the given size reaching from the pivot that way. Its paper faces up
        /// (forward up), as the level's parts do.
        /// </summary>
        public Bookmark Bookmark(string name, Vector3 pivot, Vector2 size, params Vector3[] directions)
        {
            var bone = Child(Level.RootPaperpart, name + "_bone");
            bone.AddComponent<Bone>();
            bone.transform.localPosition = Local(pivot);
            // Facing up and looking along the direction (the level is turned 180 degrees), the
            // bone's right points back to the pivot.
            bone.transform.localRotation = Quaternion.Inverse(Quaternion.Euler(0, 180, 0)) * Quaternion.LookRotation(Vector3.up, Vector3.Cross(directions[0], Vector3.up));
            var part = Child(bone, name);
            part.transform.localPosition = new Vector3(-size.x / 2, 0, 0);
            part.transform.localRotation = Quaternion.identity;
            float w = size.x / 2, h = size.y / 2;
            var tab = new Mesh
            {
                name = "tab",
                vertices = new[] { new Vector3(-w, -h, 0), new Vector3(w, -h, 0), new Vector3(w, h, 0), new Vector3(-w, h, 0) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 }
            };
            return NewBookmark(part, BookmarkType.Rotating, directions, tab);
        }

        Bookmark NewBookmark(GameObject part, BookmarkType type, Vector3[] positions, Mesh mesh)
        {
            part.layer = LayerMask.NameToLayer("TouchCollider");
            var bookmark = part.AddComponent<Bookmark>();
            bookmark.type = type;
            bookmark.positions = positions;
            bookmark.StartLevel = 1;
            part.AddComponent<InputListenerHolder>().listener = part.AddComponent<InputListener>();
            part.AddComponent<MeshCollider>().sharedMesh = mesh;
            Level.LevelRender.AddMeterialHolder(Holder(part));
            Level.InteractiveItemList.Add(bookmark);
            return bookmark;
        }

        /// <summary>A flat mesh around the part's centre, spanning the world rectangle.</summary>
        static Mesh Quad(Rect area)
        {
            float w = area.width / 2, h = area.height / 2;
            return new Mesh
            {
                name = "quad",
                vertices = new[] { Local(new Vector3(-w, 0, -h)), Local(new Vector3(w, 0, -h)), Local(new Vector3(w, 0, h)), Local(new Vector3(-w, 0, h)) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 }
            };
        }

        /// <summary>A spline on the page's bone through waypoints at the world points (x, z), linked in order.</summary>
        public Spline Spline(string name, InteractiveItem page, params Vector2[] points)
        {
            var go = Child(page.transform.parent.gameObject, name);
            var spline = go.AddComponent<Spline>();
            spline.Waypoints = new List<Waypoint>();
            foreach (var point in points)
            {
                var wpGo = Child(go, name + "_" + spline.Waypoints.Count);
                wpGo.transform.localPosition = Local(new Vector3(point.x, 0, point.y));
                // A waypoint faces up from its paper (forward up); one facing down is under its page.
                wpGo.transform.localRotation = Quaternion.Euler(-90, 0, 0);
                var wp = wpGo.AddComponent<Waypoint>();
                if (spline.Waypoints.Count > 0)
                    Link(spline.Waypoints[spline.Waypoints.Count - 1], wp);
                spline.Waypoints.Add(wp);
                Level.WaypointList.Add(wp);
            }
            Level.SplinesList.Add(spline);
            return spline;
        }

        public static void Link(Waypoint first, Waypoint second)
        {
            first.nextWp = second;
            second.prevWp = first;
        }

        /// <summary>A door on the waypoint with a key on each key waypoint (passed by the player).</summary>
        public Door Door(Waypoint at, params Waypoint[] keys)
        {
            var door = Child(Root, "Door").AddComponent<Door>();
            door.DoorWaypoint = at;
            door.Keys = keys.Select(wp =>
            {
                var key = Child(Root, "Key_" + wp.name).AddComponent<Key>();
                key.KeyWaypoint = wp;
                return key;
            }).ToList();
            return door;
        }

        /// <summary>An ink mark on the waypoint (its day look and night look).</summary>
        public Ink Ink(Waypoint at)
        {
            var ink = Child(Root, "Ink_" + at.name).AddComponent<Ink>();
            ink.ControlWaypoint = at;
            return ink;
        }

        /// <summary>A sticky point on the waypoint (in every work group), facing as the waypoint does.</summary>
        public StickyPoint StickyPoint(Waypoint at)
        {
            at.OnStickyPoint = true;
            var stickyPoint = at.gameObject.AddComponent<StickyPoint>();
            stickyPoint.Waypoint = at;
            stickyPoint.WorkGroups = new List<int>();
            Level.StickyPointList.Add(stickyPoint);
            return stickyPoint;
        }

        /// <summary>A connector on the waypoint (in every work group): where a path may join another.</summary>
        public Connector Connector(Waypoint at)
        {
            var connector = at.gameObject.AddComponent<Connector>();
            connector.Waypoint = at;
            connector.WorkGroups = new List<int>();
            Level.ConnectorList.Add(connector);
            return connector;
        }

        /// <summary>A teleport between the first points of its two sides.</summary>
        public Teleport Teleport(Waypoint left, Waypoint right)
        {
            var teleport = Child(Root, "Teleport").AddComponent<Teleport>();
            teleport.PointsLeftSide = new List<Waypoint> { left };
            teleport.PointsRightSide = new List<Waypoint> { right };
            Level.TeleportList.Add(teleport);
            return teleport;
        }

        /// <summary>
        /// A fold of the page (its base item) found by a drag in the direction, with the polygons its
        /// parts end in (world rectangles), stored for both ends as the level's data holds them.
        /// </summary>
        public AnimationItem Fold(Segment page, MoveDirection direction, MoveOrientation orientation, Rect endArea, params InteractiveItem[] involved)
        {
            Func<InteractiveItem, NamedInteractiveItem> named = item => new NamedInteractiveItem { nameItem = item.name };
            var anim = new AnimationItem
            {
                direction = direction,
                orientation = orientation,
                _layers = new List<LayerPlayer> { new LayerPlayer { _indexLayer = _animController.animations.Count } },
                _baseItems = new List<NamedInteractiveItem> { named(page) },
                _secondBaseItems = new List<NamedInteractiveItem>(),
                _involvedItems = involved.Select(named).ToList(),
                _bookmarkItems = new List<NamedInteractiveItem>(),
                _needStateItem = new List<NeededInteractiveItem>(),
                _subNeedStateItem = new List<NamedInteractiveItem>(),
                _changedItem = new List<NamedInteractiveItem> { named(page) }
            };
            int index = _animController.animations.Count;
            _animController.animations.Add(anim);
            var startArea = PageArea(page);
            _polygons.Add(EndState(index, 1, page, startArea, startArea, endArea));
            _polygons.Add(EndState(index, 0, page, startArea, endArea, startArea));
            foreach (var item in involved)
                Stays(index, item);
            return anim;
        }

        /// <summary>A part that the fold moves along with its base (a second base item: a move fold).</summary>
        public void Carry(AnimationItem fold, InteractiveItem part)
        {
            fold._secondBaseItems.Add(new NamedInteractiveItem { nameItem = part.name });
            Stays(_animController.animations.IndexOf(fold), part);
        }

        /// <summary>The part's own area, stored for both ends of the fold (the stand-in leaves it in place).</summary>
        void Stays(int index, InteractiveItem part)
        {
            var area = PageArea(part);
            foreach (var polygons in _polygons.Where(p => p.AnimationIndex == index))
                polygons.PolygonItems.Add(EndState(index, polygons.EndProgress, part, area, area, area).PolygonItems[0]);
        }

        static Rect PageArea(InteractiveItem page)
        {
            var c = Local(page.transform.localPosition);
            var v = page.GetComponent<MeshCollider>().sharedMesh.vertices.Select(p => Local(p) + c).ToArray();
            return Rect.MinMaxRect(v.Min(p => p.x), v.Min(p => p.z), v.Max(p => p.x), v.Max(p => p.z));
        }

        static Vector2 Centre(Rect r)
        {
            return new Vector2((r.xMin + r.xMax) / 2, (r.yMin + r.yMax) / 2);
        }

        /// <summary>
        /// The stand-in's animator moves no paper, so the part's transform stays at the page's centre
        /// (where a stored start must match it); the final position is the centre it folds to.
        /// </summary>
        static AnimationPolygons EndState(int index, int end, InteractiveItem page, Rect at, Rect from, Rect to)
        {
            var polygons = new AnimationPolygons { AnimationIndex = index, EndProgress = end };
            polygons.PolygonItems.Add(new PolygonItem
            {
                PaperpartName = page.name,
                StartPosition = Centre(at),
                FinalPosition = Centre(at) + Centre(to) - Centre(from),
                Poligons = new List<List<Vector2>> { new List<Vector2> { new Vector2(to.xMin, to.yMin), new Vector2(to.xMax, to.yMin), new Vector2(to.xMax, to.yMax), new Vector2(to.xMin, to.yMax) } }
            });
            return polygons;
        }

        /// <summary>
        /// Registers the level, its AnimController and the player as prefabs, writes the level's fold
        /// polygons (unless the level is to be recorded), builds the level scene's objects and starts
        /// the level as the scene does.
        /// </summary>
        public void Start(Waypoint start, Waypoint finish, bool recorded = true)
        {
            Level.StartWaypoint = start;
            Level.FinishWaypoint = finish;
            Directory.CreateDirectory(Path.GetDirectoryName(_polygonsFile));
            if (recorded)
                using (var writer = new StreamWriter(_polygonsFile))
                    new XmlSerializer(typeof(List<AnimationPolygons>)).Serialize(writer, _polygons);
            Engine.RegisterPrefab("Levels/world" + _world + "/" + _name, Root);
            Engine.RegisterPrefab("AnimConrollers/AnimController_" + _name, _animController.gameObject);
            Engine.RegisterPrefab("Objects/Player", Player());
            var door = NewPrefab("Door");
            door.AddComponent<Animator>();
            Engine.RegisterPrefab("Objects/Door", door);
            // A teleport's mark: the spinning sign (child 0) and the particle disc (child 1).
            var mark = NewPrefab("Teleport");
            Child(mark, "Sign");
            Child(mark, "Disc").AddComponent<ParticleSystem>();
            Engine.RegisterPrefab("Objects/Teleport", mark);
            var ink = NewPrefab("Ink");
            Child(ink, "Day");
            Child(ink, "Night");
            Engine.RegisterPrefab("Objects/Ink", ink);
            foreach (var path in new[] { "Prefabs/Teleport/TeleportEffect", "Prefabs/Indicator", "Prefabs/IndicatorSpot", "Prefabs/DisableIndicator", "Prefabs/Finish/RainbowParticle", "Prefabs/Finish/FinishParticle", "Prefabs/ParticleForSpot/ParticleForSpot", "Objects/LevelStart", "Objects/LevelFinish" })
            {
                var particle = NewPrefab(path);
                particle.AddComponent<ParticleSystem>();
                Engine.RegisterPrefab(path, particle);
            }
            // The awards popup that the level scene preloads (its view is not this area's).
            Engine.RegisterPrefab("Prefabs/Popups/Awards", NewPrefab("Awards"));
            Scene();
            LocalConfig.WorldNo = _world;
            LocalConfig.LevelNo = _levelNo;
            new GameObject("GameManager").AddComponent<GameManager>();
            Engine.Step(2);
        }

        /// <summary>Starts the level from the first spline's first waypoint to the last spline's last.</summary>
        public void Start(Spline[] splines, bool recorded = true)
        {
            Start(splines[0].Waypoints[0], splines.Last().Waypoints.Last(), recorded);
        }

        /// <summary>The level written for a test is removed again.</summary>
        public void Remove()
        {
            File.Delete(_polygonsFile);
        }

        static GameObject Player()
        {
            var root = NewPrefab("Player");
            var player = root.AddComponent<Player>();
            player.BaseMaterial = Resources.Load<Material>("Materials/Any");
            player.InkMaterial = Resources.Load<Material>("Materials/Ink");
            player.RenderObject = root.AddComponent<MeshRenderer>();
            root.AddComponent<Animator>();
            var touch = Child(root, "TouchCollider");
            touch.layer = LayerMask.NameToLayer("TouchCollider");
            var capsule = touch.AddComponent<CapsuleCollider>();
            capsule.radius = 15f;
            capsule.height = 60f;
            var collector = touch.AddComponent<PlayerTouchCollector>();
            touch.AddComponent<InputListenerHolder>().listener = collector;
            var animator = Child(root, "Animator");
            animator.AddComponent<PlayerAnimator>().animator = root.GetComponent<Animator>();
            var flatten = root.AddComponent<FlattenController>();
            flatten.touchCollider = touch;
            var hubble = Child(root, "Hubble");
            hubble.AddComponent<Projector>().material = Resources.Load<Material>("Materials/Any");
            // The frames of the shadow under a page (none in the repository; the path is the prefab's).
            hubble.AddComponent<ProjectorAnimTexture>().texturesPath = "Textures/Underpage";
            hubble.AddComponent<HubbleController>();
            root.AddComponent<PlayerMoveController>();
            return root;
        }

        /// <summary>The level scene's own objects: camera above the table, input, screen, services.</summary>
        static void Scene()
        {
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 600, 0);
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            camera.AddComponent<Camera>();
            new GameObject("InputManager").AddComponent<InputManager>();
            new GameObject("ResourceContainer").AddComponent<ResourceContainer>().GameplayThemes = new[] { Resources.Load<AudioClip>("Music/Theme") };
            new GameObject("UnityEventGeneration").AddComponent<UnityEventGeneration>();
            new GameObject("TimeCounter").AddComponent<TimeCounter>();
            // A global service that the start sets up.
            new GameObject("Achievements").AddComponent<Achievements>().Setup();
            new GameObject("AutoGetDataController").AddComponent<AutoGetDataController>();
            var binding = new GameObject("BindingController").AddComponent<BindingController>();
            // The link drawn between joined paths: the binder, a particle at each end and the model
            // (scene fields; registered only so that they are held as assets, out of the world).
            var binder = NewPrefab("Binder");
            binder.AddComponent<Binder>();
            Engine.RegisterPrefab("Prefabs/Binder", binder);
            binding.BinderPrefab = binder;
            var particle = NewPrefab("BindParticle");
            particle.AddComponent<ParticleSystem>();
            Engine.RegisterPrefab("Prefabs/BindParticle", particle);
            binding.ParticlePrefab = particle;
            var model = NewPrefab("BindModel");
            Child(model, "Mesh").AddComponent<MeshRenderer>();
            Engine.RegisterPrefab("Prefabs/BindModel", model);
            binding.ModelBindPrefab = model;
            var table = new GameObject("InteractiveTable");
            table.AddComponent<MeshRenderer>();
            var interactiveTable = table.AddComponent<InteractiveTable>();
            interactiveTable.MaterialDay = Resources.Load<Material>("Materials/Day");
            interactiveTable.MaterialNight = Resources.Load<Material>("Materials/Night");
            var screen = new GameObject("GameScreen");
            screen.SetActive(false);
            var gameScreen = screen.AddComponent<GameScreen>();
            FillViews(gameScreen, screen.transform);
            gameScreen.hint1Button.gameObject.AddComponent<Animator>();
            gameScreen.hint2Button.gameObject.AddComponent<Animator>();
            screen.SetActive(true);
        }

        /// <summary>
        /// Every view field of a screen or popup (a button, another component or an object) gets an
        /// object of its own under root.
        /// </summary>
        public static void FillViews(Component owner, Transform root)
        {
            foreach (var field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.FieldType == typeof(Eon.Gui.Button))
                    field.SetValue(owner, Views.Button(root, field.Name));
                else if (typeof(Component).IsAssignableFrom(field.FieldType))
                    field.SetValue(owner, typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(field.FieldType).Invoke(Child(root.gameObject, field.Name), null));
                else if (field.FieldType == typeof(GameObject))
                    field.SetValue(owner, Child(root.gameObject, field.Name));
            }
        }

        /// <summary>The screen point where the main camera sees the world point.</summary>
        public static Vector2 Screen(Vector3 world)
        {
            var p = Camera.main.WorldToScreenPoint(world);
            return new Vector2(p.x, p.y);
        }

        /// <summary>A finger put down at the world point, dragged through the others in steps, and lifted.</summary>
        public static void Drag(Vector3 from, params Vector3[] through)
        {
            var last = Screen(from);
            Engine.AddTouch(new Touch { position = last, phase = TouchPhase.Began });
            Engine.Step();
            foreach (var point in through)
            {
                var target = Screen(point);
                for (int i = 1; i <= 10; i++)
                {
                    var next = new Vector2(last.x + (target.x - last.x) * i / 10f, last.y + (target.y - last.y) * i / 10f);
                    Engine.AddTouch(new Touch { position = next, deltaPosition = next - last, phase = TouchPhase.Moved });
                    Engine.Step();
                }
                last = target;
            }
            Engine.AddTouch(new Touch { position = last, phase = TouchPhase.Ended });
            Engine.Step();
        }

        public static void Tap(Vector3 at)
        {
            var p = Screen(at);
            Engine.AddTouch(new Touch { position = p, phase = TouchPhase.Began });
            Engine.Step();
            Engine.AddTouch(new Touch { position = p, phase = TouchPhase.Ended });
            Engine.Step();
        }
    }
}
