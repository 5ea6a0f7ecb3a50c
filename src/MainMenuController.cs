/*
 * A menu that loads the first room scene after checking that it is named and in Build Settings.
 * Awake adds the quit button's click listener and OnDestroy removes it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Starts the single endless room.
/// </summary>
[DisallowMultipleComponent]
public sealed class MainMenuController : MonoBehaviour
{
    [SerializeField] private string _firstRoomSceneName = "WhiteDoorRoom";
    [SerializeField] private Button _quitButton;

    private void Awake()
    {
        if (_quitButton != null)
        {
            _quitButton.onClick.AddListener(QuitGame);
        }
    }

    public void StartGame()
    {
        // An empty name or an unlisted scene logs an error and loads nothing.
        if (string.IsNullOrWhiteSpace(_firstRoomSceneName) ||
            !Application.CanStreamedLevelBeLoaded(_firstRoomSceneName))
        {
            Debug.LogError("WHITE DOOR: first room scene '" + _firstRoomSceneName + "' is not present in Build Settings.", this);
            return;
        }

        SceneManager.LoadScene(_firstRoomSceneName);
    }

    public void QuitGame()
    {
        // Application.Quit has no effect inside the editor.
        Application.Quit();
    }

    private void OnDestroy()
    {
        if (_quitButton != null)
        {
            _quitButton.onClick.RemoveListener(QuitGame);
        }
    }
}
