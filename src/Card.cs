/*
 * Pairs a card's numeric uid with its CardDefinition in a serializable object.
 */
using System;

[Serializable]
public class Card
{
    public ulong uid;
    public CardDefinition cardDefinition;

    public Card(ulong uid, CardDefinition cardDefinition)
    {
        this.uid = uid;
        this.cardDefinition = cardDefinition;
    }
}
