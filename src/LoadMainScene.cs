/*
 * On Awake, additively loads the scene named Main alongside the current one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadMainScene : MonoBehaviour
{
    private void Awake()
    {
        SceneManager.LoadScene("Main", LoadSceneMode.Additive);
    }
}
