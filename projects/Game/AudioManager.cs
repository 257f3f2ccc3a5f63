/*
 * Plays, stops and mutes named sound effects through one shared instance that persists across
 * scenes. Awake maps each child's name to its AudioSource, and Play and Stop look sounds up by
 * that name, ignoring names with no entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour {
    private static AudioManager _instance;
    private Dictionary<string, AudioSource> _audioSources = new Dictionary<string,AudioSource>();

    public static AudioManager Instance
    {
        get
        {
            // Searches the scene on every access. Only when none exists is the named object found
            // or the prefab loaded from Resources, and that object is kept across scene loads.
            _instance = (AudioManager)FindObjectOfType(typeof(AudioManager));
            if (_instance == null)
            {
                string singletonName = "(singleton) " + typeof(AudioManager).ToString();
                GameObject instance = GameObject.Find(singletonName);
                if (instance == null)
                {
                    instance = Instantiate(Resources.Load<GameObject>("Prefabs/AudioManager"));
                    instance.name = singletonName;
                }
                Debug.Log(singletonName);
                _instance = instance.GetComponent<AudioManager>();
                DontDestroyOnLoad(instance);
            }

            return _instance;
        }
    }

    void Awake()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            AudioSource audioSource = child.GetComponent<AudioSource>();
            // A later child with the same name replaces an earlier one.
            _audioSources[child.name] = audioSource;
        }
    }

    public void SetMute(bool state)
    {
        foreach (AudioSource source in _audioSources.Values)
        {
            source.mute = state;
        }
    }

    public void Play(string source, ulong delay = 0)
    {     
        //Hack for proto demo to workaround problem with two miss sounds being triggered when a ball goes low 
        if (source == "Missed")
            return;

        // A sound already playing is not restarted, so repeated calls while it plays are ignored.
        if (_audioSources.ContainsKey(source) && !_audioSources[source].isPlaying)
        {
            _audioSources[source].Play();
        }
    }

    public void Stop(string source)
    {
        if (_audioSources.ContainsKey(source))
        {
            _audioSources[source].Stop();
        }
    }
}
