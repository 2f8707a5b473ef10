/*
 * Shows one ancestor slot in the bestiary detail view. Init picks a frame graphic from the beast's
 * element and fabulous flag, and for any beast that isn't NotFound it spawns a beast prefab under
 * the mask and sets its parts later in a coroutine run on the manager. Update keeps the beast
 * image stack active only while the slot is on screen, and drives a scale tween through
 * scaleCurve. OnEnable disables the component until a manager is assigned and Init re-enables it,
 * so Update never runs without a manager.
 */
using System.Collections;
using UINavigation;
using UnityEngine;

public class UIBestiaryAncestorButton : MonoBehaviour
{
	public BeastDefinitionPersisted beast;

	public UIBestiaryManager bestiaryManager;

	public GameObject beastPrefab;

	public SVGImporter.SVGImage newDiscovery;

	public Transform scaler;

	public GameObject mask;

	public SVGImporter.SVGImage frame;

	public BestiaryAssets bestiaryAssets;

	private GameObject beastGO;

	/// <summary>
	/// Copy of the state taken in Init; OnClick tests this copy, while its NewlyFound test reads
	/// the live beast.state.
	/// </summary>
	private PersistenceManager.BeastState beastState;

	private BeastImageStack stack;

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
		// Init can be called again on the same slot, so the beast spawned earlier is destroyed
		// first.
		if (beastGO != null)
		{
			Object.Destroy(beastGO);
		}
		newDiscovery.gameObject.SetActive(beast.state == PersistenceManager.BeastState.NewlyFound);
		base.transform.localScale = Vector3.one;
		if (beast.state != PersistenceManager.BeastState.NotFound)
		{
			beastGO = Object.Instantiate(beastPrefab);
			beastGO.transform.SetParent(mask.transform, worldPositionStays: false);
			beastGO.transform.localPosition = Vector3.zero;
			stack = beastGO.GetComponentInChildren<BeastImageStack>();
			// The coroutine is started on the manager, so it belongs to the manager's object
			// rather than this slot.
			bestiaryManager.StartCoroutine(SetStackParts());
			// The element and fabulous flag pick one of six full frames; an element outside the
			// three cases leaves the frame as it was.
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
			switch (beast.beastDefinition.element)
			{
			case BeastModel.Element.Air:
				frame.vectorGraphics = bestiaryAssets.airEmpty;
				break;
			case BeastModel.Element.Land:
				frame.vectorGraphics = bestiaryAssets.landEmpty;
				break;
			case BeastModel.Element.Sea:
				frame.vectorGraphics = bestiaryAssets.seaEmpty;
				break;
			}
		}
		// The slot starts at zero scale. The 0-to-1 tween starts only while the manager shows the
		// beast list and isn't flipping; otherwise the slot stays hidden until ScaleIn is called.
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
		stack.playIdleOnceFinished = true;
		// Once the parts are set, the callback shows the stack and plays idle if the slot is on
		// screen, and deactivates it if not.
		stack.SetPartsFromBeastDefinitionPersisted(beast, false, delegate
		{
			if (stack != null)
			{
				visible = base.gameObject.GetRectTransform().IsOnScreen(bestiaryManager.canvas);
				if (visible)
				{
					stack.gameObject.SetActive(value: true);
					stack.PlayAnimation("idle");
				}
				else
				{
					stack.gameObject.SetActive(value: false);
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
		// Acts only when on-screen status changes, so idle restarts only when the slot comes back
		// into view.
		if (visible != onScreen)
		{
			visible = onScreen;
			if (stack != null)
			{
				if (onScreen)
				{
					stack.gameObject.SetActive(value: true);
					stack.PlayAnimation("idle");
				}
				else
				{
					stack.gameObject.SetActive(value: false);
				}
			}
			else
			{
				Logging.LogError("stack null", this);
			}
		}
		if (scaleTween.running)
		{
			float delta = scaleTween.Update();
			float scale = scaleCurve.Evaluate(delta);
			scaler.localScale = new Vector3(scale, scale, scale);
			if (stack != null)
			{
				// The stack's parent gets the inverse of the tween value: 0.5 gives 2 and 1 gives
				// 1. At 0 the float division gives infinity, so that step is skipped.
				Vector3 localScale = new Vector3(1f / delta, 1f / delta, 1f / delta);
				if (!float.IsInfinity(localScale.x) && !float.IsInfinity(localScale.y) && !float.IsInfinity(localScale.z))
				{
					stack.transform.parent.localScale = localScale;
				}
			}
		}
	}

	public void ScaleOut(float duration)
	{
		if (scaler != null)
		{
			// Starts from the current scale, so reversing mid-tween carries on from the present
			// size without a jump.
			scaleTween.Start(duration, scaler.localScale.x, 0f);
		}
	}

	public void ScaleIn(float duration)
	{
		if (scaler != null)
		{
			scaleTween.Start(duration, scaler.localScale.x, 1f);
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
		if (stack != null)
		{
			if (onScreen)
			{
				stack.gameObject.SetActive(value: true);
				stack.PlayAnimation("idle");
			}
			else
			{
				stack.gameObject.SetActive(value: false);
			}
		}
	}
}
