/*
 * Back button handler that returns from this screen to the garden scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

class MoreApps : MonoBehaviour
{
    public void BackButtonActivated()
    {
        SceneManager.LoadScene("garden");
    }
}
