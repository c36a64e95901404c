/*
 * Holds the frontend's profile, busy state and error queue, and raises PropertyChanged with the
 * property's name when the profile or the state is set. It also keeps one combined delegate per
 * EventKeys value, so handlers can be added and removed by key and fetched by whoever invokes
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zeus.UI
{
    /// <summary>
    /// The frontend's shared state: the player's profile, what the frontend is busy with and the errors to show.
    /// Screens listen to PropertyChanged ("UserProfile", "CurrentState", "ErrorList") and reach the UIManager's
    /// navigation through the handlers it registers under EventKeys.
    /// </summary>
    public class UIState : INotifyPropertyChanged
    {
        public enum EventKeys
        {
            UpdateBackendData,
            UpdateNavbar,
            NavigateToScreen,
            NavigateBack,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Dictionary<EventKeys, Delegate> handlers = new Dictionary<EventKeys, Delegate>();
        private readonly Queue<string> errorList = new Queue<string>();
        private Profile userProfile;
        private State currentState;

        public Profile UserProfile
        {
            get { return userProfile; }
            set
            {
                userProfile = value;
                // Unlike CurrentState, this notifies on every assignment, even of the same
                // profile.
                NotifyPropertyChanged("UserProfile");
            }
        }

        public State CurrentState
        {
            get { return currentState; }
            set
            {
                if (currentState == value)
                {
                    return;
                }
                currentState = value;
                NotifyPropertyChanged("CurrentState");
            }
        }

        /// <summary>
        /// Callers enqueue on the returned queue itself, and that raises no event here.
        /// </summary>
        public Queue<string> ErrorList
        {
            get { return errorList; }
        }

        public string FetchError()
        {
            // Dequeues the oldest error first; an empty queue gives an empty string, not null.
            return errorList.Count > 0 ? errorList.Dequeue() : string.Empty;
        }

        public void AddHandler(EventKeys key, Delegate handler)
        {
            Delegate existing;
            handlers.TryGetValue(key, out existing);
            // Combine with a null existing value gives the handler alone. Adding the same handler
            // twice makes it run twice, and mixing delegate types under one key makes Combine
            // throw.
            handlers[key] = Delegate.Combine(existing, handler);
        }

        public void RemoveHandler(EventKeys key, Delegate handler)
        {
            Delegate existing;
            if (handlers.TryGetValue(key, out existing))
            {
                // Remove takes out only the last occurrence; once none remain the key is dropped,
                // so FetchHandler then gives null.
                Delegate remaining = Delegate.Remove(existing, handler);
                if (remaining == null)
                {
                    handlers.Remove(key);
                }
                else
                {
                    handlers[key] = remaining;
                }
            }
        }

        /// <summary>
        /// Callers cast the result to the registered type, such as Action&lt;string&gt; for
        /// UpdateNavbar.
        /// </summary>
        public Delegate FetchHandler(EventKeys key)
        {
            Delegate handler;
            return handlers.TryGetValue(key, out handler) ? handler : null;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
