/*
 * Records a sequence of frames of type T keyed by tick and plays them back by tick. Saving stores
 * a frame only when it differs from the last stored one. keyFraming maps every saved tick to an
 * index in frameData, so repeated frames share one stored entry. Loading fetches the frame for a
 * tick and the frame for tick+1, or the same frame again at the end or after a gap, and keeps a
 * caller-given ratio. Only frameData and keyFraming lack NonSerialized. The logging helpers exist
 * only in builds that define DEBUG_REPLAY.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
public class ReplayData<T> : IReplayData where T : new() 
{
    #region PROPERTIES, VARIABLES
    [NonSerialized]
    protected long _tick;
    [NonSerialized]
    protected float _ratio;

    public long tick { get { return _tick; } }

    public float ratio { get { return this._ratio; } set { this._ratio = value; } }


    [NonSerialized]
    private T _fd1;
    [NonSerialized]
    private T _fd2;

    public T fd1
    {
        get { return this._fd1; }
    }
    public T fd2
    {
        get { return this._fd2; }
    }


    protected IReplayable replayable;

    [NonSerialized]
    private T _previousfd1;

    [NonSerialized]
    private bool _lastFrameLoaded;
    [NonSerialized]
    private bool _lastFrameSaved;

    #endregion

    /// <summary>
    /// Holds only frames that differ from the one stored just before them. Several ticks can point
    /// to the same index.
    /// </summary>
    public List<T> frameData = new List<T>();

    /// <summary>
    /// Key is Frame index value is frameData index.
    /// </summary>
    public SortedList<long, int> keyFraming = new SortedList<long, int>();

    public ReplayData()
    {
        replayable = null;
    }

    public ReplayData(IReplayable replayable)
    {
        this.replayable = replayable;
    }

    /// <summary>
    /// Validate Current Replay data contains value.
    /// </summary>
    public bool ValidateContent(long tick, long subtick)
    {
        bool val = false;
        if (keyFraming.ContainsKey(tick))
        {
            val = true;
        }
        return val;
    }

    public void Get(long tick, out T fd1, out T fd2)
    {
        // The indexer throws KeyNotFoundException for an unsaved tick, which is why LoadFrame
        // checks ValidateContent first.
        int valueIndex = keyFraming[tick];
        fd1 = frameData[valueIndex];

        // Compares the tick against the last recorded key, so ticks need not start at 0 or be
        // contiguous.
        if (tick >= keyFraming.Keys[keyFraming.Count - 1])
        {
            fd2 = fd1;
        }
        else
        {
            // A gap after this tick leaves fd2 equal to fd1. With keys {10, 11, 13}, Get(11) finds
            // no key 12 and returns the same frame twice. Get(13) takes the branch above because
            // 13 is the last key.
            try
            {
                valueIndex = keyFraming[tick+1];
                fd2 = frameData[valueIndex];
            }
            catch (Exception)
            {
                fd2 = fd1;
            }
        }
    }


    public T previousfd1
    {
        get { return this._previousfd1; }
    }

    public bool lastFrameLoaded
    {
        get { return this._lastFrameLoaded; }
    }

    public bool LoadFrame(long tick, long subtick, float ratio = 0.0f)
    {
        // Reset first so a failed load returns false. On failure fd1, fd2, tick and ratio keep the
        // values from the last successful load.
        _lastFrameLoaded = false;
        if(ValidateContent(tick, subtick))
        {
            Get(tick, out this._fd1, out this._fd2);


            // After every successful load previousfd1 compares Equal to fd1. When the new frame is
            // Equal, the earlier instance is kept instead of the new one.
            if (!this._fd1.Equals(_previousfd1))
            {
                _previousfd1 = this._fd1;
            }
            _lastFrameLoaded = true;

            this._tick = tick;
            this._ratio = ratio;
        }

        return _lastFrameLoaded;
    }


    public bool lastFrameSaved
    {
        get { return _lastFrameSaved; }
    }

    public bool SaveFrame(long tick, long subtick, T fd)
    {
        // A frame equal to the last stored one is only keyed again, not stored twice.
        _lastFrameSaved = frameData.Count == 0 || !frameData[frameData.Count - 1].Equals(fd);
        if (_lastFrameSaved) frameData.Add(fd);
        // Saving a tick that already exists overwrites its mapping. Saving A at 0, A at 1 and B at
        // 2 gives frameData [A, B] and keyFraming {0:0, 1:0, 2:1}, and the calls return true,
        // false, true.
        keyFraming[tick] = frameData.Count - 1;
        _tick = tick;
        return _lastFrameSaved;
    }

    private string GetOwnerName()
    {
        if (replayable != null)
        {
            // This is an explicit cast, so it throws InvalidCastException if the replayable does
            // not also implement IGameObject.
            return ((ZALRAZO.Core.Unity.Interfaces.IGameObject) replayable).gameObject.name;
        }
        return String.Empty;
    }

    public override string ToString()
    {
        return string.Format("ReplayData {0} frameData.Count = {1}", GetOwnerName(), frameData.Count());
    }

    public void Clear()
    {
        frameData.Clear();
        keyFraming.Clear();
        _tick = 0;
        _ratio = 0;
        _previousfd1 = default(T);
        _fd1 = default(T);
        _fd2 = default(T);
        _lastFrameLoaded = false;
    }

    private static ILogger _logger = null;
    /// <summary>
    /// Created lazily on first access. If no ILogging implementation is registered it stays null,
    /// and the lookup is tried again on the next access.
    /// </summary>
    public static ILogger logger
    {
        get
        {
            if(_logger == null)
            {
                ILogging logging = Implementator.Get<ILogging>();
                if(logging != null)
                {
                    _logger = logging.Get("UnityLogger", "REPLAY");
                }
            }
            return _logger;
        }
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to these helpers, including the evaluation of
    /// their arguments, are left out unless DEBUG_REPLAY is defined where they are called.
    /// </summary>
    [Conditional("DEBUG_REPLAY")]
    public static void Log(string format, params object[] paramList)
    {
        logger.Info(format, paramList);
    }

    [Conditional("DEBUG_REPLAY")]
	public static void LogWarning(string format, params object[] paramList)
    {
        logger.Warn(format, paramList);
	}

    [Conditional("DEBUG_REPLAY")]	
	public static void LogError(string format, params object[] paramList)
    {
        logger.Error(format, paramList);
	}

}
}
