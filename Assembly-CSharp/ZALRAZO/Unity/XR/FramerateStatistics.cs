/*
 * Turns per-frame timings into display strings: elapsed seconds, smoothed frame time in
 * milliseconds and a color-coded average FPS. Update is called every frame with the current time
 * and the frame delta. It feeds a smoothed delta into two sample lists and, once updateTime has
 * passed since the last refresh mark, averages and clears them.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALRAZO.Unity.XR
{
  public class FramerateStatistics
  {
    private const string __WHITE = "#FFFFFF";
    private const string __LIME = "#00FF00";
    private const string __YELLOW = "#FFFF00";
    private const string __ORANGE = "#FF8000";
    private const string __RED = "#FF0000";

    private readonly List<float> _fps = new List<float>();
    private readonly List<float> _msec = new List<float>();

    private float _totalDeltaTime;
    private float _statTime;

    public string framerateAsColoredText { get; private set; }
    public string renderingTimeAsText { get; private set; }
    public string elapsedTimeAsText { get; private set; }

    public float updateTime = 0.5f;

    public void Update(StatisticView viewType, float currentTime, float deltaTime, float totalTime)
    {
      // update elapsed time
      if (viewType == StatisticView.All || viewType == StatisticView.ElapsedTimeOnly)
      {
        elapsedTimeAsText = $"{totalTime:0.0}s";
      }

      if (deltaTime > 0f)
      {
        // Exponential smoothing with weight 0.1: from 0.02 with a new delta of 0.03 the value
        // becomes 0.021, which is 21 ms and about 47.6 FPS.
        _totalDeltaTime += (deltaTime - _totalDeltaTime) * 0.1f;

        _msec.Add(_totalDeltaTime * 1000f);
        _fps.Add(1f / _totalDeltaTime);

        if (currentTime - _statTime >= updateTime)
        {
          _statTime = currentTime + updateTime;

          // update framerate
          if (viewType == StatisticView.All || viewType == StatisticView.HideRenderingTime)
          {
            var avg = _fps.Average();

            // Thresholds: 30 or more is lime, above 20 yellow, above 10 orange, otherwise red, so
            // an average of exactly 20 shows orange.
            string color;
            if (avg >= 30.0f)
            {
              color = __LIME;
            }
            else if (avg > 20.0f)
            {
              color = __YELLOW;
            }
            else if (avg > 10.0f)
            {
              color = __ORANGE;
            }
            else
            {
              color = __RED;
            }

            framerateAsColoredText = $"<color={color}>{avg:0.} FPS</color>";
          }

          // update rendering time
          if (viewType == StatisticView.All || viewType == StatisticView.HideFramerate)
          {
            renderingTimeAsText = $"{_msec.Average():0.0}ms";
          }

          // The lists are cleared even for view types that skip both texts, so each period starts
          // with fresh samples.
          _fps.Clear();
          _msec.Clear();
        }
      }
    }
  }
}
