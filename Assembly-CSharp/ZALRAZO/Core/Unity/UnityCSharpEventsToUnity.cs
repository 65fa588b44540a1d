/*
 * Links C# events on sibling components, or on objects held in their fields, to UnityEvents set up
 * in the Inspector, so that raising the C# event invokes the UnityEvent. As an initable in the
 * EVENT_LINK family, it waits one frame in AsyncInit. It then indexes the sibling
 * CoreMonoBehaviours and their non-component fields by type full name and resolves each serialized
 * EventData entry to a reflected event and a target object. BindEvents builds a handler of the
 * event's exact delegate type from one of the generic ActionWith factories; each handler ignores
 * the event's arguments and calls CallEvent. Handlers with more than three parameters fail to bind
 * and the error is logged.
 */
namespace ZALRAZO.Core.Unity
{
    using ZALRAZO.Core.Unity.AsyncInit;
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Reflection;
    using UnityEngine.Events;
    using System.Linq;
    using ZALRAZO.Core.Utils;
    using UnityEngine;

    public class UnityCSharpEventsToUnity : SimpleAsyncInitable
    {
        /// <summary>
        /// Upper bound on handler parameters. It matches the four entries of GenerateMethodName's
        /// table, zero to three, so raising it also needs new ActionWith factories.
        /// </summary>
        public const byte MAX_EVENT_ARG = 3;

        /// <summary>
        /// Must match the name of the private method that every generated handler calls through
        /// reflection.
        /// </summary>
        public const string CALL_MTHD_NAME = "CallEvent";
        /// <summary>
        /// A delegate type exposes its signature through its Invoke method, which is how parameter
        /// count and return type are read.
        /// </summary>
        public const string INVOKE_MTHD_NAME = "Invoke";

        /// <summary>
        /// One Inspector-configured link. eventContainerFullNameType is compared with field names,
        /// not type names: when it is set, the event is looked up on the type of the behaviour's
        /// field with that name rather than on the behaviour itself.
        /// </summary>
        [Serializable]
        private class EventData
        {
            public string behaviourFullNameType;
            public string eventContainerFullNameType;
            public string eventName;
            public UnityEvent unityEvent;
        }

        [SerializeField]
        private List<EventData> _events;

        /// <summary>
        /// Returns true as soon as one bindable event is found. It checks the type's public events
        /// first, then the public events of the declared types of its instance fields of any
        /// visibility. Only the parameter count of each handler's Invoke is tested. Example: a
        /// field of a plain class exposing an event of type Action&lt;int&gt; makes the type valid.
        /// </summary>
        public static bool ContainsValidEvent(Type type)
        {
            bool isValid = false;
            EventInfo[] infos = type.GetEvents();
            if(infos != null && infos.Length > 0)
            {
                for(int i = 0; i < infos.Length; i ++)
                {
                    MethodInfo mtdInfo = infos[i].EventHandlerType.GetMethod(INVOKE_MTHD_NAME);
                    if (mtdInfo != null && mtdInfo.GetParameters().Length <= MAX_EVENT_ARG)
                    {
                        isValid = true;
                        break;
                    }
                }
            }
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            Type monoBehType = typeof(MonoBehaviour);
            Type monoType = typeof(Component);
            for (int i = 0; i < fields.Length; i++)
            {
                // Component-typed fields are skipped, as in AsyncInit, which indexes only
                // non-component fields.
                if (!monoBehType.IsAssignableFrom(fields[i].FieldType) && !monoType.IsAssignableFrom(fields[i].FieldType))
                {
                    foreach (EventInfo evInfo in fields[i].FieldType.GetEvents())
                    {
                        MethodInfo mtdInfo = evInfo.EventHandlerType.GetMethod(INVOKE_MTHD_NAME);
                        if (mtdInfo != null && mtdInfo.GetParameters().Length <= MAX_EVENT_ARG)
                        {
                            isValid = true;
                            // This break leaves only the event loop; the check below stops the
                            // field loop.
                            break;
                        }
                    }
                    if (isValid)
                        break;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Places this component in the EVENT_LINK family listed by CoreAsyncInitFamiliesData.
        /// </summary>
        public override string asyncInitFamily 
        { 
            get 
            { 
                return CoreAsyncInitFamiliesData.EVENT_LINK; 
            } 
        }

        public override IEnumerator AsyncInit()
        {
            yield return null; //Pour attendre que tous le reste ai fini le init a priori

            // With no entries configured nothing is scanned, but the component still reports done
            // below.
            if(this._events != null && this._events.Count > 0)
            {
                // Keys are full type names, so two siblings of the same type, or two fields of the
                // same type, share one entry and only the first one found is linked.
                CoreMonoBehaviour[] monos = this.GetComponents<CoreMonoBehaviour>();
                // dic maps a type full name to that type's public events, and objects maps the
                // same name to the instance to subscribe on; both keep the first sibling or field
                // found for a name.
                Dictionary<string, EventInfo[]> dic = new Dictionary<string, EventInfo[]>();
                Dictionary<string, object> objects = new Dictionary<string, object>();
                Type monoBehType = typeof(MonoBehaviour);
                Type monoType = typeof(Component);
                for (int i = 0; i < monos.Length; i++)
                {
                    // Excluding itself means the component never links to its own events.
                    if (monos[i] != this)
                    {
                        Type t = monos[i].GetType();
                        EventInfo[] infos = t.GetEvents();
                        if(infos != null && infos.Length > 0 && !dic.ContainsKey(t.FullName))
                        {
                            dic.Add(t.FullName, infos);
                            objects.Add(t.FullName, monos[i]);
                        }
                        FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        for (int j = 0; j < fields.Length; j++)
                        {
                            if (!monoBehType.IsAssignableFrom(fields[j].FieldType) && !monoType.IsAssignableFrom(fields[j].FieldType))
                            {
                                infos = fields[j].FieldType.GetEvents();
                                if(infos != null && infos.Length > 0 && !dic.ContainsKey(fields[j].FieldType.FullName))
                                {
                                    dic.Add(fields[j].FieldType.FullName, infos);
                                    // The field's current value is stored, so a field reassigned
                                    // after this scan leaves the old instance as the subscription
                                    // target.
                                    objects.Add(fields[j].FieldType.FullName, fields[j].GetValue(monos[i]));
                                }
                            }
                        }
                    }
                }
                for(int i=0; i < this._events.Count; i ++)
                {
                    EventInfo[] infos;
                    // An entry qualifies when its behaviour type is indexed, or when it names a
                    // container field and a sibling of that type exists, even if that sibling has
                    // no public events.
                    if (dic.TryGetValue(this._events[i].behaviourFullNameType, out infos)
                        || (!String.IsNullOrEmpty(this._events[i].eventContainerFullNameType) && monos.Any((m) => m != this && m.GetType().FullName == this._events[i].behaviourFullNameType)))
                    {
                        // When TryGetValue matched, infos already holds the behaviour's events;
                        // the container branch below replaces them.
                        Type type = TypeCache.GetType(this._events[i].behaviourFullNameType);
                        if (!String.IsNullOrEmpty(this._events[i].eventContainerFullNameType))
                        {
                            FieldInfo container = type != null ? type.GetField(this._events[i].eventContainerFullNameType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : null;
                            // A missing type or field gives an empty array, so the entry is
                            // skipped without a message.
                            infos = container != null ? container.FieldType.GetEvents() : new EventInfo[0];
                        }
                        for (int j = 0; j < infos.Length; j++)
                        {
                            // Only the first event with the given name is bound; then the loop
                            // breaks.
                            if (infos[j].Name == this._events[i].eventName)
                            {
                                try
                                {
                                    if (!String.IsNullOrEmpty(this._events[i].eventContainerFullNameType))
                                    {
                                        FieldInfo[] fis = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                        for (int k = 0; k < fis.Length; k++)
                                        {
                                            // The field's declared type full name keys objects. If
                                            // the scan skipped that type, for example a Component
                                            // field, the lookup throws and the error is logged.
                                            if (fis[k].Name == this._events[i].eventContainerFullNameType)
                                            {
                                                this.BindEvents(fis[k].FieldType, UnityCSharpEventsToUnity.CALL_MTHD_NAME, infos[j].Name, objects[fis[k].FieldType.FullName], this._events[i].unityEvent);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // objects always has this key here: the second qualifying
                                        // branch needs a container name, so only a TryGetValue
                                        // match reaches this line.
                                        this.BindEvents(type, UnityCSharpEventsToUnity.CALL_MTHD_NAME, infos[j].Name, objects[this._events[i].behaviourFullNameType], this._events[i].unityEvent);
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // Errors are logged per entry, so one bad link doesn't stop
                                    // the others.
                                    Debug.LogException(ex);
                                }
                                break;
                            }
                        }
                    }
                }
            }

            // Set after every entry has been tried, whether or not any link succeeded.
            this.asyncInitDone = true;
        }

        /// <summary>
        /// Subscribes a handler to the target's event that invokes unityEvent. It reads the event
        /// delegate's Invoke signature and picks the ActionWith factory by parameter count and
        /// return kind. It closes the factory's generic parameters over the parameter types, then
        /// the return type, and invokes it to get a closure. Example: an event of type Func&lt;int,
        /// bool&gt; selects ActionWithOneArgReturn, closed as &lt;int, bool&gt;, whose Func returns
        /// false.
        /// </summary>
        protected void BindEvents(Type behaviourType, string methodName, string eventName, object target, UnityEvent unityEvent)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            Type type = GetType();
            EventInfo targetEvent = behaviourType.GetEvent(eventName, flags);
            MethodInfo invokeInfo = targetEvent.EventHandlerType.GetMethod(INVOKE_MTHD_NAME);
            MethodInfo callMethod = type.GetMethod(methodName, flags);
            ParameterInfo[] parameters = invokeInfo.GetParameters();
            Type[] paramTypes = parameters.Select((o) => { return o.ParameterType; }).ToArray();
            MethodInfo actionMethod = null;
            MethodInfo boundActionMethod = null;
            string actionName = GenerateMethodName(invokeInfo.ReturnType != typeof(void), parameters.Length);
            if (invokeInfo.ReturnType == typeof(void))
            {
                actionMethod = type.GetMethod(actionName, flags);
                // ActionWithZeroArg is the only non-generic factory, so it is used as is; every
                // other case goes through MakeGenericMethod.
                if (parameters.Length == 0)
                    boundActionMethod = actionMethod;
                if (boundActionMethod == null)
                    boundActionMethod = actionMethod.MakeGenericMethod(paramTypes);
            }
            else
            {
                actionMethod = type.GetMethod(actionName, flags);
                if (parameters.Length == 0)
                    boundActionMethod = actionMethod.MakeGenericMethod(invokeInfo.ReturnType);
                if (boundActionMethod == null)
                {
                    List<Type> typeArguments = new List<Type>(paramTypes);
                    typeArguments.Add(invokeInfo.ReturnType);
                    boundActionMethod = actionMethod.MakeGenericMethod(typeArguments.ToArray());
                }
            }
            
            if(boundActionMethod != null)
            {
                Delegate action = (Delegate)boundActionMethod.Invoke(this, new object[] { callMethod, unityEvent });
                // Rebinds the closure's method to the event's own delegate type, because an Action
                // can't be added to an event declared with another delegate type of the same
                // signature, such as EventHandler.
                Delegate handler = Delegate.CreateDelegate(targetEvent.EventHandlerType, action.Target, action.Method);
                targetEvent.AddEventHandler(target, handler);
            }
        }

        /// <summary>
        /// Builds the factory name from the return flag and parameter count; for example (true, 2)
        /// gives ActionWithTwoArgReturn and (false, 0) gives ActionWithZeroArg. A count above three
        /// indexes past the table and throws.
        /// </summary>
        private string GenerateMethodName(bool hasReturnType, int parameters)
        {
            string[] pars = new string[] { "Zero", "One", "Two", "Three" };
            return string.Format("ActionWith{0}Arg{1}", pars[parameters], hasReturnType ? "Return" : string.Empty);
        }

        // Action \\
        private Action ActionWithZeroArg(MethodInfo methodInfo, UnityEvent unityEvent)
        {
            // Each factory returns a closure that drops the event's arguments and calls CallEvent
            // through reflection with only the UnityEvent.
            return () =>
            {
                methodInfo.Invoke(this, new object[] { unityEvent});
            };
        }

        /// <summary>
        /// The type parameters only shape the delegate type; p1 is never read.
        /// </summary>
        private Action<T1> ActionWithOneArg<T1>(MethodInfo methodInfo, UnityEvent unityEvent)
        {
            return (p1) =>
            {
                methodInfo.Invoke(this, new object[] { unityEvent });
            };
        }

        private Action<T1, T2> ActionWithTwoArg<T1, T2>(MethodInfo methodInfo, UnityEvent unityEvent)
        {
            return (p1, p2) =>
            {
                methodInfo.Invoke(this, new object[] { unityEvent });
            };
        }

        private Action<T1, T2, T3> ActionWithThreeArg<T1, T2, T3>(MethodInfo methodInfo, UnityEvent unityEvent)
        {
            return (p1, p2, p3) =>
            {
                methodInfo.Invoke(this, new object[] { unityEvent });
            };
        }

        // Action Return \\
        private Func<TResult> ActionWithZeroArgReturn<TResult>(MethodInfo methodInfo, UnityEvent unityEvent)
        {
            return () =>
            {
                methodInfo.Invoke(this, new object[] { unityEvent });
                // Handlers for events with a return type give default(TResult), such as false or
                // null, to whatever raised the event.
                return default(TResult);
            };
        }

        private Func<T,TResult> ActionWithOneArgReturn<T, TResult>(MethodInfo methodInfo, UnityEvent unityEvent)
        {
            return (p1) =>
            {
                methodInfo.Invoke(this, new object[] { unityEvent });
                return default(TResult);
            };
        }

        private Func<T1, T2, TResult> ActionWithTwoArgReturn<T1, T2, TResult>(MethodInfo methodInfo, UnityEvent unityEvent)
        {
            return (p1, p2) =>
            {
                methodInfo.Invoke(this, new object[] { unityEvent });
                return default(TResult);
            };
        }

        private Func<T1, T2, T3, TResult> ActionWithThreeArgReturn<T1, T2, T3, TResult>(MethodInfo methodInfo, UnityEvent unityEvent)
        {
            return (p1, p2, p3) =>
            {
                methodInfo.Invoke(this, new object[] { unityEvent });
                return default(TResult);
            };
        }

        /// <summary>
        /// Exceptions from UnityEvent listeners are logged here. They never reach the code raising
        /// the C# event or stop later subscribers to it. A null UnityEvent does nothing.
        /// </summary>
        private void CallEvent(UnityEvent eventToCall)
        {
            try
            {
                if(eventToCall != null)
                    eventToCall.Invoke();
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
