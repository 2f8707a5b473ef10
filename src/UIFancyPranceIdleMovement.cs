using UnityEngine;

public class UIFancyPranceIdleMovement : MonoBehaviour
{
    // Update is called once per frame
    private void Update()
    {
		// The idle bob pauses while a minigame exists, so it does not fight the jump tween for
		// position.
		if (GameManager.instance.fancyPranceManager.FancyPranceMinigame != null)
		{
			return;
		}
		
		// Bobs 5 units up and down with a period of about 3.14 seconds.
		transform.localPosition = Vector3.zero.WithY(Mathf.Sin(Time.time * 2f) * 5f);
    }
}
