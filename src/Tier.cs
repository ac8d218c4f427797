/*
 * Holds a single integer tier value assigned per object in the Inspector.
 */
using UnityEngine;

public class Tier : MonoBehaviour
{
    public int tier;
}
