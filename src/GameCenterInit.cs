/*
 * Does nothing at runtime, since its Awake is empty.
 */
using FyberPlugin;
using UnityEngine;

public class GameCenterInit : MonoBehaviour
{
    void Awake () {
    }
}
