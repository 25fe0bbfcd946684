/*
 * Plays the first child AudioSource's clip once when a press ends, after moving the object named
 * Driver to this button's position.
 */
using UnityEngine;

public class WelrovoGlobleLoadingUIButton : MonoBehaviour
{
    private AudioSource audioSource;

    public WelrovoGlobleLoadingUIButton()
    {

    }

    private void Awake()
    {
        if (GetComponentsInChildren<AudioSource>(true) != null && GetComponentsInChildren<AudioSource>(true).Length > 0) audioSource = GetComponentsInChildren<AudioSource>(true)[0];
    }

    private void OnPress(bool isPressed)
    {
        // Only the release, with isPressed false, plays the sound, so each press and release
        // sounds once.
        if (isPressed) return;
        PlaySound();
    }

    protected void PlaySound()
    {
        if (audioSource != null && audioSource.clip != null)
        {
            GameObject.Find("Driver").transform.position = transform.position;
            audioSource.PlayOneShot(audioSource.clip, 1);
        }
    }
}
