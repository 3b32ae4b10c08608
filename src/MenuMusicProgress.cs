/*
 * Each frame during playback, sets a slider to the playback position as a fraction of the longest
 * length.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuMusicProgress : MonoBehaviour
{
    [SerializeField] private Slider progressSlider;
    
    private void Update()
    {
        if (BassAudioManager.Instance.IsPlaying)
        {
            double current = BassAudioManager.Instance.GetPlaybackPosition();
            double total = BassAudioManager.Instance.LongestLength;

            // Example: a position of 30 with a length of 120 gives 0.25.
            progressSlider.value = (float)(current / total);
        }
    }
}
