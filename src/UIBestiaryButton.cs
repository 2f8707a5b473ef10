/*
 * Shows one entry in the bestiary beast list. Init sets the name label, switches between a full
 * frame and an empty frame graphic by element and fabulous flag, and for beasts that aren't
 * NotFound spawns a beast prefab under the mask. The prefab's parts are set at the end of the
 * frame by a coroutine run on the manager. Update shows the beast image stack only while the entry
 * is on screen, and drives a scale tween that also fades the label through textAlphaCurve.
 * OnEnable disables the component until a manager exists; Init re-enables it.
 */
using System.Collections;
using TMPro;
using UINavigation;
using UnityEngine;
using UnityEngine.UI;

public class UIBestiaryButton : MonoBehaviour
{
	public BeastDefinitionPersisted beast;

	public UIBestiaryManager bestiaryManager;

	public GameObject beastPrefab;

	public SVGImporter.SVGImage newDiscovery;

	public TextMeshProUGUI label;

	public Transform scaler;

	public GameObject mask;

	public SVGImporter.SVGImage frame;

	public SVGImporter.SVGImage emptyframe;

	public Image selectedIndicator;

	public BestiaryAssets bestiaryAssets;

	private GameObject beastGO;

	/// <summary>
	/// Copy of the state taken in Init; OnClick tests this copy, while its NewlyFound test reads
	/// the live beast.state.
	/// </summary>
	private PersistenceManager.BeastState beastState;

	private BeastImageStack maybeStack;

	public bool visible;

	public ManualTween scaleTween;

	public AnimationCurve textAlphaCurve;

	public AnimationCurve scaleCurve;

	public void Init(UIBestiaryManager bestiaryManager, BeastDefinitionPersisted beast)
	{
		base.gameObject.name = beast.beastName;
		this.bestiaryManager = bestiaryManager;
		this.beast = beast;
		beastState = beast.state;
		// Init can be called again on the same entry, so the beast spawned earlier is destroyed
		// first.
		if (beastGO != null)
		{
			Object.Destroy(beastGO);
		}
		// The name is shown only for beasts that aren't NotFound, so unknown entries give no name
		// away.
		if (beast.state != PersistenceManager.BeastState.NotFound)
		{
			label.gameObject.SetActive(value: true);
			label.text = beast.beastName;
		}
		else
		{
			label.gameObject.SetActive(value: false);
		}
		newDiscovery.gameObject.SetActive(beast.state == PersistenceManager.BeastState.NewlyFound);
		base.transform.localScale = Vector3.one;
		if (beast.state != PersistenceManager.BeastState.NotFound)
		{
			beastGO = Object.Instantiate(beastPrefab, mask.transform);
			maybeStack = beastGO.GetComponentInChildren<BeastImageStack>();
			// Started on the manager, so the coroutine belongs to the manager's object rather than
			// this entry.
			bestiaryManager.StartCoroutine(SetStackParts());
			// Exactly one of frame and emptyframe is active. Found beasts get one of six full
			// graphics chosen by element and fabulous flag. NotFound beasts get one of three empty
			// graphics chosen by element. An element outside the three cases leaves the graphic
			// unchanged.
			frame.gameObject.SetActive(value: true);
			emptyframe.gameObject.SetActive(value: false);
			if (beast.isFabulous)
			{
				switch (beast.beastDefinition.element)
				{
				case BeastModel.Element.Air:
					frame.vectorGraphics = bestiaryAssets.airFullFab;
					break;
				case BeastModel.Element.Land:
					frame.vectorGraphics = bestiaryAssets.landFullFab;
					break;
				case BeastModel.Element.Sea:
					frame.vectorGraphics = bestiaryAssets.seaFullFab;
					break;
				}
			}
			else
			{
				switch (beast.beastDefinition.element)
				{
				case BeastModel.Element.Air:
					frame.vectorGraphics = bestiaryAssets.airFull;
					break;
				case BeastModel.Element.Land:
					frame.vectorGraphics = bestiaryAssets.landFull;
					break;
				case BeastModel.Element.Sea:
					frame.vectorGraphics = bestiaryAssets.seaFull;
					break;
				}
			}
		}
		else if (beast.state == PersistenceManager.BeastState.NotFound)
		{
			frame.gameObject.SetActive(value: false);
			emptyframe.gameObject.SetActive(value: true);
			switch (beast.beastDefinition.element)
			{
			case BeastModel.Element.Air:
				emptyframe.vectorGraphics = bestiaryAssets.airEmpty;
				break;
			case BeastModel.Element.Land:
				emptyframe.vectorGraphics = bestiaryAssets.landEmpty;
				break;
			case BeastModel.Element.Sea:
				emptyframe.vectorGraphics = bestiaryAssets.seaEmpty;
				break;
			}
		}
		// Label alpha and scale start at zero. The tween starts only while the manager shows the
		// beast list and isn't flipping; otherwise the entry stays hidden until ScaleIn.
		label.alpha = 0f;
		scaler.localScale = new Vector3(0f, 0f, 0f);
		if (bestiaryManager.state == UIBestiaryManager.State.BeastList && !bestiaryManager.flipping)
		{
			scaleTween.Start(1.5f, 0f, 1f);
		}
		base.enabled = true;
	}

	private IEnumerator SetStackParts()
	{
		// Waits until the end of the frame Init ran in, then gives up if the manager was disabled
		// or deactivated meanwhile.
		yield return new WaitForEndOfFrame();
		if (!bestiaryManager.isActiveAndEnabled)
		{
			yield break;
		}
		maybeStack.playIdleOnceFinished = true;
		maybeStack.SetPartsFromBeastDefinitionPersisted(beast, false, delegate
		{
			// Unity objects compare equal to null once destroyed, so this test also catches a
			// stack removed by a later Init.
			if (maybeStack != null)
			{
				visible = base.gameObject.GetRectTransform().IsOnScreen(bestiaryManager.canvas);
				if (visible)
				{
					maybeStack.gameObject.SetActive(value: true);
					maybeStack.PlayAnimation("idle");
				}
				else
				{
					maybeStack.gameObject.SetActive(value: false);
				}
			}
		}, bestiaryManager);
		beastGO.transform.localScale = Vector3.one;
		UISetScaleToFillParentRectTransform componentInChildren = beastGO.GetComponentInChildren<UISetScaleToFillParentRectTransform>();
		if (componentInChildren != null)
		{
			componentInChildren.Resize();
		}
	}

	public void OnClick()
	{
		// Both branches open the beast in the manager, but a NotFound beast returns before any
		// state change. Only a beast still NewlyFound is changed to Found and saved.
		if (beastState == PersistenceManager.BeastState.NotFound)
		{
			bestiaryManager.ShowBeast(beast);
			return;
		}
		bestiaryManager.ShowBeast(beast);
		if (beast.state == PersistenceManager.BeastState.NewlyFound)
		{
			beast.state = PersistenceManager.BeastState.Found;
			GameManager.instance.persistenceManager.Save();
		}
	}

	private void Update()
	{
		bool onScreen = base.gameObject.GetRectTransform().IsOnScreen(bestiaryManager.canvas);
		// Acts only when on-screen status changes, so idle restarts only when the entry comes back
		// into view.
		if (visible != onScreen)
		{
			visible = onScreen;
			if (maybeStack != null)
			{
				if (onScreen)
				{
					maybeStack.gameObject.SetActive(value: true);
					maybeStack.PlayAnimation("idle");
				}
				else
				{
					maybeStack.gameObject.SetActive(value: false);
				}
			}
		}
		if (scaleTween.running)
		{
			float delta = scaleTween.Update();
			// The label fades with the same tween value that drives the scale.
			label.alpha = textAlphaCurve.Evaluate(delta);
			float scale = scaleCurve.Evaluate(delta);
			scaler.localScale = new Vector3(scale, scale, scale);
			if (maybeStack != null)
			{
				// The stack's parent gets the inverse of the tween value: 0.5 gives 2 and 1 gives
				// 1. At 0 the division gives infinity, so that step is skipped.
				Vector3 localScale = new Vector3(1f / delta, 1f / delta, 1f / delta);
				if (!float.IsInfinity(localScale.x) && !float.IsInfinity(localScale.y) && !float.IsInfinity(localScale.z))
				{
					maybeStack.transform.parent.localScale = localScale;
				}
			}
		}
	}

	public void ScaleOut(float duration)
	{
		if (scaler != null)
		{
			scaleTween.Start(duration, scaler.localScale.x, 0f);
		}
	}

	public void ScaleIn(float duration)
	{
		if (scaler != null)
		{
			scaleTween.Start(duration, scaler.localScale.x, 1f);
			// Resetting the alpha makes the label fade in again through textAlphaCurve as the
			// tween runs.
			label.alpha = 0f;
		}
	}

	private void OnEnable()
	{
		if (bestiaryManager == null)
		{
			base.enabled = false;
			return;
		}
		bool onScreen = base.gameObject.GetRectTransform().IsOnScreen(bestiaryManager.canvas);
		visible = onScreen;
		if (maybeStack != null)
		{
			if (onScreen)
			{
				maybeStack.gameObject.SetActive(value: true);
				maybeStack.PlayAnimation("idle");
			}
			else
			{
				maybeStack.gameObject.SetActive(value: false);
			}
		}
	}
}
