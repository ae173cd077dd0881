/*
 * Polls each frame until the toolbox instance exists and is ready, then loads build-index-1 scene
 * alone and destroys itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitializeScene : MonoBehaviour
{
  public bool isReady { get { return Galnefen.GalnefenToolbox.I != null && Galnefen.GalnefenToolbox.I.isReady; } }

  void Update()
  {
    if (isReady)
    {
      SceneManager.LoadScene(1, LoadSceneMode.Single);
      Destroy(gameObject);
    }
  }
}
