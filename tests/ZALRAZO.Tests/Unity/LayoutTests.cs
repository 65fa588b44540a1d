using System;
using System.Linq;
using UnityEngine;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	[Collection("PlayerLoop")]
	public class LayoutTests : IDisposable
	{
		public LayoutTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		[Fact]
		public void SortedGridPlacesChildrenInItsOrderAndFitterTakesItsHeight()
		{
			GameObject grid = new GameObject("grid", typeof(RectTransform));
			RectTransform gridRect = (RectTransform)grid.transform;
			gridRect.sizeDelta = new Vector2(320, 0);
			RectTransform[] cells = "abcde".Select(c =>
			{
				var cell = (RectTransform)new GameObject(c.ToString(), typeof(RectTransform)).transform;
				cell.SetParent(gridRect, false);
				return cell;
			}).ToArray();
			SortedGridLayoutGroup layout = grid.AddComponent<SortedGridLayoutGroup>();
			layout.cellSize = new Vector2(100, 50);
			layout.spacing = new Vector2(10, 10);
			layout.rectChildrenOrder.AddRange(new[] { cells[2], cells[0] });
			ManualContentSizeFitter fitter = grid.AddComponent<ManualContentSizeFitter>();
			fitter.verticalFit = ManualContentSizeFitter.FitMode.PreferredSize;
			int changes = 0;
			layout.OnLayoutChange += () => changes++;

			layout.CalculateLayoutInputHorizontal();
			fitter.SetLayoutHorizontal();
			layout.SetLayoutHorizontal();
			layout.CalculateLayoutInputVertical();
			fitter.SetLayoutVertical();
			layout.SetLayoutVertical();

			Assert.Equal(1, changes);
			Assert.Equal(new Vector2(320, 110), gridRect.sizeDelta);
			Assert.Equal(new[] { "c", "a", "b", "d", "e" }, layout.rectChildrenOrder.Select(r => r.name));
			Assert.Equal(new Vector2(50, -25), cells[2].anchoredPosition);
			Assert.Equal(new Vector2(160, -25), cells[0].anchoredPosition);
			Assert.Equal(new Vector2(270, -25), cells[1].anchoredPosition);
			Assert.Equal(new Vector2(160, -85), cells[4].anchoredPosition);
			Assert.Equal(new Vector2(100, 50), cells[3].sizeDelta);
		}

		[Fact]
		public void ManualGridDropsColumnsUntilTheyFitAndStacksBottomPivotRowsUpward()
		{
			RectTransform[] Grid(bool bottomPivot)
			{
				GameObject grid = new GameObject("grid", typeof(RectTransform));
				((RectTransform)grid.transform).sizeDelta = new Vector2(300, 200);
				UIManualLayout layout = grid.AddComponent<UIManualLayout>();
				layout.layoutType = LayoutType.grid;
				layout.cellSize = new Vector2(100, 50);
				layout.gridSpacing = new Vector2(110, 10);
				RectTransform[] cells = Enumerable.Range(0, 3).Select(i =>
				{
					GameObject cell = new GameObject(i.ToString(), typeof(RectTransform));
					cell.transform.SetParent(grid.transform, false);
					UIManualLayoutElement element = cell.AddComponent<UIManualLayoutElement>();
					element.useCustomPivot = bottomPivot;
					element.customPivot = new Vector2(0, 0);
					return (RectTransform)cell.transform;
				}).ToArray();
				layout.Rebuild();
				return cells;
			}

			// 3 × 100 + 2 × 110 and 2 × 100 + 110 both overflow 300, so one column is left.
			Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, -60), new Vector2(0, -120) }, Grid(false).Select(r => r.anchoredPosition));
			Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, 60), new Vector2(0, 120) }, Grid(true).Select(r => r.anchoredPosition));
		}

		static UIStretchToParent StretchInRow(float topMargin)
		{
			GameObject row = new GameObject("row", typeof(RectTransform));
			((RectTransform)row.transform).sizeDelta = new Vector2(300, 100);
			row.AddComponent<UIManualLayout>().layoutType = LayoutType.horizontal;
			GameObject cell = new GameObject("cell", typeof(RectTransform));
			cell.transform.SetParent(row.transform, false);
			cell.AddComponent<UIManualLayoutElement>();
			UIStretchToParent stretch = cell.AddComponent<UIStretchToParent>();
			stretch.topMargin = topMargin;
			stretch.Stretch();
			return stretch;
		}

		[Fact]
		public void StretchInAHorizontalLayoutPlacesTheTopMarginDownward()
		{
			Assert.Equal(-10f, StretchInRow(10).rectTransform.anchoredPosition.y);
		}

		[Fact]
		public void StretchUnderAPlainParentAfterAMoveSkipsTheSize()
		{
			UIStretchToParent stretch = StretchInRow(10);
			stretch.transform.SetParent(new GameObject("plain").transform, false);
			PlayerLoop.RunFrame();

			stretch.Stretch();

			Assert.Equal(new Vector2(300, 90), stretch.rectTransform.sizeDelta);
		}

		[Fact]
		public void DoScaleBeforeAnyCacheMakesTheTween()
		{
			foreach (string cache in new[] { "_cachedLayouts", "_cachedUIStretches" })
				typeof(UIStretchToParent).GetField(cache, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			GameObject panel = new GameObject("panel", typeof(RectTransform));

			Assert.NotNull(UIStretchToParent.DoScale(panel.transform, Vector3.one * 2, 0.1f));
		}
	}
}
