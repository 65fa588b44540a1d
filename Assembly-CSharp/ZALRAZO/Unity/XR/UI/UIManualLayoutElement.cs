using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI.Interfaces;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR.UI
{
	/// <summary>
	/// Layout element for use with <see cref="UIManualLayout"/>.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	[DisallowMultipleComponent]
	public class UIManualLayoutElement: UIBehaviour, IUIManualLayoutElement
	{
		[SerializeField] private bool _ignoreLayout = false;
		[SerializeField] private bool _useCustomPivot = false;
		[SerializeField] private Vector2 _flexibleSize = Vector2.zero;
		[SerializeField] private Vector2 _fixedSize = Vector2.zero;
		[SerializeField] private Vector2 _customPivot = new Vector2(0.0f, 1.0f);

		private RectTransform _rectTransform = null;

		private bool _attemptToAssignSelfLayoutDone = false;
		[System.NonSerialized] private IUIManualLayout _selfLayout = null;

		private bool _attemptToAssignParentLayoutDone = false;
		[System.NonSerialized] private IUIManualLayout _parentLayout = null;

		private bool _attemptToAssignSelfCanvasDone = false;
		[System.NonSerialized] private Canvas _selfCanvas = null;

		private bool _attemptToAssignSelfCanvasGroupDone = false;
		[System.NonSerialized] private CanvasGroup _selfCanvasGroup = null;

		[SerializeField] private bool _copyFlexibleSizeToFixedSize = false;

		public bool active { get { return enabled; } set { enabled = value; } }
		Transform IGameObject.transform => transform;
		GameObject IGameObject.gameObject => gameObject;
		bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }
		public bool ignoreLayout { get { return _ignoreLayout; } set { _ignoreLayout = value; } }
		public Vector2 flexibleSize { get { return _flexibleSize; } set { _flexibleSize = value; } }
		public Vector2 fixedSize { get { return _fixedSize; } set { _fixedSize = value; } }
		public bool useCustomPivot { get { return _useCustomPivot; } set { _useCustomPivot = value; } }
		public Vector2 customPivot { get { return _customPivot; } set { _customPivot = value; } }
		public RectTransform rectTransform
		{
			get
			{
				AssignCachedComponents( );
				return _rectTransform;
			}
		}

		public IUIManualLayout selfLayout
		{
			get
			{
				// Each lookup runs only once until ForceResetCachedValues clears the flags, so a
				// component added later is not found before that.
				if ( IGameObjectHelper.IsDestroyed( _selfLayout ) && !_attemptToAssignSelfLayoutDone )
				{
					_attemptToAssignSelfLayoutDone = true;
					_selfLayout = GetComponent<IUIManualLayout>();
				}
				return _selfLayout;
			}
		}

		public IUIManualLayout parentLayout
		{
			get
			{
				if ( IGameObjectHelper.IsDestroyed( _parentLayout ) && !_attemptToAssignParentLayoutDone )
				{
					_attemptToAssignParentLayoutDone = true;
					_parentLayout = transform.parent.GetComponent<IUIManualLayout>();
				}
				else if ( !IGameObjectHelper.IsDestroyed( _parentLayout ) && _parentLayout.transform != transform.parent )
				{
					_parentLayout = transform.parent.GetComponent<IUIManualLayout>();
				}
				return _parentLayout;
			}
		}

		public Canvas selfCanvas
		{
			get
			{
				if(_selfCanvas == null && !_attemptToAssignSelfCanvasDone)
				{
					_attemptToAssignSelfCanvasDone = true;
					_selfCanvas = GetComponent<Canvas>();
				}
				return _selfCanvas;
			}
		}

		public CanvasGroup selfCanvasGroup
		{
			get
			{
				if(_selfCanvasGroup == null && !_attemptToAssignSelfCanvasGroupDone)
				{
					_attemptToAssignSelfCanvasGroupDone = true;
					_selfCanvasGroup = GetComponent<CanvasGroup>();
				}
				return _selfCanvasGroup;
			}
		}

		public void AssignCachedComponents()
		{
			// Anchors and pivot are forced only on the first caching; a later change to the custom
			// pivot needs ForceResetCachedValues to take effect.
			if (_rectTransform == null)
			{
				_rectTransform = transform as RectTransform;
				if(!ignoreLayout)
				{
					if (_useCustomPivot)
					{
						_rectTransform.pivot = _customPivot;
						_rectTransform.anchorMin = _customPivot;
						_rectTransform.anchorMax = _customPivot;
					}
					else
					{
						_rectTransform.pivot = new Vector2(0.0f, 1.0f);
						_rectTransform.anchorMin = new Vector2(0.0f, 1.0f);
						_rectTransform.anchorMax = new Vector2(0.0f, 1.0f);
					}
				}
			}
		}

		/// <summary>
		/// Force the current caching done when assigning the rect transform.
		/// </summary>
		public void ForceResetCachedValues()
		{
			// The canvas and canvas group caches are not cleared here, only their flags; because
			// those getters check for null first, a cached component stays in use.
			_rectTransform = null;

			_parentLayout = null;
			_selfLayout = null;

			_attemptToAssignSelfLayoutDone = false;
			_attemptToAssignParentLayoutDone = false;
			_attemptToAssignSelfCanvasDone = false;
			_attemptToAssignSelfCanvasGroupDone = false;
		}

		/// <summary>
		/// Computes the size and position of the Layout Element. It can be fixed by children too.
		/// </summary>
		/// <param name="layoutType"> The type of Layout the parent has. </param>
		/// <param name="parentSize"> The size of the parent container. </param>
		/// <param name="positionOffset"> The position offset when concatenating child elements. </param>
		/// <param name="margins"> The parent's margin. </param>
		/// <param name="layoutIndex"> the index of the children on the parent </param>
		/// <returns> A Vector2 representing the size of the Layout Element.</returns>
		public Vector2 Rebuild(LayoutType layoutType, Vector2 parentSize, Vector2 positionOffset, Vector4 margins, Vector2 totalFlexibleSize, int layoutIndex)
		{
			AssignCachedComponents();
			Vector2 pivot = this.rectTransform.pivot;
			// With a right or bottom pivot the element grows the other way, so the running offset
			// is mirrored; a centre pivot (0.5) keeps the offset as is.
			if(Mathf.Approximately( pivot.x, 1.0f ))
			{
				positionOffset.x *= -1.0f;
			}
			if ( Mathf.Approximately( pivot.y, 0.0f ) )
			{
				positionOffset.y *= -1.0f;
			}

			// Usable area inside the parent: margins hold left, right, top, bottom in x, y, z, w.
			// Example: width 400 with margins 10 and 20 leaves 370.
			float width = parentSize.x - (margins.x + margins.y);
			float height = parentSize.y - (margins.z + margins.w);

			// Starts from the fixed size; a zero or negative axis means "not fixed" and is filled
			// from the flexible share below, except in grids where the parent's cell size always
			// wins.
			Vector2 elmtSize = _fixedSize;
			if(layoutType == LayoutType.grid)
			{
				// Clearing the flag lets the parentLayout getter look the parent up again if it
				// was gone on an earlier call, so a grid element always reads a live cellSize.
				_attemptToAssignParentLayoutDone = false;
				elmtSize = this.parentLayout.cellSize;
			}
			else
			{
				// Find the percentatge of the parent's size that this child element should be, based on the total flexible child size.
				Vector2 flexibleMultiplier = flexibleSize;
				// A zero total would divide by zero, so the raw flexible value is kept as the
				// multiplier in that case.
				if (totalFlexibleSize.x > 0)
				{
					flexibleMultiplier.x /= totalFlexibleSize.x;
				}
				if (totalFlexibleSize.y > 0)
				{
					flexibleMultiplier.y /= totalFlexibleSize.y;
				}

				// Element size will be the same as parent's scaled to the flexible size (based on percentatge of total flexible size) if it's not already fixed size.
				if (elmtSize.x <= 0)
					elmtSize.x = layoutType == LayoutType.vertical && flexibleMultiplier.x >= 0 ? width : width * flexibleMultiplier.x;
				if (elmtSize.y <= 0)
					elmtSize.y = layoutType == LayoutType.horizontal && flexibleMultiplier.y >= 0 ? height : height * flexibleMultiplier.y;

				if(_copyFlexibleSizeToFixedSize)
				{
					if (_fixedSize.x > 0 || _fixedSize.y > 0)
					{
						if (_flexibleSize.x > 0 || _flexibleSize.y > 0)
						{
							// Each fixed axis takes the other axis's computed size. When both axes
							// are fixed, x is first set to y and y then to that same value, so
							// both end up equal.
							if (_fixedSize.x > 0)
								elmtSize.x = elmtSize.y;

							if (_fixedSize.y > 0)
								elmtSize.y = elmtSize.x;
						}
					}
				}
			}

			this.rectTransform.sizeDelta = elmtSize;

			if (layoutType == LayoutType.horizontal)
			{
				// Horizontal layout is more readable with a margin from the top, instead of bottom in those cases, so negates the bottom margin and use only the top one.
				if (Mathf.Approximately( pivot.y, 0.0f ))
				{
					margins.z = -margins.w;
				}
				this.rectTransform.anchoredPosition = new Vector2(positionOffset.x, -margins.z);
			}
			else if (layoutType == LayoutType.vertical)
			{
				// Vertical layout is more readable with a margin from the left, instead of right in those cases, so negates the right margin and use only the left one.
				if (Mathf.Approximately( pivot.x, 1.0f ))
				{
					margins.x = -margins.y;
				}
				this.rectTransform.anchoredPosition = new Vector2(margins.x, -positionOffset.y);
			}
			else
			{
				// Columns that fit inside the parent's width less margins, before spacing is
				// counted. Example: (400 - 20) / 100 gives 3.
				int horizontalCells = Mathf.Max(1, (int)((this.parentLayout.rectTransform.sizeDelta.x - (margins.x + margins.y)) / this.parentLayout.cellSize.x));

				// Check if grid cell exceed theire own parent. If yes, subtract the column amount by 1 until they fit.
				while (horizontalCells > 1 )
				{
					// Adds spacing between columns; while the total overflows the parent one column
					// is dropped. Example: 20 + 2*10 + 300 = 340 fits in 400, so 3 columns stay.
					float testContentSize = margins.x + margins.y + ((horizontalCells - 1) * this.parentLayout.gridSpacing.x) + (this.parentLayout.cellSize.x * horizontalCells);
					if (this.parentLayout.rectTransform.sizeDelta.x >= testContentSize)
					{
						break;
					}
					horizontalCells--;
				}

				// Row-major placement: with 3 columns, index 7 falls in row 2, column 1. At least
				// one column is always used.
				int row = (int)((float)layoutIndex / horizontalCells);
				int column = layoutIndex - (row * horizontalCells);

				// Element position
				// With a bottom pivot the rows grow upward from the bottom margin.
				float ySign = -1.0f;
				if (Mathf.Approximately( pivot.y, 0.0f ))
				{
					margins.z = margins.w;
					ySign = 1.0f;
				}
				float xPos = (column == 0) ? 0 : column * this.parentLayout.gridSpacing.x;
				float yPos = (row == 0) ? 0 : row * this.parentLayout.gridSpacing.y;
				this.rectTransform.anchoredPosition = new Vector2(margins.x + column * this.parentLayout.cellSize.x + xPos,
				                                                  ySign * (row * this.parentLayout.cellSize.y + yPos + margins.z));
			}

			// Nested layouts are rebuilt after this element's size is set, so children see the new
			// size.
			if (selfLayout != null)
			{
				this._selfLayout.Rebuild();
			}

			return this.rectTransform.sizeDelta;
		}
	}
}
