using UnityEngine;

namespace ZALRAZO.Core
{
    /// <summary>
    /// The Core generation's event delegates (KeptOut/ZALRAZO/Unity/Events.cs is their older copy).
    /// </summary>
    public delegate void EmptyEvent();
    /// <summary>
    /// With several handlers combined on this delegate, invoking it returns only the last handler's
    /// result.
    /// </summary>
    public delegate object EmptyObjectEvent();
    public delegate string EmptyStringEvent();
    public delegate void BoolEvent(bool value);
    public delegate void IntEvent(int value);
    public delegate void StringEvent(string value);
    public delegate void ObjectEvent(object value);
    public delegate void GenericEvent<T>(T value);
    public delegate void GenericKeyedEvent(string key, object value);
    /// <summary>
    /// Handlers can be invoked with a bare argument list; an invocation with no arguments passes an
    /// empty array.
    /// </summary>
    public delegate void ObjectsEvent(params object[] value);
    public delegate void StringsEvent(params string[] value);
    public delegate void MonoObjectEvent(UnityEngine.Object value);
    public delegate void MonoObjectsEvent(params UnityEngine.Object[] value);
    public delegate void BoolObjectEvent(object sender, bool value);
    public delegate void StringObjectEvent(object sender, string value);
    /// <summary>
    /// Like EmptyObjectEvent, a combined delegate yields only the last handler's bool.
    /// </summary>
    public delegate bool SimpleBoolEvent(bool value);
    public delegate void OnHideDelegate(MonoBehaviour sender, bool result);
    public delegate void OnShowDelegate(MonoBehaviour sender);
}

namespace ZALRAZO.Core.Unity.Events { }
