/*
 * Makes its game object blink with an outline and shows a tooltip over it, keeping blink state in
 * BlinkableData, which is saved to and loaded from JSON. DoBlink builds the blinking element once
 * and calls the blink data's own DoBlink. While isBlinking holds, ReplayUpdate then pulses the
 * element every tick once the delay has passed. Deactivating the item stops blinking and hides the
 * tooltip. ShowTooltip builds the tooltip through InitTooltip when it reports destroyed, and
 * otherwise updates and reshows it, tinted with the user's highlight color or with the blink color
 * if that user is destroyed.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR.Highlight;
using UnityEngine;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.XR
{
  public class BlinkableItem : ReplayableBase, ISaveable, IBlinkable
  {
    [SerializeField]
    private BlinkableData _blinkData;

    [SerializeField]
    private TooltipData _tooltipData;

    override public bool active
    {
      get => base.active;
      set
      {
        base.active = value;
        if (!value)
        {
          StopBlinking();
          HideTooltip();
        }
      }
    }

    public BlinkableData blinkData
    {
      get => _blinkData;
    }

    public TooltipData tooltipData { get => _tooltipData; }
    public IBlinkableElements blinkingElement { get; set; }
    private ITooltip _tooltip;

    public override string asyncInitFamily => "105_GENERAL_BEHAVIOURS";

    public override void ReplayUpdate()
    {
      if (asyncInitDone)
      {
        //Blink
        if(_blinkData == null)
        {
          // Creating defaults here keeps the blink check below from dereferencing null when no
          // data was serialized.
          _blinkData = new BlinkableData();
        }
        
        // Blink is called on every tick while this holds; with startTime 4 and blinkDelay 1.5 the
        // first call happens at Time.time 5.5.
        if (_blinkData.isBlinking && Time.time >= _blinkData.startTime + _blinkData.blinkDelay)
        {
          blinkingElement?.Blink();
        }
      }
    }
    
    public void DoBlink() {
			if ( !_blinkData.isBlinking ) {
				// The element is built once with the rate, duration and color current at that
				// moment; later changes to blinkData do not rebuild it.
				if (blinkingElement == null)
				{
					blinkingElement = new BlinkingElements(_blinkData.blinkRate, _blinkData.blinkDuration);
					blinkingElement.AddElement(gameObject, _blinkData.blinkColor, _blinkData.includeChildren, OutlineMode.OutlineAll);
				}
				_blinkData.DoBlink();
			}
		}

		public void StopBlinking() {
			_blinkData.isBlinking = false;
      blinkingElement?.StopBlink();
		}

    protected virtual void InitTooltip(IUserDevice userDevice)
    {
      //If the user is destroyed, we use the highlight color of this object.
      var highlightColor = blinkData.blinkColor;
      if (!userDevice.IsDestroyed())
      {
        highlightColor = userDevice.highlightColor;
      }

      _tooltip = TooltipStatic.ShowTooltipAt(tooltipData.TrimTooltipText(), transform, transform.position + tooltipData.offset, Quaternion.identity, Highlighter.HighlightColorToColor(highlightColor));
      _tooltip.freezeRotation = tooltipData.freezeRotation;
      _tooltip.lookAtUser = tooltipData.lookAtUser;
    }

    public virtual void ShowTooltip(IUserDevice userDevice)
    {
      if (_tooltip.IsDestroyed())
      {
        InitTooltip(userDevice);
      }
      else if (!_tooltip.IsDestroyed() && !string.IsNullOrEmpty(tooltipData.tooltipText))
      {
        _tooltip.text = tooltipData.TrimTooltipText();
        // A single-character text is left hidden, and Show runs only for two or more characters.
        if (!string.IsNullOrEmpty(_tooltip.text) && _tooltip.text.Length > 1)
        {
          //If the user is destroyed, we use the highlight color of this object.
          var highlightColor = blinkData.blinkColor;
          if (!userDevice.IsDestroyed())
          {
            highlightColor = userDevice.highlightColor;
          }

          _tooltip.freezeRotation = tooltipData.freezeRotation;
          _tooltip.lookAtUser = tooltipData.lookAtUser;

          _tooltip.Show(transform.position + tooltipData.offset, transform, Highlighter.HighlightColorToColor(highlightColor));
        }
      }
    }

    public virtual void HideTooltip()
    {
      if (!_tooltip.IsDestroyed())
      {
        if (!_tooltip.asyncInitDone)
        {
          // While the tooltip is still initializing, hiding is deferred until it reports its async
          // init done.
          _tooltip.OnAsyncInitDone += (calledFrom) =>
          {
            _tooltip.Hide();
          };
        }
        else
        {
          _tooltip.Hide();
        }
      }
    }

    public override void LoadFromJSON(JSONNode node)
    {
      base.LoadFromJSON(node);
      // Blinking resumes only when loading the blink data returns true.
      if (_blinkData.LoadFromJSON(node))
      {
        DoBlink();
      }
    }

    public override JSONNode SaveToJSON()
    {
      // A new JSON object is used when the base saves nothing, so the blink fields always have a
      // node to go into.
      var node = base.SaveToJSON() ?? new JSONClass();
      _blinkData.SaveToJSON(node);
      return node;
    }
  }
}
