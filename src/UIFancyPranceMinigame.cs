/*
 * Plays the Fancy Prance minigame: the prance jumps along parabolic arcs between beast slots of
 * the land, air and sea regions, dropping a fart cloud at each step, and finally jumps to its own
 * slot. Init must run before StartMinigame. StartMinigame queues the completion event, switches
 * the game state and starts the FancyPranceJump coroutine. Update moves the prance along
 * _trajectory while _movementTween runs, and ChooseNextPosition and NewRegion decide where each
 * jump lands. A world collapse cuts the run short, and the minigame then ends when the final
 * landing completes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class UIFancyPranceMinigame : MonoBehaviour
{
	public Vector3 _beastSlotOffset;
	public int _numberOfSteps;
	public int _initialBeastSlot;
	public float _jumpHeight;
	public float _speed;
	
	[Header("Internal")]
	public UIBeast _fancyPrance;
	
	public Vector3 _finalWorldPosition;
	public Vector3 _currentWorldPosition;
	public Vector3 _targetWorldPosition;
	
	public int _currentBeastSlot;
	public int _finalBeastSlotNumber;
	
	public Element _airRegion;
	public Element _landRegion;
	public Element _seaRegion;
	
	public Element _currentRegion;

	public bool _leftFacing;

	public FancyPranceManager _fancyPranceManager;
	public List<UIFancyPranceFartCloud> _fartClouds;

	
	public ManualTween _movementTween;
	public ParabolicCurve _trajectory;
	public bool _collapsed;

	public Coroutine _fancyPranceRoutine;
	public bool _gamePlayed;

	/// <summary>
	/// Pairs a region with its slot list. SetUpElements fills these from uiWorld.
	/// </summary>
	public struct Element
	{
		public BeastModel.Element region;
		public List<UIBeastSlot> beastSlots;
	}

	/// <summary>
	/// The run starts on the land region at _initialBeastSlot. The final slot number is the
	/// prance's index in the slot list of its own element; for any other element it is left
	/// unchanged.
	/// </summary>
	public void Init(FancyPranceManager fancyPranceManager, UIBeast fancyPrance, Vector3 finalWorldPosition)
	{
		SetUpElements();
		_fancyPranceManager = fancyPranceManager;
		_fancyPrance = fancyPrance;
		_currentRegion = _landRegion;
		_finalWorldPosition = finalWorldPosition;
		_currentBeastSlot = _initialBeastSlot;

		if (fancyPrance.beast.element == BeastModel.Element.Air)
		{
			_finalBeastSlotNumber = GameManager.instance.uiManager.uiWorld.airSlots.IndexOf(fancyPrance.GetSlot());
		}
		else if (fancyPrance.beast.element == BeastModel.Element.Land)
		{
			_finalBeastSlotNumber = GameManager.instance.uiManager.uiWorld.landSlots.IndexOf(fancyPrance.GetSlot());
		}
		else if (fancyPrance.beast.element == BeastModel.Element.Sea)
		{
			_finalBeastSlotNumber = GameManager.instance.uiManager.uiWorld.seaSlots.IndexOf(fancyPrance.GetSlot());
		}

		_leftFacing = false;
		_gamePlayed = false;
	}

	public bool HasGameBeenPlayed()
	{
		return _gamePlayed;
	}

	public void StartMinigame()
	{
		GameManager.instance.uiManager.AddShowableEvent(new CompleteFancypranceMinigameShowableEvent(_fancyPranceManager, _fancyPrance, _fancyPrance.beast, _finalWorldPosition));
		GameManager.instance.SetState(GameManager.State.LegendaryMinigame);
		_fancyPranceRoutine = StartCoroutine(FancyPranceJump());
		_gamePlayed = true;
	}

	private void Update()
	{
		if (_movementTween.running)
		{
			// The trajectory is relative to the jump's start point, so the position is the start
			// plus the curve evaluated at the tween sample.
			_fancyPrance.transform.position = _currentWorldPosition.xy() + _trajectory.GetPosition(_movementTween.Update());
		}
	}

	private void OnDestroy()
	{
		_fartClouds.ForEach(fart => Destroy(fart.gameObject));
		_fartClouds.Clear();
	}

	private void EndMinigame()
	{
		_fancyPranceManager.DestroyFancyPranceTrail();
		GameManager.instance.gameFlowManager.MinigameEnded();
	}

	private IEnumerator FancyPranceJump()
	{
		float movementTime = 0f;
		for (int i = 0; i < _numberOfSteps; ++i)
		{
			// Setting _numberOfSteps to i + 1 makes this pass the last one. For example, with 5
			// steps and a collapse seen at i = 2, the loop ends after this jump and cloud.
			if (GameManager.instance.collapseManager.collapsed)
			{
				_numberOfSteps = i + 1;
				_fartClouds.ForEach(fart => fart.StopFartPrematurely());
			}
			movementTime = MoveFancyPrance(false);
			Fart();
			yield return new WaitForSeconds(movementTime);
		}
		if (!GameManager.instance.collapseManager.collapsed)
		{
			Fart();
		}
		else
		{
			_fartClouds.ForEach(fart => fart.StopFartPrematurely());
		}
		
		// This is the jump to the prance's own slot. If the world has collapsed, the coroutine
		// stops here and the tween's end handler ends the minigame. Otherwise it waits for the
		// landing, stops the trail, waits until no cloud is Alive and pauses 0.5 s before ending.
		movementTime = MoveFancyPrance(true);
		GameManager.instance.sfxManager.PlayDefinitionWithName("FancyPranceNeigh2");
		_fancyPrance.PlayAnimation("prancerun");

		if (!GameManager.instance.collapseManager.collapsed)
		{
			yield return new WaitForSeconds(movementTime);
			_fancyPranceManager.FancyPranceTrail.Stop();
			yield return new WaitWhile(() => _fartClouds.Any(cloud => cloud.Alive()));

			yield return new WaitForSeconds(0.5f);
			_fancyPrance.PlayAnimation("idle");
			EndMinigame();
		}
	}
	
	private Vector3 ChooseNextPosition(bool movingToFinalSlot, out float time)
	{
		Vector3 chosenPosition = new Vector3();

		bool regionChanged = false;
		int previousBeastSlot = _currentBeastSlot;
		time = 1f;

		if (movingToFinalSlot)
		{
			_currentBeastSlot = _finalBeastSlotNumber;
			chosenPosition = _finalWorldPosition;
		}
		else
		{
			// There is a 20% chance of switching region first. A jump after a switch covers 1–3
			// slots, otherwise 2–3, because the int Random.Range excludes its maximum. The
			// direction follows _leftFacing.
			if (Random.value < .2f)
			{
				_currentRegion = NewRegion();
				regionChanged = true;
			}
			
			int jumpTiles = Random.Range(regionChanged ? 1 : 2, 4);
			
			_currentBeastSlot += _leftFacing ? -jumpTiles : jumpTiles;
			// Reaching the last slot or beyond switches region, unless it already switched, and
			// clamps to Count − 2. If that equals the previous slot, it steps back one. For
			// example, with 6 slots, slot 3 plus a 3-slot jump gives 6 ≥ 5, so the prance lands on
			// slot 4.
			if (_currentBeastSlot >= _currentRegion.beastSlots.Count - 1)
			{
				if (!regionChanged)
				{
					regionChanged = true;
					_currentRegion = NewRegion();
				}
				
				_currentBeastSlot = _currentRegion.beastSlots.Count - 2;
				if (_currentBeastSlot == previousBeastSlot)
				{
					_currentBeastSlot -= 1;
				}
			}
			
			// At or below 0 the slot clamps to 0, and is nudged to 1 if that matches the previous
			// slot.
			if (_currentBeastSlot <= 0)
			{
				if (!regionChanged)
				{
					regionChanged = true;
					_currentRegion = NewRegion();
				}
				_currentBeastSlot = 0;
				
				if (_currentBeastSlot == previousBeastSlot)
				{
					_currentBeastSlot += 1;
				}
			}
			
			// Half the time the offset's x is mirrored, so landings alternate between the two
			// sides of a slot.
			if (Random.value > .5f)
			{
				_beastSlotOffset = _beastSlotOffset.WithX(_beastSlotOffset.x * -1f);
			}
			
			chosenPosition = _currentRegion.beastSlots[_currentBeastSlot].transform.position + _beastSlotOffset;
		}
		
		// The new facing comes from the slot indices alone, including across a region change. An
		// equal slot faces left, and _leftFacing also sets the direction of the next jump.
		if (_currentBeastSlot > previousBeastSlot)
		{
			_fancyPrance.imageStack.transform.localScale = Vector3.one;
			_fancyPrance.imageStack.flipped = false;
			_leftFacing = false;
		}
		else
		{
			_fancyPrance.imageStack.transform.localScale = Vector3.one.WithX(-1f);
			_fancyPrance.imageStack.flipped = true;
			_leftFacing = true;
		}

		// For example, 10 units at a _speed of 5 gives a 2 s jump.
		time = Vector3.Distance(_currentWorldPosition, chosenPosition) / _speed;

		return chosenPosition;
	}

	private void Fart()
	{
		UIFancyPranceFartCloud fart = _fancyPranceManager.CreateFancyPranceFart(GameManager.instance.uiManager.uiWorld.competitive.overlayParent, Vector3.zero.WithZ(-1f));
		// Each cloud starts at the prance's position with a lifetime of 7, and uses the prance's
		// element as the region to match.
		fart.StartFartCloud(GameManager.instance.uiManager, _fancyPranceManager, _fancyPrance, _fancyPrance.beast.element, _fancyPrance.transform.position, 7);
		_fartClouds.Add(fart);
	}

	/// <summary>
	/// Land goes to sea or air with even odds, while air and sea both go back to land, so travel
	/// between air and sea always passes through land.
	/// </summary>
	private Element NewRegion()
	{
		Element newRegion = _currentRegion;
		switch (newRegion.region)
		{
			case BeastModel.Element.Air:
				newRegion = _landRegion;
				break;
			case BeastModel.Element.Land:
				newRegion = Random.value < .5f ? _seaRegion : _airRegion;
				break;
			case BeastModel.Element.Sea:
				newRegion = _landRegion;
				break;
		}
		return newRegion;
	}

	private float MoveFancyPrance(bool moveToFinalPosition)
	{
		float time = 0f;
		
		_currentWorldPosition = _fancyPrance.transform.position;
		_targetWorldPosition = ChooseNextPosition(moveToFinalPosition, out time);

		_trajectory = new ParabolicCurve(_targetWorldPosition.xy() - _currentWorldPosition.xy(), _jumpHeight);
		
		if (moveToFinalPosition)
		{
			// When the final jump ends, the prance snaps exactly onto its slot with its rotation
			// reset. After a collapse the coroutine no longer waits, so this handler ends the
			// minigame instead.
			_movementTween.onTweenEnd += () =>
			{
				_fancyPrance.transform.position = _finalWorldPosition;
				_fancyPrance.transform.localRotation = Quaternion.identity;
				
				if (GameManager.instance.collapseManager.collapsed)
				{
					EndMinigame();
				}
			};
		}
		_movementTween.Start(time, 0f, 1f);
		
		return time;
	}

	private void SetUpElements()
	{
		// Each region holds uiWorld's own slot list by reference, not a copy.
		_airRegion.region = BeastModel.Element.Air;
		_airRegion.beastSlots = GameManager.instance.uiManager.uiWorld.airSlots;
		
		_landRegion.region = BeastModel.Element.Land;
		_landRegion.beastSlots = GameManager.instance.uiManager.uiWorld.landSlots;
		
		_seaRegion.region = BeastModel.Element.Sea;
		_seaRegion.beastSlots = GameManager.instance.uiManager.uiWorld.seaSlots;
	}
}
