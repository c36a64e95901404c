/*
 * Value-type payload pairing a current health number with an integer flags field.
 */
using UnityEngine;

public struct HitpointsChangedMessage
{
    public int currentHealth;

    public int effectFlags;
}
