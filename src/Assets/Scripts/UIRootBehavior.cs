/*
 * Keeps this UI root object alive across scene loads.
 */
using UnityEngine;

public class UIRootBehavior : MonoBehaviour
{
  void Awake()
  {
    DontDestroyOnLoad(gameObject);
  }
}
