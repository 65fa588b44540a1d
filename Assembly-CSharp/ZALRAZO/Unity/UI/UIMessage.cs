using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// Modal message built from code: a title and a message, then inputs, spaces and buttons added one by one.
    /// </summary>
    public class UIMessage : MonoBehaviour
    {
        /// <summary>
        /// Validate and cancel colours for the buttons; MessageBox picks one per choice.
        /// </summary>
        public static readonly Color validateColor = new Color(0.34f, 0.56f, 0.43f, 1);
        public static readonly Color cancelColor = new Color(0.84f, 0.34f, 0.34f, 1);

        private static UIMessage _instance;
        public static UIMessage instance
        {
            get
            {
                // Created on first access. Unity's null check also recreates it after it has been
                // destroyed.
                if (_instance == null)
                    _instance = new GameObject(nameof(UIMessage)).AddComponent<UIMessage>();
                return _instance;
            }
        }

        public string title { get; private set; }
        public string message { get; private set; }
        public bool visible { get; private set; }

        public static void Show(string title, string message, bool modal = true, bool closeButton = true)
        {
            // Clearing first makes a new message replace the old one instead of adding to it.
            Clear();
            instance.title = title;
            instance.message = message;
            instance.visible = true;
        }

        public static UIInput AddInput(string caption, string placeholder, StringObjectEvent onValueChanged, string text = "", InputField.ContentType contentType = InputField.ContentType.Standard)
        {
            // Each child is appended last under the instance, so the call order is the sibling
            // order.
            UIInput input = AddChild(caption).AddComponent<UIInput>();
            input.field = input.gameObject.AddComponent<InputField>();
            input.field.contentType = contentType;
            input.field.text = text;
            // The UIInput is passed as sender, so one handler can tell the lines apart.
            input.field.onValueChanged.AddListener(value => onValueChanged?.Invoke(input, value));
            return input;
        }

        public static void AddSpace(float height)
        {
            AddChild("Space").AddComponent<LayoutElement>().minHeight = height;
        }

        public static Button AddButton(string text, ObjectEvent onClick, Color color)
        {
            GameObject go = AddChild(text);
            go.AddComponent<Image>().color = color;
            Button button = go.AddComponent<Button>();
            // The button is passed as sender to the click callback.
            button.onClick.AddListener(() => onClick?.Invoke(button));
            return button;
        }

        public static void HideUIMessage()
        {
            Clear();
            instance.visible = false;
        }

        public static void Error(string format, params object[] args)
        {
            // The format follows string.Format; a placeholder beyond the given args throws
            // FormatException.
            Show("Erreur", string.Format(format, args));
            AddButton("OK", o => HideUIMessage(), cancelColor);
        }

        public static void StartRebuildCoroutine() => instance.StartCoroutine(RebuildCoroutine());

        public static IEnumerator RebuildCoroutine()
        {
            // Waits one frame so the children destroyed by Clear are gone before the layout
            // rebuilds.
            yield return null;
            LayoutRebuilder.MarkLayoutForRebuild(instance.transform as RectTransform);
        }

        private static GameObject AddChild(string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the child's local values instead of its world position.
            go.transform.SetParent(instance.transform, false);
            return go;
        }

        private static void Clear()
        {
            // Destroy takes effect at the end of the frame, so cleared children still exist, and
            // still count, within the same frame.
            foreach (Transform child in instance.transform)
                Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// An input line of a UIMessage; it is the sender of the line's value-changed callback.
    /// </summary>
    public class UIInput : MonoBehaviour
    {
        public InputField field;
    }

    /// <summary>
    /// Message box shown through UIMessage, one button per choice of the button set; a click hides it and reports the choice.
    /// </summary>
    public class MessageBox : MonoBehaviour
    {
        private static MessageBox _instance;
        public static MessageBox instance
        {
            get
            {
                if (_instance == null)
                    _instance = new GameObject(nameof(MessageBox)).AddComponent<MessageBox>();
                return _instance;
            }
        }

        /// <summary>
        /// Any UIMessage being shown also reads as visible here.
        /// </summary>
        public bool visible => UIMessage.instance.visible;

        public void ShowMessageBox(string message, string caption, Sprite icon, MessageBoxButtons buttons, MessageBoxEvent callback)
        {
            UIMessage.Show(caption, message);
            foreach (DialogResult result in Results(buttons))
            {
                // Each lambda captures its own result. Cancel, no and abort get the cancel colour;
                // every other choice gets the validate colour.
                UIMessage.AddButton(result.ToString(), o =>
                {
                    // Hiding before the callback lets the callback show a new message without it
                    // being cleared afterwards.
                    UIMessage.HideUIMessage();
                    callback?.Invoke(result);
                }, result == DialogResult.cancel || result == DialogResult.no || result == DialogResult.abort ? UIMessage.cancelColor : UIMessage.validateColor);
            }
        }

        private static DialogResult[] Results(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.abortRetryIgnore: return new[] { DialogResult.abort, DialogResult.retry, DialogResult.ignore };
                case MessageBoxButtons.ok: return new[] { DialogResult.ok };
                case MessageBoxButtons.okCancel: return new[] { DialogResult.ok, DialogResult.cancel };
                case MessageBoxButtons.retryCancel: return new[] { DialogResult.retry, DialogResult.cancel };
                case MessageBoxButtons.yesNo: return new[] { DialogResult.yes, DialogResult.no };
                case MessageBoxButtons.yesNoCancel: return new[] { DialogResult.yes, DialogResult.no, DialogResult.cancel };
                case MessageBoxButtons.close: return new[] { DialogResult.close };
                // An unhandled button set gives a box with no buttons at all.
                default: return new DialogResult[0];
            }
        }
    }
}
