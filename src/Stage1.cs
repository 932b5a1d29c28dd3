/*
 * Button handler that reloads the "STAGE1" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Stage1 : MonoBehaviour
{
    public void OnRetry()
    {
        SceneManager.LoadScene("STAGE1");
    }
}
