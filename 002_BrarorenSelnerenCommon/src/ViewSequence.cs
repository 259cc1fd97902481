/*
 * Tracks a position in a fixed, ordered list of view names, copied into an array at construction,
 * so the caller can step backwards and forwards. CurrentView, PreviousView and NextView return
 * null instead of throwing at the ends or on an empty list. IsFirstView and IsLastView return
 * false for an empty list. JumpToPrevious and JumpToNext move one step only while a neighbour
 * exists, and report whether they moved.
 */
using System.Collections.Generic;
using System.Linq;

namespace Braroren.Selneren.Common
{
    public class ViewSequence
    {
        private readonly string[] _views;
        private int _currentIndex;

        public ViewSequence(IEnumerable<string> views, int startIndex)
        {
            _views = views.ToArray();
            // startIndex is not validated; CurrentView returns null whenever the index lies
            // outside the array.
            _currentIndex = startIndex;
        }

        public ViewSequence(IEnumerable<string> views) : this(views, 0)
        {
        }

        public IEnumerable<string> Views => _views;

        public string CurrentView
        {
            get
            {
                if (_views == null || _views.Length == 0)
                {
                    return null;
                }

                if (_currentIndex < 0 || _currentIndex > _views.Length - 1)
                {
                    return null;
                }

                return _views[_currentIndex];
            }
        }

        public string PreviousView
        {
            get
            {
                if (_views == null || _views.Length == 0)
                {
                    return null;
                }

                if (_currentIndex <= 0)
                {
                    return null;
                }

                return _views[_currentIndex - 1];
            }
        }

        public string NextView
        {
            get
            {
                if (_views == null || _views.Length == 0)
                {
                    return null;
                }

                if (_currentIndex >= _views.Length - 1)
                {
                    return null;
                }

                return _views[_currentIndex + 1];
            }
        }

        public bool IsFirstView
        {
            get
            {
                if (_views == null || _views.Length == 0)
                {
                    return false;
                }

                // Any index of 0 or below counts as the first view.
                return _currentIndex <= 0;
            }
        }

        public bool IsLastView
        {
            get
            {
                if (_views == null || _views.Length == 0)
                {
                    return false;
                }

                return _currentIndex >= _views.Length - 1;
            }
        }

        /// <summary>
        /// At index 0 this returns false and nothing moves. With three views at index 2, it moves
        /// to 1.
        /// </summary>
        public bool JumpToPrevious()
        {
            if (_currentIndex > 0)
            {
                _currentIndex--;
                return true;
            }
            return false;
        }

        public bool JumpToNext()
        {
            // With an empty list the bound is -1, so the index never moves; at the last view the
            // method returns false.
            if (_currentIndex < _views.Length - 1)
            {
                _currentIndex++;
                return true;
            }
            return false;
        }
    }
}
