using System.Collections.Generic;
using System.Reflection;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public class TextMeshProDropdown_Wrapper : CoreMonoBehaviour, ITextMeshProDropdown_Wrapper
    {
        private TMP_Dropdown _instance;

        [SerializeField]
        [Required]
        private Transform _target;

        private TMP_Dropdown instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = _target != null
                        ? _target.GetComponent<TMP_Dropdown>()
                        : transform.GetComponent<TMP_Dropdown>();

                    if (_instance != null)
                    {
                        // Traduction d'une option MultiSelect
                        if (_instance.MultiSelect)
                            TranslateMultiSelect();
                    }
                }

                return _instance;
            }
        }

        private void TranslateMultiSelect()
        {
            FieldInfo optionField = typeof(TMP_Dropdown).GetField("k_NothingOption", BindingFlags.NonPublic | BindingFlags.Static);
            if (optionField != null)
            {
                TMP_Dropdown.OptionData nothingOption = optionField.GetValue(null) as TMP_Dropdown.OptionData;
                if (nothingOption != null)
                    nothingOption.text = "Pas d'options";
            }

            optionField = typeof(TMP_Dropdown).GetField("k_EverythingOption", BindingFlags.NonPublic | BindingFlags.Static);
            if (optionField != null)
            {
                TMP_Dropdown.OptionData everythingOption = optionField.GetValue(null) as TMP_Dropdown.OptionData;
                if (everythingOption != null)
                    everythingOption.text = "Toutes les options";
            }

            optionField = typeof(TMP_Dropdown).GetField("k_MixedOption", BindingFlags.NonPublic | BindingFlags.Static);
            if (optionField != null)
            {
                TMP_Dropdown.OptionData mixedOption = optionField.GetValue(null) as TMP_Dropdown.OptionData;
                if (mixedOption != null)
                    mixedOption.text = "Plusieurs options...";
            }
        }

#if UNITY_EDITOR
        // Setup
        private void OnValidate()
        {
            if (!EditorUtils.prefabStageActive)
            {
                if (_target == null)
                {
                    TMP_Dropdown child = transform.GetComponentInChildren<TMP_Dropdown>(true);
                    _target = child != null ? child.transform : transform;
                }
            }
        }
#endif

        public List<Dropdown.OptionData> options
        {
            get
            {
                List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(instance.options.Count);
                for (int i = 0; i < instance.options.Count; i++)
                {
                    options.Add(new Dropdown.OptionData(instance.options[i].text, instance.options[i].image));
                }

                return options;
            }
            set
            {
                instance.options = new List<TMP_Dropdown.OptionData>(value.Count);
                for (int i = 0; i < value.Count; i++)
                {
                    instance.options.Add(new TMP_Dropdown.OptionData(value[i].text, value[i].image, Color.white));
                }
            }
        }

        public int value
        {
            get => instance.value;
            set => instance.value = value;
        }

        public bool interactable
        {
            get => instance.interactable;
            set => instance.interactable = value;
        }

        public bool multiSelect
        {
            get => instance.MultiSelect;
            set
            {
                instance.MultiSelect = value;
                TranslateMultiSelect();
            }
        }

        public void SetValueWithoutNotify(int input) => instance.SetValueWithoutNotify(input);

        public void ClearOptions() => instance.ClearOptions();

        public void AddOptions(List<string> values) => instance.AddOptions(values);

        public void SetColorBlock(ColorBlock colorBlock)
        {
            if (instance != null)
            {
                instance.colors = colorBlock;
                instance.template.GetComponent<Image>().color = colorBlock.normalColor;

                Toggle[] toggles = instance.GetComponentsInChildren<Toggle>(true);
                for (int i = 0; i < toggles.Length; i++)
                    toggles[i].colors = colorBlock;
            }
        }

        public void SetTextColor(Color textColor)
        {
            if (instance != null)
            {
                instance.captionText.color = textColor;
                TextMeshProUGUI[] texts = instance.GetComponentsInChildren<TextMeshProUGUI>(true);
                for (int i = 0; i < texts.Length; i++)
                    texts[i].color = textColor;
            }
        }

        public UnityEngine.Events.UnityEvent<int> onValueChanged
        {
            get => instance.onValueChanged;
            set => instance.onValueChanged = (TMP_Dropdown.DropdownEvent) value;
        }
    }
}
