/*
 * Binds a slider to a named SoundFactory volume channel: enabling loads the stored volume into the
 * slider, and slider changes write it back while enabled.
 */
using UnityEngine;

public class UIVolumeSlider : MonoBehaviour
{
    public VolumeChannel volumeChannel;
    public UISlider slider;

    private System.Action<float> modifyVolume;
    
    void OnEnable()
    {
        // The channel key is the enum member's name.
        slider.value = SoundFactory.GetVolume(volumeChannel.ToString());
        modifyVolume += ChangeVolume;
    }

    void OnDisable() {
        modifyVolume -= ChangeVolume;
    }

    public void OnVolumeChanged() {
        if (modifyVolume != null) {
            modifyVolume(slider.value);
        }
    }

    void ChangeVolume(float value) {
        SoundFactory.SetVolume(volumeChannel.ToString(), value);
    }
}
