/*
 * Carries one Inspector-set integer that PlayerCamera reads to force a specific camera effect.
 */
using UnityEngine;

[System.Serializable]
public class CustomData : MonoBehaviour
{
    public int customInt;
}
