/*
 * A serializable record of one skin, holding whether the player owns it.
 */
using System;

[Serializable]
public class Character
{
    public bool isAcquired;
}
