/*
 * Wraps UnityEvent<T> for six argument types in concrete [Serializable] classes, so Unity can
 * serialize fields of these types and list their listeners in the Inspector.
 */
namespace ZALRAZO.Unity
{
   using System;
   using UnityEngine;
   using UnityEngine.Events;

   [Serializable]
   public class UnityBoolEvent : UnityEvent<bool> { }
   [Serializable]
   public class UnityIntEvent : UnityEvent<int> { }
   [Serializable]
   public class UnityFloatEvent : UnityEvent<float> { }
   [Serializable]
   public class UnityStringEvent : UnityEvent<string> { }
   [Serializable]
   public class UnityObjectEvent : UnityEvent<object> { }
   [Serializable]
   public class UnityMonoObjectEvent : UnityEvent<UnityEngine.Object> { }
}
