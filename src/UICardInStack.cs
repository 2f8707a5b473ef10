/*
 * Stands for one played card in the stack display by tinting its image with the playing player's
 * color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;
public class UICardInStack : MonoBehaviour
{
    public UnityEngine.UI.Image image;
    public void Init(PlayedCard card)
    {
        image.color = card.player.color;
    }
}
