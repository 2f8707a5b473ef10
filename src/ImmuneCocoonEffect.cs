/*
 * Stores the player and beast covered by one immune cocoon, plus the turn countdown from its base
 * class.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ImmuneCocoonEffect : BaseCountdownEffect
{
    public readonly CompetitivePlayer player;
    public readonly Beast beast;

    public ImmuneCocoonEffect(CompetitivePlayer player, Beast beast, int turns) : base(turns)
    {
        this.player = player;
        this.beast = beast;
    }
}
