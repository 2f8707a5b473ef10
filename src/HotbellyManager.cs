/*
 * Each turn, every fabulous Hotbelly beast that is not extinct and has no immune cocoon deals
 * hotbellyDamage to one random beast. The target must be of a different element, not extinct and
 * not cocooned. When the hit does damage, a fireball showable event is queued for the UI. The
 * Create methods instantiate the prefabs that the UI uses to show these events.
 */
using System.Linq;
using UnityEngine;

public class HotbellyManager : MonoBehaviour
{
	public UIHotbellyEntrance hotbellyEntrancePrefab;
	public UIHotbellyFireball hotbellyFireballPrefab;
	public UIHotbellyLogo hotbellyLogoPrefab;
	public GameObject hotbellyFireballFlashPrefab;
	
	public int hotbellyDamage = 1;

	public void AdvanceTurns()
	{
		var hotbellyBeasts = GameManager.instance.beastModel.beasts.Where(b => IsBeastFireBreathingHotbelly(b) && !b.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b));
		foreach (var sourceBeast in hotbellyBeasts)
		{
			// A candidate target must not be the source, must not share its element and must not
			// be extinct or cocooned. If PickRandom yields null, this source is skipped.
			var targetBeast = GameManager.instance.beastModel.beasts.Where(b => b != sourceBeast && b.element != sourceBeast.element && !b.extinct && !GameManager.instance.immuneCocoonManager.DoesBeastHaveImmuneCocoon(b)).PickRandom();
			if (targetBeast == null) {
				continue;
			}
			
			// The value returned by ApplyModifiedDamage decides whether anything is shown: zero
			// queues no event. The event receives targetBeast.Clone() rather than the live beast.
			int damage = GameManager.instance.beastModel.ApplyModifiedDamage(targetBeast, hotbellyDamage);

			if (damage == 0)
			{
				continue;
			}
				
			GameManager.instance.uiManager.AddShowableEvent(new ApplyHotbellyFireballShowableEvent(
				GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(sourceBeast),
				GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(targetBeast),
				targetBeast.Clone()
			));
		}
	}

	public UIHotbellyEntrance CreateHotbellyEntrance(Transform parent)
	{
		// The entrance is hidden as soon as it is created, so the caller decides when to show it.
		var entrance = Instantiate(hotbellyEntrancePrefab, parent);
		entrance.Hide();
		return entrance;
	}
	
	public UIHotbellyFireball CreateHotbellyFireball(Transform parent)
	{
		return Instantiate(hotbellyFireballPrefab, parent);
	}
	
	public GameObject CreateHotbellyFireballFlash(Transform parent)
	{
		return Instantiate(hotbellyFireballFlashPrefab, parent);
	}

	public UIHotbellyLogo CreateHotbellyLogo(Transform parent)
	{
		return Instantiate(hotbellyLogoPrefab, parent);
	}

	private bool IsBeastFireBreathingHotbelly(Beast beast)
	{
		// A beast counts as Hotbelly if its definition is a native Hotbelly piece, or if it
		// migrated from a Hotbelly piece. It also has to be fabulous to breathe fire.
		bool hbb = (beast.definition.native && beast.definition.piece == PieceManager.Piece.Hotbelly)
			|| (beast.definition.isFromMigrate && beast.definition.fromMigrate.piece == PieceManager.Piece.Hotbelly);
		return hbb && beast.isFabulous;
	}
}
