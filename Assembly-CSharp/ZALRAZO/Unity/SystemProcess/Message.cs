/*
 * Holds one parsed message from an external process, plus the queue type that ExternalProcess
 * fills per process id.
 */
using UnityEngine;
using System;

using ZALRAZO.Core;

namespace ZALRAZO.Unity.SystemProcess
{
    /// <summary>
    /// Plain Queue&lt;Message&gt;; ExternalProcess locks the instance while enqueueing.
    /// </summary>
    public class MessageQueue : System.Collections.Generic.Queue<Message>
    { }
    public class Message
    {
        public Logging.Type type;
        public string title, text;
        public float value;

        public EmptyEvent action;

        /// <summary>
        /// Defaults the type to Text, and the title stays null.
        /// </summary>
        public Message(string text)
        {
            type = Logging.Type.Text;
            this.text = text;
        }
        public Message(Logging.Type type, string title)
        {
            this.type = type;
            this.title = title;
        }
        public Message(Logging.Type type, string title, string text)
        {
            this.type = type;
            this.title = title;
            this.text = text;
        }
        public Message(Logging.Type type, string title, string text, float value)
        {
            this.type = type;
            this.title = title;
            this.text = text;
            this.value = value;
        }
        /// <summary>
        /// Only this constructor sets action; value stays 0 here.
        /// </summary>
        public Message(Logging.Type type, string title, string text, EmptyEvent action)
        {
            this.type = type;
            this.title = title;
            this.text = text;

            this.action = action;
        }
    }
}
