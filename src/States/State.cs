#region usings
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Blocks.States
{
    /// <summary>
    /// Summary description for State.
    /// </summary>
    public abstract class State
    {
        #region fields
        // flags
        private bool _active;
        private bool _visible;
        private bool _allowPostProcess;

        // for holding transitions to other states
        private List<StateTransition> _stateTransitions;

        // cache reference to StateManager for faster access
        private StateManager _stateManager = StateManager.Instance;

        /// <summary>
        /// Structure for holding changes to make to a state.
        /// </summary>
        private struct StateTransition
        {
            /// <summary>
            /// The state to transition
            /// </summary>
            public State State;

            /// <summary>
            /// How to transition the state
            /// </summary>
            public StateChange StateChange;

            /// <summary>
            /// Creates an instance of a StateTransition.
            /// </summary>
            /// <param name="state">The state to transition.</param>
            /// <param name="stateChange">How to transition the state.</param>
            public StateTransition(State state, StateChange stateChange)
            {
                State = state;
                StateChange = stateChange;
            }
        }
        #endregion

        /// <summary>
        /// Is this state currently active?
        /// </summary>
        public bool Active
        {
            get { return _active; }
        }

        /// <summary>
        /// Is this state currently visible?
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
        }

        /// <summary>
        /// Should post-processing be applied to this state?
        /// </summary>
        public bool AllowPostProcess
        {
            get { return _allowPostProcess; }
            set { _allowPostProcess = value; }
        }

        /// <summary>
        /// Creates an instance of a State.
        /// </summary>
        public State()
        {
            _active = false;
            _visible = false;
            _allowPostProcess = true;
            _stateTransitions = new List<StateTransition>();
        }

        /// <summary>
        /// Initializes the state.
        /// </summary>
        public virtual void Initialize()
        { }

        /// <summary>
        /// Update the state.
        /// </summary>
        /// <param name="gt">The current GameTime.</param>
        public virtual void Update(GameTime gt)
        { }

        /// <summary>
        /// Called just before the Draw() method for this state, postprocessing happens here.
        /// </summary>
        public virtual void PreDraw()
        { }

        /// <summary>
        /// Renders the contents of this state to the screen.
        /// </summary>
        public virtual void Draw()
        { }

        /// <summary>
        /// Renders the contents of this state to the screen.
        /// </summary>
        public virtual void Draw2D()
        { }

        /// <summary>
        /// Activates the state.
        /// </summary>
        public virtual void Activate()
        {
            _active = true;
        }

        /// <summary>
        /// Deactivates the state.
        /// </summary>
        public virtual void Deactivate()
        {
            _active = false;
        }

        /// <summary>
        /// Show the state.
        /// </summary>
        public virtual void Show()
        {
            _visible = true;
        }

        /// <summary>
        /// Hide the state.
        /// </summary>
        public virtual void Hide()
        {
            _visible = false;
        }

        /// <summary>
        /// Retrieves Assets (used for objects that need Assets initialized at runtime instead of load)
        /// </summary>
        public virtual void GetAssets()
        { }

        /// <summary>
        /// Adds a transition for a specific state.
        /// </summary>
        /// <param name="state">The state to transition.</param>
        /// <param name="stateChange">How to transition the state.</param>
        public void AddStateTransition(State state, StateChange stateChange)
        {
            // Transitions are only queued here; nothing changes until Transition() is called.
            _stateTransitions.Add(new StateTransition(state, stateChange));
        }

        /// <summary>
        /// Clears all transitions in the queue.
        /// </summary>
        public void ClearStateTransitions()
        {
            _stateTransitions.Clear();
        }

        /// <summary>
        /// Transitions all states in the transition queue.
        /// </summary>
        public void Transition()
        {
            foreach (StateTransition transition in _stateTransitions)
            { 
                // The checks are independent ifs, so each combined value (ACTIVATE_SHOW or
                // DEACTIVATE_HIDE) triggers both of its calls, always with the active flag changed
                // before the visible one.
                if (transition.StateChange == StateChange.ACTIVATE || transition.StateChange == StateChange.ACTIVATE_SHOW)
                    transition.State.Activate();
                if (transition.StateChange == StateChange.DEACTIVATE || transition.StateChange == StateChange.DEACTIVATE_HIDE)
                    transition.State.Deactivate();
                if (transition.StateChange == StateChange.SHOW || transition.StateChange == StateChange.ACTIVATE_SHOW)
                    transition.State.Show();
                if (transition.StateChange == StateChange.HIDE || transition.StateChange == StateChange.DEACTIVATE_HIDE)
                    transition.State.Hide();
            }

            // The queue is cleared after it is applied, so each queued transition runs once.
            ClearStateTransitions();
        }

        /// <summary>
        /// The fade helpers pass straight to the shared StateManager; with no argument they fade
        /// with white.
        /// </summary>
        public void FadeIn(Color color)
        {
            _stateManager.FadeIn(color);
        }

        public void FadeIn()
        {
            FadeIn(Color.White);
        }

        public void FadeOut(Color color)
        {
            _stateManager.FadeOut(color);
        }

        public void FadeOut()
        {
            FadeOut(Color.White);
        }

        public void AddFadeInCallback(TransitionCallback callback)
        {
            _stateManager.AddFadeInCallback(callback);
        }

        public void AddFadeOutCallback(TransitionCallback callback)
        {
            _stateManager.AddFadeOutCallback(callback);
        }

        public void CancelFadeCallbacks()
        {
            _stateManager.CancelFadeCallbacks();
        }
    }
}
