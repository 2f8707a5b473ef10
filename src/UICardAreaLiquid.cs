/*
 * Moves the liquid vertically and sets its scroll speed according to a three-state mode. Idle
 * ignores SetLevel, Rising follows the rise curve and changes scroll speed, and Falling follows
 * the drop curve only. Start records the resting height, and Reset returns to it with normal
 * speed. SetStack and OverrideWaterColour choose the front and back art from a player
 * configuration, so Init must supply the configurations before SetStack is used.
 */
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class UICardAreaLiquid : MonoBehaviour {
	private enum State {
		Idle,
		Rising,
		Falling
	}

	public UILoopingScrollLayer _frontLayer;
	public UILoopingScrollLayer _backLayer;

	public AnimationCurve _riseCurve;
	public AnimationCurve _liquidSpeedCurve;
	public AnimationCurve _dropCurve;

	/// <summary>
	/// Replaced in Start by the object's local y, so the Inspector value matters only before Start.
	/// </summary>
	public float _initialY;
	/// <summary>
	/// Vertical distance scaled by the rise curve; _drop is the same for falling.
	/// </summary>
	public float _rise;
	public float _drop;

	/// <summary>
	/// Scales the speed curve's output for each layer separately.
	/// </summary>
	public float _backSpeedMultiplierMultiplier = 1.0f;
	public float _frontSpeedMultiplierMultiplier = 1.0f;

    private State _state;
	public ReadOnlyCollection<UICardArea.PlayerConfiguration> _playerConfigurations;

	public void Init(ReadOnlyCollection<UICardArea.PlayerConfiguration> playerConfigurations) {
		_playerConfigurations = playerConfigurations;
	}

	public void SetStack(ReadOnlyCollection<StackEntry> stackEntries) {
        // Only a card on top changes the art; an empty stack or a piece on top keeps the current
        // layers.
        if (stackEntries.Count > 0 && stackEntries[stackEntries.Count - 1].IsCardStackEntry())
        {
			var top = stackEntries[stackEntries.Count - 1].cardStackEntry;
			// First throws when no configuration matches the card owner's region.
			var currentPlayerConfiguration = _playerConfigurations.First((pc) => { return pc.region == top.player.region; });
			_frontLayer.SetLayerAsset(currentPlayerConfiguration.liquidFront);
			_backLayer.SetLayerAsset(currentPlayerConfiguration.liquidBack);
		}
	}

	public void SetRising() {
		_state = State.Rising;
	}

	public void SetFalling() {
		_state = State.Falling;
	}

	public void Reset() {
		_state = State.Idle;
		var localPosition = transform.localPosition;
		localPosition.y = _initialY;
		transform.localPosition = localPosition;
		_frontLayer.speedMultiplier = 1.0f;
		_backLayer.speedMultiplier = 1.0f;
	}

	/// <summary>
	/// With _initialY 0, _rise 100 and a rise curve giving 0.5 at this level, a Rising liquid moves
	/// to y 50. Falling leaves the scroll speeds as they were.
	/// </summary>
	public void SetLevel(float level) {
		var localPosition = transform.localPosition;
		if (_state == State.Rising) {
			localPosition.y = _initialY + _rise * _riseCurve.Evaluate(level);
			_frontLayer.speedMultiplier = _liquidSpeedCurve.Evaluate(level) * _frontSpeedMultiplierMultiplier;
			_backLayer.speedMultiplier = _liquidSpeedCurve.Evaluate(level) * _backSpeedMultiplierMultiplier;
		} else if (_state == State.Falling) {
			localPosition.y = _initialY + _drop * _dropCurve.Evaluate(level);
		}
		transform.localPosition = localPosition;
	}

	public void OverrideWaterColour(UICardArea.PlayerConfiguration playerConfiguration)
	{
		_frontLayer.SetLayerAsset(playerConfiguration.liquidFront);
		_backLayer.SetLayerAsset(playerConfiguration.liquidBack);
	}

	/// <summary>
	/// Captures the resting height on the first frame; this is the height Reset restores.
	/// </summary>
	private void Start() {
		_initialY = transform.localPosition.y;
	}
}
