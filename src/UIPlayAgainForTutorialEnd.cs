/*
 * Button handler that starts play again through GameManager.BeginPlay.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIPlayAgainForTutorialEnd : MonoBehaviour
{
    public void Replay()
    {
        GameManager.instance.BeginPlay();
    }
}
