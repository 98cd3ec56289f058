/*
 * Scene picker that survives scene loads. On start it creates one button per scene in the build
 * settings, labeled with the scene's file name. Clicking a button loads that scene through Loader
 * and hides the panel.
 */
using System.IO;
using FastVSL;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadScenes : MonoBehaviour
{
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private Transform parentForScenes;
    [SerializeField]
    private Button sceneButtonTemplate;

    private void Awake()
    {
        // Keeps this object alive across scene loads, so the picker persists after it loads a
        // scene.
        DontDestroyOnLoad(this);
    }

    private void Start()
    {
        int scenes = SceneManager.sceneCountInBuildSettings;
        string[] scenesName=new string[scenes];
        for (int i = 0; i < scenes; i++)
        {
            var btn = Instantiate(sceneButtonTemplate, parentForScenes).GetComponent<Button>();
            // For example, the path "Assets/Scenes/Main.unity" gives the label "Main".
            scenesName[i] = Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i));
            CreateListener(scenesName[i],btn);
        }
    }

    private void CreateListener(string sceneName, Button btn)
    {
        btn.GetComponentInChildren<Text>().text = sceneName;
        // The lambda captures this call's sceneName, so each button loads its own scene.
        btn.onClick.AddListener(() => {
            LoadScene(sceneName);
        });
    }

    public void LoadScene(string name)
    {
        Loader.Instance.LoadScene(name);
        
        panel.SetActive(false);
    }
}
