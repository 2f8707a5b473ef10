/*
 * Runs the tutorial intro pages. Show opens on the first page and reveals the next button and the
 * iris after one second, while NextPage and PrevPage close the iris, swap page objects and then
 * reopen it. The next button turns into a tick on the last page, and the next click from there
 * enters the world through a closing iris and a short wait.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class UITutorialIntro : MonoBehaviour {
    public GameObject go;
    public GameObject[] pages;
    public int pageI;
    public GameObject previousButton;
    public GameObject nextButton;
    public UITutorialIris iris;
    public UnityEngine.UI.Button xButton;
    public Animator clippy;

    public void QuitTutorial() {
        GameManager.instance.cooperativeTutorialManager.Quit();
        GameManager.instance.SetState(GameManager.State.MainMenu);
        iris.CancelTweens();
    }

    public void ShowQuitButton() {
        xButton.gameObject.SetActive(true);
    }

    public void HideQuitButton() {
        xButton.gameObject.SetActive(false);
    }

    public void Show() {
        GameManager.instance.sfxManager.PlayDefinitionWithName("SelmevoAppear", 1f);
        this.pageI = 0;
        for (int i = 0; i < pages.Length; ++i) {
            // Only the first page stays active. The iris starts fully closed at scale 0 and opens
            // when the timer fires.
            pages[i].SetActive(i == this.pageI);
        }
        this.previousButton.SetActive(false);
        this.nextButton.SetActive(false);
        this.iris.SetScale(0f);
        var timer = new AutoTimer();
        timer.Start(this, 1f);
        timer.onTimerEndOnce += delegate {
            this.nextButton.SetActive(true);
            this.nextButton.GetComponent<Animator>().SetTrigger("appear");
            this.iris.TweenIn();
        };
        this.clippy.SetTrigger("appear");
        // Random.Range with ints excludes the maximum, so the gesture is 0 to 4.
        var gesture = Random.Range(0, 5);
        this.clippy.SetInteger("gesture", gesture);
    }

    public void NextPage() {
        if (this.pageI < this.pages.Count() - 1) {
            var oldPage = this.pageI;
            // pageI moves at once, while the page swap waits for the iris to close and the
            // reopening follows 0.3 seconds later.
            this.pageI++;
            this.iris.TweenOut(delegate() {
                this.pages[oldPage].SetActive(false);
                this.pages[this.pageI].SetActive(true);
                new AutoTimer(this, 0.3f).onTimerEndOnce += delegate {
                    this.iris.TweenIn();
                };
            });
            this.previousButton.SetActive(true);
            // The previous button is re-triggered only when its animator sits in the disappear
            // state, so an already visible button does not replay its entry.
            if (this.previousButton.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("disappear")) {
                this.previousButton.GetComponent<Animator>().SetTrigger("appear");
            }
            var gesture = Random.Range(0, 5);
            this.clippy.SetInteger("gesture", gesture); //just always set the gesture when going from any page to any page
        } else {
            this.EnterWorld();
        }
        // Example with three pages: stepping from index 1 to 2 gives 2 >= 2, so the tick shows and
        // the next click calls EnterWorld.
        if (this.pageI >= this.pages.Count() - 1) {
            this.nextButton.GetComponent<Animator>().SetBool("tick", true);
        } else {
            this.nextButton.GetComponent<Animator>().SetBool("tick", false);
        }
    }

    public void PrevPage() {
        if (this.pageI > 0) {
            var oldPage = this.pageI;
            this.pageI--;
            this.iris.TweenOut(delegate() {
                this.pages[oldPage].SetActive(false);
                this.pages[this.pageI].SetActive(true);
                new AutoTimer(this, 0.3f).onTimerEndOnce += delegate {
                    this.iris.TweenIn();
                };
            });
            if (this.pageI == 0) {
                this.previousButton.GetComponent<Animator>().SetTrigger("disappear");
            }
            var gesture = Random.Range(0, 5);
            this.clippy.SetInteger("gesture", gesture);
        }
        this.nextButton.GetComponent<Animator>().SetBool("tick", false);
    }

    public void EnterWorld() {
        // A closing iris means a page change or an earlier entry is in progress, so the click is
        // ignored.
        if (this.iris.tweenOut.running) {
            return;
        }
        GameManager.instance.sfxManager.PlayDefinitionWithName("GameStart", 1f);
        this.nextButton.GetComponent<Animator>().SetTrigger("disappear");
        this.iris.TweenOut(delegate() {
            new AutoTimer(this, 0.3f).onTimerEndOnce += delegate {
                GameManager.instance.BeginPlay();
            };
        });
    }
}
