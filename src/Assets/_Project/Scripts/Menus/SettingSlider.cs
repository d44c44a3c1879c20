/*
 * Caches the Slider on the same GameObject and mirrors its value into a text label. The label
 * updates when InitValue sets the value from code or when the slider reports a change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingSlider : MonoBehaviour
{
    [HideInInspector]
    public Slider Slider;
    
    public TextMeshProUGUI TextValue;

    void Awake()
    {
        Slider = GetComponent<Slider>();
    }

    public void OnValueChanged()
    {
        // The slider is fetched here too because this can run before Awake has cached it.
        if (Slider == null)
        {
            Slider = GetComponent<Slider>();
        }

        UpdateTextValue(Slider.value);
    }

    public void InitValue(float value)
    {
        if (Slider == null)
        {
            Slider = GetComponent<Slider>();
        }

        Slider.value = value;

        UpdateTextValue(value);
    }

    private void UpdateTextValue(float value)
    {
        // Default formatting shows the value unrounded, so 0.5 appears as "0.5".
        TextValue.text = value.ToString();
    }
}
