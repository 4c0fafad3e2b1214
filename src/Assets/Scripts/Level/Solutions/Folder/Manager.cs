/*
 * Builds a graph of level states, each holding every animation's integer progress plus every
 * item's height level, and of the animation plays that move between them. It saves and loads the
 * graph per world and level, and finds the shortest sequence of plays between two states by
 * breadth-first search. GetCurrentState and GetAnimationPlay look up matching entries by value and
 * add new ones when none exist, and AddTransition links them without duplicates. Transitions
 * compare their states and plays by reference, so every transition must point at objects held in
 * the graph, which Load restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Level.Solutions.Folder
{
    [Serializable]
    public class State
    {
        public List<int> Progresses;
        public List<int> Levels;

        /// <summary>
        /// Both lists must match element by element in order. A state with the same values in
        /// another order is a different state.
        /// </summary>
        public bool Equal(IEnumerable<int> progresses, IEnumerable<int> levels)
        {
            return Progresses.SequenceEqual(progresses) && Levels.SequenceEqual(levels);
        }

    }

    [Serializable]
    public class AnimationPlay
    {
        // A scene object can't be written as XML: the file keeps the animation's index, and Load
        // finds the animation again.
        [XmlIgnore]
        public AnimationItem Animation;
        public int AnimationIndex;
        public int EndProgress;

        public bool Equal(AnimationItem animation, int endProgress)
        {
            // The animation is compared by reference, and AnimationIndex is not compared.
            return Animation == animation && EndProgress == endProgress;
        }
    }

    [Serializable]
    public class Transition
    {
        public State From;
        public State To;
        public AnimationPlay Play;

        public bool Equal(State @from, State to, AnimationPlay play)
        {
            // Compares by reference only, so only State and AnimationPlay instances taken from the
            // graph will match.
            return From == @from && To == to && Play == play;
        }
    }

    [Serializable]
    public class Graph
    {
        public List<State> States = new List<State>();
        public List<AnimationPlay> AnimationPlays = new List<AnimationPlay>();
        public List<Transition> Transitions = new List<Transition>();
    }
    
    public class Manager
    {
        private Graph _graph = new Graph();
        private readonly HeightController _heightController;
        private readonly AnimController _animController;
        private readonly List<InteractiveItem> _items;
        
        public Manager(HeightController heightController, AnimController animController, List<InteractiveItem> items)
        {
            _heightController = heightController;
            _animController = animController;
            _items = items;
        }
        
        public void Save()
        {
            var world = LocalConfig.WorldNo;
            var level = LocalConfig.LevelNo;
            ResourceManager.SaveFolderGraph(world, level, _graph);
        }

        public void Load()
        {
            var world = LocalConfig.WorldNo;
            var level = LocalConfig.LevelNo;
            // A failed load starts an empty graph, as a new level's is.
            _graph = ResourceManager.LoadFolderGraph(world, level);

            if (_graph == null)
            {
                Debug.LogWarning("FolderSolution: error loading graph!");
                _graph = new Graph();
                return;
            }
            // XML keeps no shared references, so each transition is pointed at the graph's own
            // states and plays again.
            _graph.AnimationPlays.ForEach(play => play.Animation = _animController.GetAnimation(play.AnimationIndex));
            foreach (var transition in _graph.Transitions)
            {
                transition.From = GetState(transition.From.Progresses, transition.From.Levels);
                transition.To = GetState(transition.To.Progresses, transition.To.Levels);
                transition.Play = GetPlay(_animController.GetAnimation(transition.Play.AnimationIndex), transition.Play.EndProgress);
            }
        }

        public State GetCurrentState()
        {
            var animations = _animController.animations;
            // The cast truncates, so a progress of 0.9 is stored as 0.
            var progresses = animations.Select(animation => (int)animation.Progress).ToList();
            var levels = _items.Select(item => _heightController.GetLevel(item)).ToList();
            var state = GetState(progresses, levels);
            if (state != null) return state;
            state = new State() { Progresses = progresses, Levels = levels };
            AddState(state);
            return state;
        }

        public AnimationPlay GetAnimationPlay(AnimationItem animation)
        {
            var play = GetPlay(animation, (int)animation.Progress);
            if (play != null) return play;
            // The index is stored so that Load can find the animation again.
            play = new AnimationPlay() { Animation = animation, AnimationIndex = _animController.GetAnimationIndex(animation), EndProgress = (int)animation.Progress };
            AddPlay(play);
            return play;
        }

        public void AddTransition(State from, State to, AnimationPlay play)
        {
            // Duplicate transitions are ignored.
            if (TransitionExists(from, to, play)) return;
            var transition = new Transition() {From = from, To = to, Play = play};
            AddTransition(transition);
        }

        /// <summary>
        /// Returns the plays in order from from to to. It returns an empty list when from equals
        /// to, and null when to can't be reached.
        /// </summary>
        public List<AnimationPlay> GetAnimationPath(State from, State to)
        {
            var visited = new List<State>();
            var previousTransition = new Dictionary<State, Transition>();
            var queue = new Queue<State>(new [] { from });
            while (queue.Count > 0)
            {
                var state = queue.Dequeue();
                visited.Add(state);
                if (state == to)
                {
                    var currentState = to;
                    var path = new List<AnimationPlay>();
                    // Walks back through the recorded transitions from the target, so the plays
                    // come out last-first and are then reversed.
                    while (currentState != from)
                    {
                        var transition = previousTransition[currentState];
                        path.Add(transition.Play);
                        currentState = transition.From;
                    }
                    path.Reverse();
                    return path;
                }
                // visited is filled only on dequeue, so a state already queued is skipped too: it
                // keeps the first transition found for it, on a path with the fewest moves.
                var transitions = from transition in GetStateTransitions(state) where !visited.Contains(transition.To) && !previousTransition.ContainsKey(transition.To) select transition;
                foreach (var transition in transitions)
                {
                    previousTransition[transition.To] = transition;
                    queue.Enqueue(transition.To);
                }
            }
            Debug.LogError("FolderSolution->GetAnimationPath(): path not found!");
            return null;
        }

        private void AddState(State state)
        {
            _graph.States.Add(state);
        }

        private void AddPlay(AnimationPlay play)
        {
            _graph.AnimationPlays.Add(play);
        }

        private void AddTransition(Transition transition)
        {
            _graph.Transitions.Add(transition);
        }

        private State GetState(IEnumerable<int> progresses, IEnumerable<int> levels)
        {
            // When several states match, the first one added is returned.
            return _graph.States.Find(findState => findState.Equal(progresses, levels));
        }

        private AnimationPlay GetPlay(AnimationItem animation, int endProgress)
        {
            return _graph.AnimationPlays.Find(findPlay => findPlay.Equal(animation, endProgress));
        }

        private bool TransitionExists(State from, State to, AnimationPlay play)
        {
            return _graph.Transitions.Exists(findTransition => findTransition.Equal(from, to, play));
        }

        private IEnumerable<Transition> GetStateTransitions(State state)
        {
            return _graph.Transitions.FindAll(transition => transition.From == state);
        }
    }
}
