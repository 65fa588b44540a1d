/*
 * Declares delegate signatures that hold no logic, grouped by shape: parameterless delegates,
 * single-value callbacks, string-keyed pairs, params arrays, sender-plus-value pairs, and show and
 * hide callbacks that take a MonoBehaviour sender.
 */
namespace ZALRAZO.Unity
{
   using System;
   using UnityEngine;
   /// <summary>
   /// Every Empty delegate takes no arguments, and all of them except EmptyEvent return a value, so
   /// a handler can supply a value on request.
   /// </summary>
   public delegate bool EmptyBoolEvent();
   public delegate int EmptyIntEvent();
   public delegate void EmptyEvent();
   public delegate object EmptyObjectEvent();
   public delegate ushort EmptyUshortEvent();
   public delegate string EmptyStringEvent();
   public delegate float EmptyFloatEvent();
   public delegate void BoolEvent(bool value);
   public delegate void FloatEvent(float value);
   public delegate void IntEvent(int value);
   public delegate void UIntEvent(uint value);
   public delegate void StringEvent(string value);
   public delegate void ObjectEvent(object value);
   public delegate void KeyedIntEvent(string key, int value);
   public delegate void KeyedBoolEvent(string key, bool value);
   /// <summary>
   /// Because of params, a handler can be invoked with separate values, with one array, or with no
   /// arguments (which gives it an empty array); an explicit null reaches it as a null array.
   /// </summary>
   public delegate void ObjectsEvent(params object[] value);
   public delegate void IntsEvent(params int[] value);
   public delegate void StringsEvent(params string[] value);
   public delegate void BoolsEvent(params bool[] value);
   public delegate void FloatsEvent(params float[] value);
   public delegate void MonoObjectEvent(UnityEngine.Object value);
   public delegate void MonoObjectsEvent(params UnityEngine.Object[] value);
   public delegate void TransformEvent(Transform transform);
   public delegate void TypeEvent(Type type);

   /// <summary>
   /// These delegates pass the source object before the value, so one handler can tell several
   /// senders apart.
   /// </summary>
   public delegate void BoolObjectEvent(object sender, bool value);
   public delegate void IntObjectEvent(object sender, int value);
   public delegate void StringObjectEvent(object sender, string value);
   public delegate void FloatObjectEvent(object sender, float value);
   public delegate void BoolsObjectEvent(object sender, params bool[] value);
   public delegate void IntsObjectEvent(object sender, params int[] value);
   public delegate void StringsObjectEvent(object sender, params string[] value);
   public delegate void FloatsObjectEvent(object sender, params float[] value);

   public delegate bool SimpleBoolEvent(bool value);
   public delegate void OnHideDelegate(MonoBehaviour sender, bool result);
   public delegate void OnShowDelegate(MonoBehaviour sender);
}
