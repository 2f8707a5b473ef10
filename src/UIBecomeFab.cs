/*
 * Plays the screen where a beast becomes fabulous. Setup fills in the backgrounds, text, parts and
 * starting score for the beast's element, and must run first because Starburst and Update read the
 * stored beast. StartTransition and Starburst start manual tweens that Update advances each frame:
 * one grows the beast's part count and one fades in the target background. Both methods return
 * yield instructions for a coroutine to wait on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBecomeFab : MonoBehaviour {

	//Set

	public BeastImageStack stack;

	public SVGImporter.SVGRenderer fromBG;
	public SVGImporter.SVGRenderer toBG;

	public SVGImporter.SVGAsset fromBGLand;
	public SVGImporter.SVGAsset toBGLand;

	public SVGImporter.SVGAsset fromBGAir;
	public SVGImporter.SVGAsset toBGAir;

	public SVGImporter.SVGAsset fromBGSea;
	public SVGImporter.SVGAsset toBGSea;

	public UITextSandwich textSandwich;
	public TMPro.TextMeshProUGUI scoreText;
	public ManualTween bgTween;
	public ManualTween beastPartsTween;

	public Animator starburstAir;
	public Animator starburstLand;
	public Animator starburstSea;

	public Animator bestiaryBadge;

	public Transform[] starStartPoints;
	public Transform starEndPoint;

	//Internal

	private Beast beast;
	private int score;

	//Public

	public void Show() {
		gameObject.SetActive(true);
		bestiaryBadge.gameObject.SetActive(false);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void Setup(Beast beast, int popChange) {
		this.beast = beast;

		starburstAir.gameObject.SetActive(false);
		starburstLand.gameObject.SetActive(false);
		starburstSea.gameObject.SetActive(false);

		switch (beast.element) {
			case BeastModel.Element.Air:
				fromBG.vectorGraphics = fromBGAir;
				toBG.vectorGraphics = toBGAir;
				break;
			case BeastModel.Element.Land:
				fromBG.vectorGraphics = fromBGLand;
				toBG.vectorGraphics = toBGLand;
				break;
			case BeastModel.Element.Sea:
				fromBG.vectorGraphics = fromBGSea;
				toBG.vectorGraphics = toBGSea;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
		// The target background starts transparent; bgTween, started by Starburst, fades it in
		// through Update.
		toBG.SetAlpha(0f);

		var fabString = Localizer.Value("game.hasbecomefab", new Dictionary<string, string>() { { "frombeast", beast.baseName }});
		
		string part1, part2;
		// The localized sentence is split on "beast" into the text before and after it, which the
		// sandwich places around the beast.
		Localizer.SplitString(fabString, "beast", out part1, out part2);
		textSandwich.SetText(part1, part2);

		stack.SetParts(beast.definition, beast.definition.startChangeAfterPop);
		stack.gameObject.SetActive(true);
		stack.PlayAnimation("idle");

		// The counter starts at the pre-boost score and BoostFab adds one per landing star, so for
		// pop 12 and popChange 3 it shows 9 and climbs to 12.
		score = beast.pop - popChange;
		scoreText.text = score.ToString();
	}

	public YieldInstruction StartTransition (float duration) {
		beastPartsTween.Start(duration, 0f, 1f);

		return new WaitForTween(beastPartsTween);
	}

	public void ShowAddedToBestiary (SfxManager sfxManager) {
		bestiaryBadge.gameObject.SetActive(true);
		sfxManager.PlayDefinitionWithName("AddedToBestiary", 1f);
	}

	public void BoostFab (UIManager uiManager, SfxManager sfxManager, int popChange, float starDuration) {
		// Stars start in the second half of starDuration, spaced by starDelay with a random jitter
		// of up to a third of it. For starDuration 2 and popChange 4, starDelay is 0.25 and star 3
		// gets 1.75 ± 0.083. starStartPoints needs at least popChange entries.
		float starDelay = (starDuration * 0.5f) / popChange;
		for (int i = 0; i < popChange; i++) {
			var starPosition = starStartPoints[i].position;
			var star = uiManager.uiWorld.stars.CreateStar(starPosition, Star.Variety.Normal);
			star.MatchDepth(starPosition);
			star.SetScale(new Vector3(100f, 100f, 1f));
			star.SetDestination(starEndPoint.position);
			star.SetTangents(Star.TangentHintState.BoostFab, Star.TangentHintState.BoostFab);
			star.SetTimeToTarget(1f);
			star.StartMoving(starDuration * 0.5f + (starDelay * i) + UnityEngine.Random.Range(-starDelay / 3f, starDelay / 3f));
			// Volume rises with the index, e.g. 0.5, 0.625, 0.75 and 0.875 for four stars, never
			// reaching 1.
			float volumeRamp = Mathf.Lerp(0.5f, 1f, (float)i / (float)popChange);
			star.onPathEnd += delegate {
				star.gameObject.SetActive(false);
				score++;
				scoreText.text = score.ToString();
				sfxManager.PlayDefinitionWithName("ScoreIncrease", volumeRamp);
			};
		}
	}

	public YieldInstruction Starburst(float duration) {
		starburstAir.gameObject.SetActive(false);
		starburstLand.gameObject.SetActive(false);
		starburstSea.gameObject.SetActive(false);

		Animator animator = null;
		switch (beast.element) {
			case BeastModel.Element.Air:
				animator = starburstAir;
				break;
			case BeastModel.Element.Land:
				animator = starburstLand;
				break;
			case BeastModel.Element.Sea:
				animator = starburstSea;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
		animator.gameObject.SetActive(true);
		animator.Play("appear");

		bgTween.Start(duration * 1f, 0f, 1f);
		textSandwich.SetBigText(beast.fabulousName);

		return new Delay(duration);
	}

	public void HeroAnim () {
		stack.PlayAnimation("intro");
		stack.onAnimFinished += OnAnimFinished;
	}

	//MonoBehaviour overrides

	private void Update () {
		if (bgTween.running) {
			toBG.SetAlpha(bgTween.Update());
		}
		if (beastPartsTween.running) {
			var partsT = beastPartsTween.Update();
			// Maps tween progress to a part count running from startChangeAfterPop up to 20; with
			// a start of 5 at t 0.5, Lerp gives 12.5 and RoundToInt gives 12.
			var popChange = Mathf.RoundToInt(Mathf.Lerp(beast.definition.startChangeAfterPop, 20f, partsT));
			stack.SetParts(beast.definition, popChange, false, animator => {
				stack.PlayIdleAnimationIfNotPopping();
				animator.Play("pop");
			});
		}
	}

	//Private

	private void OnAnimFinished () {
		// Unsubscribing first makes the intro return to idle only once.
		stack.onAnimFinished -= OnAnimFinished;
		stack.PlayAnimation("idle");
	}
}
