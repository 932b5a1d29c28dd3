/*
 * Button handler that reloads the "STAGE2" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Stage2 : MonoBehaviour
{
    public void OnRetry()
    {
        SceneManager.LoadScene("STAGE2");
    }
}
