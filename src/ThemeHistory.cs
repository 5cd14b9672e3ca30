/*
 * Keeps a browser-style back/forward list of theme navigation actions and a small cache of
 * rendered pages keyed by each action's generated Key. New actions cut off any forward entries,
 * and Back and Forward move a cursor that Current reads. The cache evicts entries in the order
 * they were first added, once it holds more than ten. ThemeHistoryAction builds its Key from its
 * current property values, so two actions with the same values share one cache entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition; 
using System.Text;
using WELNEVEL.Framework.Rawe.Core;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// This class will build and maintain a history of themes
    /// current theme is indicated by the _currentIndex field which always updates
    /// to the index of the list<ThemeHistoryAction>
    /// </summary>
    [Export]
    public class ThemeHistory
    {
        private const int CACHE_SIZE = 10;
        
        #region private properties

        private List<ThemeHistoryAction> _themeHistoryActionList;
        private Dictionary<string, string> _themeCache;
        private Queue<string> _queue;

        /// <summary>
        /// -1 means the history is empty; otherwise this is the position of the current action in
        /// the list.
        /// </summary>
        int _currentIndex = -1;

        #endregion

        #region sepecial logic helper
        /// <summary>
        /// Both moves need at least two entries: forward needs an entry after the cursor, and back
        /// needs the cursor past 0.
        /// </summary>
        public bool CanForward { get { return _themeHistoryActionList != null && _themeHistoryActionList.Count > 1 && _currentIndex < (_themeHistoryActionList.Count - 1); } }
        public bool CanBack { get { return _themeHistoryActionList != null && _themeHistoryActionList.Count > 1 && _currentIndex > 0; } }
        public bool CanRefresh { get { return _themeHistoryActionList != null && _themeHistoryActionList.Count > 0; } }
        #endregion

        #region public methods
        public ThemeHistory()
        {
            Init();
        }

        private void Init()
        {
            _currentIndex = -1;
            _themeHistoryActionList = new List<ThemeHistoryAction>();
            _themeCache = new Dictionary<string, string>();
            _queue = new Queue<string>();
        }


        public void AddPageToCache(ThemeHistoryAction action, string page)
        {
            // A key joins the eviction queue only on first insertion, so replacing a page keeps
            // its original place in the queue.
            if (!_themeCache.ContainsKey(action.Key))
                _queue.Enqueue(action.Key);
            _themeCache[action.Key] = page;
            // Example: when an eleventh distinct key is stored, the oldest queued key is dequeued
            // and its page removed, which brings the count back to ten.
            if (_themeCache.Count > CACHE_SIZE)
            {
                var deqValue = _queue.Dequeue();
                if (!_queue.Contains(deqValue) && _themeCache.ContainsKey(deqValue))
                {
                    //purge cache
                    _themeCache.Remove(deqValue);
                }
            }
        }

        public string GetPageFromCache(ThemeHistoryAction action)
        {
            string retVal;
            // An unknown key gives null, which callers can treat as a cache miss.
            if (!_themeCache.TryGetValue(action.Key, out retVal)) retVal = null;
            return retVal;
        }

        public void AddThemeHistoryItem(ThemeHistoryAction action)
        {
            // Example: the list is [A,B,C] and two Backs left the index at 0. Adding D removes
            // 3-1-0 = 2 entries, giving [A,D] with the index at 1.
            if (_currentIndex < _themeHistoryActionList.Count - 1)
            {
                //edge case. when back actions are used you need to remove all "forward" actions
                _themeHistoryActionList.RemoveRange(_currentIndex + 1, (_themeHistoryActionList.Count - 1 - _currentIndex));
            }

            _themeHistoryActionList.Add(action);
            _currentIndex += 1;
        }

        /// <summary>
        /// user hit back button increment. if new index position 
        /// is less than 0 just return current.
        /// </summary>
        /// <returns></returns>
        public ThemeHistoryAction Back()
        {
            // When moving back is not possible, the current action is returned unchanged, which is
            // null for an empty history.
            if (CanBack)
            {
                if (_currentIndex < 1)
                {
                    return null;
                }
                else
                {
                    // Pre-decrement moves the cursor first and then returns the entry it now
                    // points to.
                    return _themeHistoryActionList[--_currentIndex];
                }
            }
            return Current();
        }

        /// <summary>
        /// gets current theme
        /// </summary>
        /// <returns></returns>
        public ThemeHistoryAction Current()
        {
            ThemeHistoryAction retAction = null;
            if (_currentIndex >= 0)
            {
                retAction = _themeHistoryActionList[_currentIndex];
            }
            return retAction;
        }

        /// <summary>
        /// user hit forward button. incremnet unless index is over max? if so 
        /// return current
        /// </summary>
        /// <returns></returns>
        public ThemeHistoryAction Forward()
        {
            if (CanForward)
            {
                if (_currentIndex >= _themeHistoryActionList.Count)
                {
                    return null;
                }
                else
                {
                    // Pre-increment moves the cursor first and then returns the newly current
                    // entry; when forward is not allowed, Current is returned instead.
                    return _themeHistoryActionList[++_currentIndex];
                }
            }
            return Current();
        }
        #endregion
        public override string ToString()
        {
            StringBuilder xReturn = new StringBuilder("current:" + _currentIndex);
            int i = 0;
            foreach (var element in _themeHistoryActionList)
            {
                xReturn.Append("[ i = " + i).Append(element.ToString()).Append("],");
                i++;
            }
            return xReturn.ToString();
        }

        internal void Clear()
        {
            // Replaces the list, cache and queue with new empty ones and resets the index to -1.
            Init();
        }
    }




    /// <summary>
    /// This is a helper class for ThemeHistory.  you should treat this as immutable
    /// </summary>
    public class ThemeHistoryAction
    {
        private const string delimiter = ".";
        string _key;
        public enum ActionType { Document, Reg, MapDetail }
        public ThemeHistoryAction.ActionType Type { get; set; }
        public string Document { get; set; }
        public string Theme { get; set; }
        public string MapKey { get; set; }

        public int RegId { get; set; }
        public ThemeType ThemeType { get; set; }

    

        /// <summary>
        /// the key is a generated value based on state so ensure this is always acurate
        /// </summary>
        public string Key
        {
            // The key is rebuilt on every read, so it always matches the current property values.
            // Its form is Type.Theme.part.ThemeType, where part is Document, RegId or MapKey
            // depending on Type. Example: a Reg action for theme "abc" with RegId 42 gives
            // "Reg.abc.42." followed by the ThemeType name.
            get
            {
                //ensure key is generated correctly
                StringBuilder sbKey = new StringBuilder(Type.ToString()).Append(delimiter).Append(Theme).Append(delimiter);
                switch (Type)
                {
                    case ActionType.Document:
                        sbKey.Append(Document);
                        break;
                    case ActionType.Reg:
                        sbKey.Append(RegId);
                        break;
                    case ActionType.MapDetail:
                        sbKey.Append(MapKey);
                        break;
                    default:
                        // Only reachable if Type holds a value that is not one of the three enum
                        // members.
                        throw new Exception("Error duruing key generation");
                }
                sbKey.Append(delimiter).Append(ThemeType);
                _key = sbKey.ToString();
                return _key;
            }
        }

        /// <summary>
        /// use key as string output
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Key;
        }
    }
}
