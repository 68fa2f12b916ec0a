/*
 * Keeps an AudioMixer parameter in step with a UI Slider, and stores the slider value in
 * PlayerPrefs under the same string as the mixer parameter name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

[RequireComponent(typeof(Slider))]
public class AudioMixerVolumeSlider : MonoBehaviour
{
    [SerializeField]
    private Slider _slider;
    [SerializeField]
    private float _default;
    /// <summary>
    /// _minRange has no initializer, so it is 0 unless set in the Inspector.
    /// </summary>
    [SerializeField]
    private float _minRange, _maxRange = 1;
    [SerializeField]
    private string _parameter = string.Empty;
    [SerializeField]
    private AudioMixer _audioMixer;

    private void Reset()
    {
        _slider = this.GetComponent<Slider>();
    }

    private void OnEnable()
    {
        Validate();

        // The range is set in Validate first, so the loaded value is clamped to it. The listener
        // is added only after this, so loading doesn't write back to PlayerPrefs.
        _slider.value = PlayerPrefs.GetFloat(_parameter, _default);
        SetLinearVolume(_slider.value);
        _slider.onValueChanged.AddListener(SlideVolume);
    }

    private void OnDisable()
    {
        _slider.onValueChanged.RemoveListener(SlideVolume);
    }

    private void SlideVolume(float value)
    {
        SetLinearVolume(value);

        PlayerPrefs.SetFloat(_parameter, value);
    }

    private void Validate()
    {
        if (_slider == null)
        {
            _slider = this.GetComponent<Slider>();
        }

        _slider.minValue = _minRange;
        _slider.maxValue = _maxRange;
    }

    void SetLinearVolume(float volume)
    {
        _audioMixer.SetFloat(_parameter, bbMath.VolumeToDB(volume));
    }
}
