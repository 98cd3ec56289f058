/*
 * Binds two sliders and an input field to a TimelineScaleRenderer's Scale, Offset and WholeTime,
 * and loads the controls from the renderer in Start.
 */
using FastVSL.UI.TimelineBar;
using UnityEngine;
using UnityEngine.UI;

public class TestTimeline : MonoBehaviour
{
    public Slider offsetSlider;
    public Slider scaleSlider;

    public InputField timeInputField;

    public TimelineScaleRenderer timelineScaleRenderer;

    private void Start()
    {
        // Start runs after OnEnable. When a control's value changes here, its listener fires and
        // writes the value back to the renderer, and each slider first clamps the value to its own
        // range.
        scaleSlider.value = timelineScaleRenderer.Scale;
        offsetSlider.value = timelineScaleRenderer.Offset;
        timeInputField.text = timelineScaleRenderer.WholeTime.ToString();
    }

    private void OnEnable()
    {
        scaleSlider.onValueChanged.AddListener(OnScaleSliderValueChanged);
        offsetSlider.onValueChanged.AddListener(OnOffsetSliderValueChanged);
        timeInputField.onValueChanged.AddListener(OnTimeInputFieldValueChanged);
    }

    private void OnDisable()
    {
        // RemoveAllListeners drops every listener added from script, not only the ones registered
        // in OnEnable.
        scaleSlider.onValueChanged.RemoveAllListeners();
        offsetSlider.onValueChanged.RemoveAllListeners();
        timeInputField.onValueChanged.RemoveAllListeners();
    }

    private void OnScaleSliderValueChanged(float value)
    {
        timelineScaleRenderer.Scale = value;
    }

    private void OnOffsetSliderValueChanged(float value)
    {
        timelineScaleRenderer.Offset = value;
    }

    private void OnTimeInputFieldValueChanged(string value)
    {
        int wholeTime;
        // Text that is not a whole number, such as an empty field or "1.5", leaves WholeTime
        // unchanged.
        if (int.TryParse(value, out wholeTime))
        {
            timelineScaleRenderer.WholeTime = wholeTime;
        }
    }
}
