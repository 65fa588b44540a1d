using System.Collections.Generic;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Extensions;
using UnityEngine;
using UnityEngine.Assertions.Must;
using UnityEngine.UI;

using UnityEngine.Assertions;
using Object = UnityEngine.Object;

namespace ZALRAZO.Unity.UI
{
	/// <summary>
	/// Grid layout class that places children in the order given by the rectChildrenOrder list.
	/// </summary>
	[AddComponentMenu("Layout/Sorted Grid Layout Group", 152)]
	public class SortedGridLayoutGroup : LayoutGroup
	{
		public event EmptyEvent OnLayoutChange;
		
		[SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
		/// <summary>
		/// Which corner should the first cell be placed in?
		/// </summary>
		public Corner startCorner { get { return m_StartCorner; } set { SetProperty(ref m_StartCorner, value); } }

		[SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
		/// <summary>
		/// Which axis should cells be placed along first
		/// </summary>
		public Axis startAxis { get { return m_StartAxis; } set { SetProperty(ref m_StartAxis, value); } }

		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		/// <summary>
		/// The size to use for each cell in the grid.
		/// </summary>
		public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }

		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		/// <summary>
		/// The spacing to use between layout elements in the grid on both axises.
		/// </summary>
		public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		/// <summary>
		/// Which constraint to use for the GridLayoutGroup.
		/// </summary>
		public Constraint constraint { get { return m_Constraint; } set { SetProperty(ref m_Constraint, value); } }

		[SerializeField] protected int m_ConstraintCount = 2;
		/// <summary>
		/// How many cells there should be along the constrained axis.
		/// </summary>
		public int constraintCount { get { return m_ConstraintCount; } set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); } }
		
		/// <summary>
		/// Placement order. Active children missing from the list are appended during layout.
		/// Entries now parented elsewhere are removed. Null or inactive entries take no cell.
		/// </summary>
		public List<RectTransform> rectChildrenOrder = new List<RectTransform>();

		protected SortedGridLayoutGroup() {}

		protected virtual void OnValidate() { OnValidateInternal(); SetDirty(); }

		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private void OnValidateInternal()
        {
			constraintCount = constraintCount;
        }

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();

			int minColumns;
			int preferredColumns;
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				minColumns = preferredColumns = m_ConstraintCount;
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				// The -0.001f stops float error from rounding an exact multiple up. For example, 6
				// children in 3 rows gives 2 columns, not 3.
				minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
			}
			else
			{
				minColumns = 1;
				// Flexible mode prefers a roughly square grid. For example, 10 children gives
				// ceil(sqrt(10)) = 4 columns.
				preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
			}

			// Width = padding + n × (cell + spacing) − spacing, because the last cell has no
			// trailing gap. For example, 3 columns of 100 with spacing 10 and no padding need 320.
			SetLayoutInputForAxis(
				padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x,
				padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x,
				-1, 0);
		}

		public override void CalculateLayoutInputVertical()
		{
			int minRows;
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				minRows = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				minRows = m_ConstraintCount;
			}
			else
			{
				float width = rectTransform.rect.size.x;
				// Counts how many cells fit in the current width. Adding one spacing accounts for
				// the missing trailing gap, and 0.001f tolerates an exact fit. For example, width
				// 320, cell 100 and spacing 10 give (320 + 10) / 110 = 3.
				int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				minRows = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
			}

			float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
			SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
		}

		public override void SetLayoutHorizontal()
		{
			// Sizes only. Positions are set in the vertical pass.
			SetCellsAlongAxis(0);
		}

		public override void SetLayoutVertical()
		{
			SetCellsAlongAxis(1);
		}

		private void SetCellsAlongAxis(int axis)
        {
			// Normally a Layout Controller should only set horizontal values when invoked for the horizontal axis
			// and only vertical values when invoked for the vertical axis.
			// However, in this case we set both the horizontal and vertical position when invoked for the vertical axis.
			// Since we only set the horizontal position and not the size, it shouldn't affect children's layout,
			// and thus shouldn't break the rule that all horizontal layout must be calculated before all vertical layout.

			if (axis == 0)
			{
				// Only set the sizes when invoked for horizontal axis, not the positions.
				for (int i = 0; i < rectChildren.Count; i++)
				{
					var rect = rectChildren[i];

					m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta);

					// Anchors every cell at the top-left corner so that SetChildAlongAxis offsets
					// are measured from that corner.
					rect.anchorMin = Vector2.up;
					rect.anchorMax = Vector2.up;
					rect.sizeDelta = cellSize;
				}
				// Raised after the horizontal pass, before any cell has been positioned.
				OnLayoutChange?.Invoke();
				return;
			}

			float width = rectTransform.rect.size.x;
			float height = rectTransform.rect.size.y;

			int cellCountX = 1;
			int cellCountY = 1;
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				cellCountX = m_ConstraintCount;
				cellCountY = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX - 0.001f);
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				cellCountY = m_ConstraintCount;
				cellCountX = Mathf.CeilToInt(rectChildren.Count / (float)cellCountY - 0.001f);
			}
			else
			{
				// A zero or negative step would divide by zero or never fill a line, so the count
				// along that axis is treated as unlimited.
				if (cellSize.x + spacing.x <= 0)
					cellCountX = int.MaxValue;
				else
					cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

				if (cellSize.y + spacing.y <= 0)
					cellCountY = int.MaxValue;
				else
					cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
			}

			// Corner values run UpperLeft, UpperRight, LowerLeft, LowerRight. So %2 gives 1 for a
			// right corner, and /2 gives 1 for a lower corner.
			int cornerX = (int)startCorner % 2;
			int cornerY = (int)startCorner / 2;

			int cellsPerMainAxis, actualCellCountX, actualCellCountY;
			if (startAxis == Axis.Horizontal)
			{
				cellsPerMainAxis = cellCountX;
				// Clamped to what the children actually occupy, so alignment uses the filled size.
				// For example, 3 children in a width that fits 5 gives 3 columns.
				actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
				actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
			}
			else
			{
				cellsPerMainAxis = cellCountY;
				actualCellCountY = Mathf.Clamp(cellCountY, 1, rectChildren.Count);
				actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
			}

			Vector2 requiredSpace = new Vector2(
				actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
				actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y
			);
			Vector2 startOffset = new Vector2(
				GetStartOffset(0, requiredSpace.x),
				GetStartOffset(1, requiredSpace.y)
			);

			// Drops entries that have been moved under another parent.
			for (int i = rectChildrenOrder.Count - 1; i >= 0; i--)
			{
				if (rectChildren.IndexOf(rectChildrenOrder[i]) < 0 && rectChildrenOrder[i] != null)
				{
					if (rectChildrenOrder[i] && rectChildrenOrder[i].parent != rectTransform)
						rectChildrenOrder.RemoveAt(i);
				}
			}
			// Appends new children at the end, so existing order is kept.
			for (int i = 0; i < rectChildren.Count; i++)
			{
				if (rectChildrenOrder.IndexOf(rectChildren[i]) < 0)
				{
					rectChildrenOrder.Add(rectChildren[i]);
				}
			}

			int positionOffset = -1;
			// positionOffset counts only placed entries, so skipped entries leave no gaps.
			for (int i = 0; i < rectChildrenOrder.Count; i++)
			{
				if (rectChildrenOrder[i] && rectChildrenOrder[i].gameObject.activeInHierarchy)
				{
					positionOffset++;
					int positionX, positionY;
					if (startAxis == Axis.Horizontal)
					{
						// For example, with 3 cells per row, offset 4 lands at x = 1, y = 1.
						positionX = positionOffset % cellsPerMainAxis;
						positionY = positionOffset / cellsPerMainAxis;
					}
					else
					{
						positionX = positionOffset / cellsPerMainAxis;
						positionY = positionOffset % cellsPerMainAxis;
					}

					// Mirrors the index so that filling starts from the chosen right or lower
					// corner.
					if (cornerX == 1)
						positionX = actualCellCountX - 1 - positionX;
					if (cornerY == 1)
						positionY = actualCellCountY - 1 - positionY;

					SetChildAlongAxis(rectChildrenOrder[i], 0, startOffset.x + (cellSize[0] + spacing[0]) * positionX, cellSize[0]);
					SetChildAlongAxis(rectChildrenOrder[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * positionY, cellSize[1]);
				}
			}
		}
	}
}
