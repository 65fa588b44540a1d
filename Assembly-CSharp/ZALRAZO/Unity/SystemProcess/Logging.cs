/*
 * Writes progress, text, error and other messages in the tagged line format that
 * ExternalProcess.ConvertRawDataToMessage parses. Each helper builds "#TYPE#|fields", and Message
 * prefixes "#<counter>|", then hands the line to OnMessage subscribers with the current process id
 * or, when there are none, to Debug.Log.
 */
using UnityEngine;
using System;
using System.Diagnostics;

namespace ZALRAZO.Unity.SystemProcess
{
    public static class Logging
    {
        public enum Type
        {
            None,
            Progress,
            ProgressEnd,
            Text,
            Error,
            Action,
            Indent,
            Result,
        }

        /// <summary>
        /// Both characters must match what the parser splits on; a field containing '|' is split
        /// apart on the reading side.
        /// </summary>
        public const char PROGRESS_TAG = '#';
        public const char PROGRESS_SEPARATOR = '|';

        public delegate void OnMessageDelegate(int id, string rawMessage);
        public static event OnMessageDelegate OnMessage;

        /// <summary>
        /// Example: Type.ProgressEnd gives "#PROGRESSEND#".
        /// </summary>
        public static string FormatType(Type type)
        {
            return string.Format("{0}{1}{2}", PROGRESS_TAG, type.ToString().ToUpperInvariant(), PROGRESS_TAG);
        }

        public static void Progress(string title, string message, float value)
        {
            // With the counter prefix this becomes e.g. "#4|#PROGRESS#|Build|Compiling|0.5", five
            // fields, which the parser maps to a Progress message carrying a value.
            Message("{0}|{1}|{2}|{3}", FormatType(Type.Progress), title, message, value);
        }
        public static void ProgressDone(string title)
        {
            Message("{0}|{1}", FormatType(Type.ProgressEnd), title);
        }
        private static void Indent()
        {
            Message("{0}|{1}", FormatType(Type.Indent), "++");
        }
        private static void Unindent()
        {
            Message("{0}|{1}", FormatType(Type.Indent), "--");
        }
        public static void Result(string message)
        {
            Message("{0}|{1}", FormatType(Type.Result), message);
        }

        /// <summary>
        /// Last title set by a Text overload, reused by TextMessage.
        /// </summary>
        static string textTitle, textMessage;
        public static void Text(string title, string message)
        {
            textTitle = title;
            textMessage = message;

            Message("{0}|{1}|{2}", FormatType(Type.Text), title, message);
        }
        public static void Text(string title)
        {
            textTitle = title;
            textMessage = string.Empty;

            Message("{0}|{1}|{2}", FormatType(Type.Text), title, textMessage);
        }
        public static void TextMessage(string message, params object[] args)
        {
            // Uses the remembered title, which is null if no Text overload has run yet.
            Message("{0}|{1}|{2}", FormatType(Type.Text), textTitle, string.Format(message, args));
        }
        public static void Error(string message)
        {
            Message("{0}|{1}", FormatType(Type.Error), message);
        }
        public static void Error(string message, params object[] args)
        {
            Message("{0}|{1}", FormatType(Type.Error), string.Format(message, args));
        }
        #region here...
        /// <summary>
        /// Static counter incremented on each Message call; it only makes the tag field distinct
        /// and is not parsed as a type.
        /// </summary>
        static int messageID = 0;
        public static void Message(string message)
        {
            messageID++;
            var rawMessage = string.Format("{0}{1}|{2}", PROGRESS_TAG, messageID, message);
            if (OnMessage != null)
            {
                // Subscribers receive this process's own id.
                var id = Process.GetCurrentProcess().Id;
                OnMessage(id, rawMessage);
            }
            else
            {
                UnityEngine.Debug.Log(rawMessage);
            }
        }
        public static void Message(string message, params object[] args)
        {
            Message(string.Format(message, args));
        }
        #endregion here...
    }
}
