/*
 * Represents a selection as a list of integers plus a side list of Guids. When a number carries a
 * Guid, it is followed by a non-positive entry whose negated value indexes the Guid list. Paths
 * are built from a slash-separated string, a SelectionItem, or two lists. They support prefix
 * tests, in-place subsequence replacement and equality checks.
 */
using System;
using System.Collections.Generic;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Resolving
{
    public class SelectionPath
    {
        #region Fields

        private List<Guid> _guids;
        private List<int> _path = new List<int>();

        #endregion

        #region Constructors

        public SelectionPath(string selectionPath)
        {
            FillLists(selectionPath);
        }

        public SelectionPath(SelectionItem selectionItem)
        {
            // The path is copied into this instance's own list.
            _path.AddRange(selectionItem.Path);
            _guids = selectionItem.Guids;

        }

        public SelectionPath(List<int> path, List<Guid> guids)
        {
            _path.AddRange(path);
            _guids = guids;
        }

        #endregion

        #region Public properties
        public List<int> Path
        {
            get { return _path; }
            set { _path = value; }
        }
        public List<Guid> Guids
        {
            get { return _guids; }
            set { _guids = value; }
        }
        #endregion

        #region Public Methods

        public bool StartsWith(int[] value)
        {
            // Returns true when value is a prefix of the path, and an empty array matches every
            // path.
            if (_path.Count < value.Length) return false;
            
            for (int i = 0; i < value.Length;i++ )
            {
                if (_path[i] != value[i]) 
                    return false;
            }
            return true;
        }

        public bool StartsWith(int[] value, Guid[] guids)
        {
            if (_path.Count < value.Length) return false;

            for (int i = 0; i < value.Length; i++)
            {
                if (_path[i] != value[i])
                    return false;

                // A non-positive entry is read as a Guid index, so entry 0 compares _guids[0] with
                // guids[0] and -1 compares index 1. The path and value entries are equal at this
                // point, so both lists use the same index. Literal zeros in the path also go
                // through this check.
                if(_path[i] <= 0 && _guids[-_path[i]] != guids[-value[i]])
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Replaces the first contiguous occurrence of val1 with val2, changing this instance and
        /// returning it, while Guids are left as they are. For example, [1,2,3,2,3] with val1 [2,3]
        /// and val2 [9] becomes [1,9,2,3]. val1 must be non-empty because val1[0] is read.
        /// </summary>
        public SelectionPath Replace(int[] val1, int[] val2)
        {
            int startingIndex = -1;
            for(int index = 0; index < _path.Count ; index++)
            {
                // The bound check keeps the inner comparison inside the path.
                if(_path[index]==val1[0] && index + val1.Length -1 < _path.Count)
                {
                    startingIndex = index;
                    for (int j = 0; j < val1.Length; j++)
                    {
                        if(_path[index + j]!= val1[j])
                        {
                            startingIndex = -1;
                            break;
                        }
                    }
                }
                if (startingIndex > -1)
                    break;
            }

            if(startingIndex > -1)
            {
                _path.RemoveRange(startingIndex, val1.Length);
                _path.InsertRange(startingIndex,val2);
            }

            return this;
        }
        #endregion

        #region Private Methods && Accsesors
        /// <summary>
        /// Parses a string such as "3/7;G/2" into path [3,7,0,2] with guids [G], and "1;A/4;B" into
        /// [1,0,4,-1] with guids [A,B].
        /// </summary>
        private void FillLists(string selectionPath)
        {
            _path = new List<int>();
            _guids = new List<Guid>();

            // Null or empty input leaves both lists empty.
            if (selectionPath == null || selectionPath.Equals(""))
                return;

            foreach (string val in selectionPath.Split('/'))
            {
                if (val.Contains(";"))
                {
                    string[] tmp = val.Split(';');
                    // -_guids.Count is read before the Add, so it is the negated index the new
                    // Guid is about to occupy.
                    _path.AddRange(new int[] { int.Parse(tmp[0]), -_guids.Count });
                    _guids.Add(new Guid(tmp[1]));
                }
                else
                {
                    _path.Add(int.Parse(val));
                }
            }
        }

        #endregion
        #region Public Methods
        public bool Contains(Guid guid)
        {
            return _guids.Contains(guid);
        }

        /// <summary>
        /// Both lists are compared element by element and in order. The lengths are checked first
        /// so the loops stay in range.
        /// </summary>
        public bool IsEqual(SelectionPath value)
        {
            if (value._path.Count != _path.Count)
                return false;

            if (value._guids.Count != _guids.Count)
                return false;

            for (int index = 0; index < _guids.Count; index++)
            {
                if (_guids[index] != value._guids[index])
                    return false;
            }

            for (int index = 0; index < _path.Count; index++)
            {
                if (_path[index] != value._path[index])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Defers entirely to SelectionItem.Equals and does not use the instance overload's
        /// comparison. A null sourceItem throws NullReferenceException.
        /// </summary>
        public static bool IsEqual(SelectionItem sourceItem, SelectionItem targetItem)
        {
            return sourceItem.Equals(targetItem);
        }
        #endregion

    }
}
