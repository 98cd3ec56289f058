/*
 * Test harness for a legacy Animation component. It creates one button per listed clip, labeled
 * with the clip name; clicking a button makes that clip current and plays it. GoToFrame poses the
 * current clip at a given time in seconds and leaves it stopped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestAnimation : MonoBehaviour
{
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private List<AnimationClip> animationClips;
    [SerializeField]
    private Button animTemplate;
    [SerializeField]
    private Transform parent;

    private void Start()
    {
        foreach (var clip in animationClips)
        {
            var btn = Instantiate(animTemplate, parent).GetComponent<Button>();
            CreateListener(clip,btn);
        }
    }

    private void CreateListener(AnimationClip clip,Button btn)
    {
        btn.GetComponentInChildren<Text>().text = clip.name;
        // Each call captures its own clip, so every button plays the clip it is labeled with.
        btn.onClick.AddListener(() => {
            PlaySelectedAnimatin(clip);
        });
    }

    public void PlaySelectedAnimatin(AnimationClip clip)
    {        
        anim.clip = clip;
        anim.Play();
    }

    public void PlayTestAnimation()
    {
        // Logs the current clip's length in seconds before playing it.
        Debug.Log(anim.clip.length);
        anim.Play();
    }

    public void GoToFrame(float time)
    {
        Debug.Log("animation name: "+ anim.clip.name +", time: "+ time);
        // The state is looked up by clip name; a clip not added to the component gives null here.
        anim[anim.clip.name].time = time;
        anim.Play();
        // Play, then Sample, then Stop applies the pose for that time at once and leaves the
        // animation stopped.
        anim.Sample();
        anim.Stop();
    }
}
