/*
 * Lays out the active children of this transform between two marker children named "[" and "]",
 * which are created on demand and kept as the first and last siblings. Arrange moves every child
 * to the markers' midpoint, optionally sorts by name, and pins the first and last to the markers.
 * It then passes the list to Distribute.Position and caches the reported min, max and spacing for
 * the read-only properties.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.Unity
{
	public class DistributeTransform : MonoBehaviour
	{
		#region Compare
		/// <summary>
		/// Culture-sensitive name order; for example, "Item10" sorts before "Item2".
		/// </summary>
		public class CompareTransformByName : IComparer<Transform>
		{
			public int Compare(Transform a, Transform b)
			{
				return string.Compare(a.name, b.name);
			}
		}
        #endregion

        #region Limit
        public bool sortByName;

        private Transform _limitLeft;
        private Transform _limitRight;

        /// <summary>
        /// Every read finds or creates the marker and moves it to first sibling, so reading it also
        /// reorders children.
        /// </summary>
        private Transform limitLeft
        {
            get
            {
                if (_limitLeft == null)
                {
                    _limitLeft = CreateLimit("[");
                }
                _limitLeft.SetAsFirstSibling();

                return _limitLeft;
            }
        }

        /// <summary>
        /// Likewise, every read moves this marker to last sibling.
        /// </summary>
        private Transform limitRight
        {
            get
            {
                if (_limitRight == null)
                {
                    _limitRight = CreateLimit("]");
                }
                _limitRight.SetAsLastSibling();

                return _limitRight;
            }
        }

        /// <summary>
        /// An existing direct child with this name is reused rather than duplicated. A new marker
        /// starts at the parent's origin, so both new markers share one spot until moved.
        /// </summary>
        private Transform CreateLimit(string name)
        {
            Transform transform = this.transform.Find(name);

            if (transform == null)
            {
                var go = new GameObject(name);
                transform = go.transform;
                transform.parent = this.transform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }

            return transform;
        }
        #endregion

        public void Arrange()
		{            
            var childList = new List<Transform>();

            // Reading the properties ensures both markers exist and sit at the ends of the sibling
            // order before the loop skips them.
            _limitLeft = limitLeft;
            _limitRight = limitRight;

            // Markers at x -2 and 4 put every child at x 1 before distribution.
            Vector3 centeredPosition = (_limitRight.transform.localPosition + _limitLeft.transform.localPosition) / 2.0f;

            for (var i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);

                // Inactive children are neither moved nor distributed.
                if (child.gameObject.activeSelf && child != _limitLeft && child != _limitRight)
                {
                    child.localPosition = centeredPosition;
                    child.localRotation = Quaternion.identity;

                    childList.Add(child);
                }
            }

            // With no active child nothing is distributed, and the cached min, max and spacing
            // keep their previous values.
            if (childList.Count > 0)
            {
                if (sortByName)
                {
                    childList.Sort(new CompareTransformByName());
                }

                Transform first = childList.First();
                Transform last = childList.Last();

                if (first)
                {
                    first.transform.localPosition = _limitLeft.transform.localPosition;
                }
                else
                {
                    childList.Insert(0, limitLeft);
                }

                // With a single child, last equals first, so that child stays on the left marker
                // and the right marker is appended as the list's end.
                if (last && last != first)
                {
                    last.transform.localPosition = _limitRight.transform.localPosition;
                }
                else
                {
                    childList.Add(limitRight);
                }

                Transform[] array = childList.ToArray();

                Distribute.Result result = Distribute.Position(array[0], array, Distribute.SortAxis.None, Vector3.one);

                _minMarkPosition = result.min;
                _maxMarkPosition = result.max;
                _distanceBetween = result.distanceBetween;
            }
        }

        #region Properties
		/// <summary>
		/// Zero until Arrange distributes at least one child.
		/// </summary>
		private Vector3 _minMarkPosition;
		public Vector3 minMarkPosition
        {
			get
            {
				return _minMarkPosition;
            }
        }

        private Vector3 _maxMarkPosition;
        public Vector3 maxMarkPosition
        {
            get
            {
                return _maxMarkPosition;
            }
        }

        private Vector3 _distanceBetween;
        public Vector3 distanceBetween
        {
            get
            {
                return _distanceBetween;
            }
        }
        #endregion
    }
}
